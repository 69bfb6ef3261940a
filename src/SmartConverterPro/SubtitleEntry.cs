using System;

/// <summary>
/// 206
/// 00:15:54,429 --> 00:15:56,282
///
/// </summary>
namespace SmartConverterPro
{
    /// <summary>
    /// One SRT cue. StartTime and EndTime are in milliseconds.
    /// </summary>
    public class SubtitleEntry
    {
        public long StartTime { get; set; }
        public long EndTime { get; set; }
        public String Subtitle { get; set; }

        public SubtitleEntry()
        {

        }

        /// <summary>
        /// Adds the offset before splitting, so 954429 with offset 1500 gives "00:15:55,929"; a time
        /// moved before the start is 0. Hours are zero-padded to at least two digits.
        /// </summary>
        public string StartTimeString(long offset)
        {
            var mSecStart = Math.Max(0, StartTime + offset);
            var hourStart = mSecStart / 3600000;
            var minStart = (mSecStart % 3600000) / 60000;
            var secStart = (mSecStart % 60000) / 1000;
            var msStart = (mSecStart % 1000);
            return String.Format("{0:D2}:{1:D2}:{2:D2},{3:D3}", hourStart, minStart, secStart, msStart);
        }

        /// <summary>
        /// Uses the same split as StartTimeString, applied to EndTime.
        /// </summary>
        public string EndTimeString(long offset)
        {
            var mSecEnd = Math.Max(0, EndTime + offset);
            var hourEnd = mSecEnd / 3600000;
            var minEnd = (mSecEnd % 3600000) / 60000;
            var secEnd = (mSecEnd % 60000) / 1000;
            var msEnd = (mSecEnd % 1000);
            return String.Format("{0:D2}:{1:D2}:{2:D2},{3:D3}", hourEnd, minEnd, secEnd, msEnd);
        }
    }
}
