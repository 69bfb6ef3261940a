// Stands in for the converter library (ShedConverterLib), which cannot be had: ConverterInterface
// hands the work to ffmpeg and ffprobe (they must be on PATH), run as processes.
using System;
using System.Collections.Generic;

namespace ShedConverterLib
{
    /// <summary>
    /// What convert() makes; the caller fills it in before the call.
    /// </summary>
    public class ConversionOptions
    {
        public double DurationLimit;    // seconds; 0 = whole file
        public List<int> SkipAudio = new List<int>();   // source audio tracks left out
        public int Width, Height;       // forced output size; 0x0 keeps the source size (capped by the destination)
        public bool Force;              // encode even where a stream copy would do
        public List<Tuple<int, int, string>> Subtitles = new List<Tuple<int, int, string>>();  // (file, track, language code or null)
        public bool AacPassthrough, Ac3Passthrough, Ac3Both, Ac3AacSurround, DtsAacSurround, DtsAc3;
        public int Threads;             // ffmpeg -threads; 0 = all cores
        public Dictionary<string, string> Tags = new Dictionary<string, string>();  // ffmpeg -metadata key=value
        public string CoverArt;         // image attached as cover art, or null
        public bool SquareCoverArt;     // cut the cover art square (centre)
    }
}
