namespace SmartConverterCommon
{
    /// <summary>
    /// A converter destination: its code and display name.
    /// </summary>
    public class ConversionDestination
    {
        public string code;
        public string name;

        public ConversionDestination(string code, string name)
        {
            this.code = code;
            this.name = name;
        }
    }
}
