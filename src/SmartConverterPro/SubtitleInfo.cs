/*
 * Plain holder pairing a subtitle file path with its language.
 */
namespace SmartConverterPro
{
    public class SubtitleInfo
    {
        public string File { get; set; }
        public string Language { get; set; }
    }
}
