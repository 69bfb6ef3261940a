/*
 * Loads a subtitle file into a list of timed text entries and writes it back out as SRT, applying
 * a millisecond offset. ParseFile first turns non-SRT input into a temporary SRT through
 * runffmpeg. It then runs a small state machine over the lines, using parseTime to turn each
 * timing into milliseconds and StripStyling to drop tags from the text. Entries, the read encoding
 * and OffSet are shared state: ReparseFile re-reads OriginalFile with another encoding,
 * ScanAndAdjust fixes overlaps in place, and writeSubtitle applies OffSet only while writing and
 * records the output path in WorkingFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SmartConverterPro
{
    public class Subtitle : ShedConverterLib.ConverterCallback
    {
        public string OriginalFile { get; set; }
        public string WorkingFile { get; set; }
        public string Title { get; set; }
        public string Language { get; set; }
        public string OutFile { get; set; }
        /// <summary>
        /// Milliseconds added to every start and end time by writeSubtitle; the entries keep their
        /// parsed times, so changing this never alters Entries.
        /// </summary>
        public long OffSet { get; set; }
        private List<SubtitleEntry> entries;

        public List<SubtitleEntry> Entries { get => entries; set => entries = value; }

        private Encoding encoding;
        private string workingDirectory;

        /// <summary>
        /// Does not read the file: Entries stays null until ParseFile or ReparseFile runs. The
        /// working directory is created here so later temp and output files always have somewhere
        /// to go.
        /// </summary>
        public Subtitle(string subPath)
        {
            OriginalFile = String.Copy(subPath);
            workingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\DaldeBex\\SmartConverterPro";
            if (!Directory.Exists(workingDirectory))
            {
                Directory.CreateDirectory(workingDirectory);
            }
            // Default read encoding until ReparseFile replaces it.
            encoding = Encoding.UTF8;
            OffSet = 0;

        }

        /// <summary>
        /// Replaces Entries with what is read from filePath and returns true only when at least one
        /// entry was read. Anything other than ".srt" (in any case) is first converted to a
        /// temporary SRT in the working directory. That file is deleted after reading.
        /// </summary>
        public bool ParseFile(string filePath)
        {
            Entries = new List<SubtitleEntry>();
            string tempFile = null;
            //Convert this subtitle to SRT if it needs it
            if (!Path.GetExtension(filePath).Equals(".srt", StringComparison.OrdinalIgnoreCase))
            {
                // Passes this object as the callback, whose error methods are all empty, so a
                // failed conversion shows up only as the missing temp file checked below.
                ShedConverterLib.ConverterInterface converter = new ShedConverterLib.ConverterInterface(this);
                tempFile = workingDirectory + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(filePath) + "-testConvert.srt";
                List<string> args = new List<string>
                {
                    "-i",
                    filePath,
                    "-y",
                    tempFile
                };
                // The "-y" argument lets ffmpeg overwrite a leftover temp file of the same name.
                converter.runffmpeg(args);
                filePath = tempFile;
            }

            //now read file
            if (!File.Exists(filePath))
            {
                return false;
            }
            // States 0 and 1 wait for a numeric index line, 2 expects the timing line, and 3
            // collects text until a blank line. A line that does not fit sends the parser back to
            // waiting and drops the partial entry.
            int state = 0;
            SubtitleEntry entry = null;

            foreach (String line in File.ReadAllLines(filePath, encoding))
            {
                var trimmedLine = line.Trim();
                if (state == 1 || state == 0)
                {
                    // The index value itself is discarded; writeSubtitle renumbers entries from 1.
                    if (Int32.TryParse(trimmedLine, out int entryNumber))
                    {
                        entry = new SubtitleEntry();
                        state = 2;
                    }
                }
                else if (state == 2)
                {
                    string[] stringSeparators = new string[] { "-->" };
                    var stringArray = trimmedLine.Split(stringSeparators, StringSplitOptions.None);
                    // A line without "-->" means the block is malformed, so the entry is abandoned
                    // and the parser looks for the next index.
                    if (stringArray.Count() < 2)
                    {
                        state = 0;
                        continue;
                    }
                    entry.StartTime = parseTime(stringArray[0]);
                    entry.EndTime = parseTime(stringArray[1]);

                    if (entry.StartTime < 0 || entry.EndTime < 0)
                    {
                        state = 0;
                        continue;
                    }
                    state = 3;
                }
                else if (state == 3)
                {
                    // A blank line closes the entry. An entry whose timing line is followed
                    // directly by a blank line is still added, with Subtitle null.
                    if (trimmedLine.Length == 0)
                    {
                        Entries.Add(entry);
                        state = 1;
                        entry = null;
                        continue;
                    }
                    if (String.IsNullOrEmpty(entry.Subtitle))
                    {
                        // Only trailing whitespace is removed, so indentation is kept; later lines
                        // are joined with CRLF.
                        entry.Subtitle = StripStyling(line.TrimEnd());
                    }
                    else
                    {
                        entry.Subtitle = entry.Subtitle + "\r\n" + StripStyling(line.TrimEnd());
                    }
                }
            }
            //Handle missing terminal linefeed
            if(entry != null && !String.IsNullOrEmpty(entry.Subtitle))
            {
                // Catches a last block with no blank line after it. Requiring text also keeps an
                // entry whose timing failed to parse from being added.
                Entries.Add(entry);
                entry = null;
            }

            //clean up if we converted the original file
            if(tempFile != null && File.Exists(tempFile))
            {
                File.Delete(tempFile);
            }
            return (Entries.Count>0);
        }

        //Returns time in milliseconds
        private long parseTime(string subTime)
        {
            // Splits on both ':' and ',', so "00:15:54,429" gives 0, 15, 54, 429 and returns
            // ((0*60+15)*60+54)*1000+429 = 954429. A dot before the milliseconds, as in
            // "00:00:01.500", yields three parts and -1; parts after the fourth are ignored.
            var timeArray = subTime.Trim().Split(':',',');
            if (timeArray.Count() < 4)
            {
                return -1;
            }
            //Convert to Int
            if (!Int32.TryParse(timeArray[0], out int hour))
            {
                return -1;
            }
            if (!Int32.TryParse(timeArray[1], out int minute))
            {
                return -1;
            }

            if (!Int32.TryParse(timeArray[2], out int second))
            {
                return -1;
            }

            if (!Int32.TryParse(timeArray[3], out int milli))
            {
                return -1;
            }
            // Accumulating in a long keeps the millisecond total out of int arithmetic.
            long aTime = hour;
            aTime = aTime * 60 + minute;
            aTime = aTime * 60 + second;
            aTime = aTime * 1000 + milli;
            return aTime;
        }



        /// <summary>
        /// outFile is resolved against the working directory; with Path.Combine a rooted path is
        /// used as is. Each block is written as index, timing and text, then an empty line, because
        /// the format ends in CRLF and WriteLine adds another line break.
        /// </summary>
        public void writeSubtitle(string outFile)
        {
            string newFile = System.IO.Path.Combine(workingDirectory, outFile);
            StreamWriter writer = new StreamWriter(newFile, false, Encoding.UTF8);
            int index = 1;

            foreach (SubtitleEntry entry in Entries)
            {
                // The offset is applied and clamped at zero: 3723004 ms is written as
                // 01:02:03,004, and a start of 500 with OffSet -1000 becomes 00:00:00,000.
                long startTime = Math.Max(0, entry.StartTime + OffSet);
                long endTime = Math.Max(0, entry.EndTime + OffSet);

                long startHour = startTime / 3600000;
                long startMin = (startTime % 3600000) / 60000;
                long startSec = (startTime % 60000) / 1000;
                long startMs = (startTime % 1000);
                var endHour = endTime / 3600000;
                var endMin = (endTime % 3600000) / 60000;
                var endSec = (endTime % 60000) / 1000;
                var endMs = endTime % 1000;

                var lineString = String.Format("{0}\r\n{1:D2}:{2:D2}:{3:D2},{4:D3}" + //0
                                        " --> " +
                                        "{5:D2}:{6:D2}:{7:D2},{8:D3}\r\n" + //1
                                        "{9}\r\n", index++, startHour, startMin, startSec, startMs, endHour, endMin, endSec, endMs, entry.Subtitle);
                writer.WriteLine(lineString);
            }
            // Recorded so a later write, such as the edit window's Done, targets the same file.
            WorkingFile = newFile;
            writer.Dispose();
            writer.Close();
        }

        /// <summary>
        /// Discards the current entries, including any ScanAndAdjust changes, and reads
        /// OriginalFile again. For non-SRT input the encoding applies to the converted temp file.
        /// </summary>
        public bool ReparseFile(Encoding newEncoding)
        {
            encoding = newEncoding;
            return ParseFile(OriginalFile);
        }

        public Encoding GetEncoding() { return encoding; }

        public int EntryCount()
        {
            return entries.Count;
        }

        /// <summary>
        /// An out-of-range index or unparsed subtitle gives null instead of throwing.
        /// </summary>
        public SubtitleEntry EntryAtIndex(int index)
        {
            if (entries == null || index >= entries.Count || index < 0)
            {
                return null;
            }
            return entries[index];
        }

        /// <summary>
        /// Walks entries in list order. When one starts at or before the previous end, its start
        /// moves to 20 ms after that end, and its end is kept at least 20 ms after the new start.
        /// Because the previous entry is already adjusted, shifts cascade: with a previous end of
        /// 5000, an entry at 4990–5010 becomes 5020–5040.
        /// </summary>
        public void ScanAndAdjust()
        {
            SubtitleEntry lastEntry = null;
            foreach(SubtitleEntry entry in entries)
            {
                if(lastEntry != null && lastEntry.EndTime >= entry.StartTime)
                {
                    entry.StartTime = lastEntry.EndTime + 20;
                    if(entry.EndTime <= entry.StartTime)
                    {
                        entry.EndTime = entry.StartTime + 20;
                    }
                }
                lastEntry = entry;
            }
        }
        
        //Strip out formatting from the passed string
        //<FONT COLOR="#FFFFFF"> and the like
        private string StripStyling(string subText)
        {
            // Null or empty text is returned unchanged.
            if (String.IsNullOrEmpty(subText))
            {
                return subText;
            }
            // Removes tags such as "<i>", "</b>" and "<font color=...>": a '<' or '/', one character
            // other than '-', then letters, any attributes after a space, and '>'.
            return Regex.Replace(subText, @"[</][^-][a-z]*(\s[^<>]*)?[>]", "", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Converter callbacks; each is empty, so errors reported during runffmpeg are dropped.
        /// </summary>
        public void finishedReadWithError(string error)
        {
        }

        public void finishedMatchWithError(string error)
        {
        }

        public void finishedConversionWithError(string error)
        {
        }

        public void finishedThumbnailWithError(string error)
        {
        }
        public void finishedReadExtraFile(int filenum, string error)
        {
        }
    }
}
