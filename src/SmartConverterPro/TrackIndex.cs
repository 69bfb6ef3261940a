namespace SmartConverterPro
{
    /// <summary>
    /// One track of one input file: file 0 is the source, later files are added subtitle files.
    /// </summary>
    public class TrackIndex
    {
        public int File { get; private set; }
        public int Track { get; private set; }

        public static TrackIndex Make(int file, int track)
        {
            return new TrackIndex { File = file, Track = track };
        }
    }
}
