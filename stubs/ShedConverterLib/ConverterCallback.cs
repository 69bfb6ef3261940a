// Stands in for the converter library (ShedConverterLib), which cannot be had: ConverterInterface
// hands the work to ffmpeg and ffprobe (they must be on PATH), run as processes.
namespace ShedConverterLib
{
    /// <summary>
    /// Told when the converter's work ends. A null error means success; the calls come from a
    /// worker thread.
    /// </summary>
    public interface ConverterCallback
    {
        void finishedReadWithError(string error);
        void finishedMatchWithError(string error);
        void finishedConversionWithError(string error);
        void finishedThumbnailWithError(string error);
        void finishedReadExtraFile(int filenum, string error);
    }
}
