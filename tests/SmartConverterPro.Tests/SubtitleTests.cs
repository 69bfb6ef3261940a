/*
 * Tests the Subtitle class by writing subtitle text to files and parsing them back. xUnit makes a
 * new instance for each test, so the constructor and Dispose give every test its own empty
 * temporary folder and then delete it. The parse helper is the usual starting point: it writes the
 * text, builds a Subtitle on that path and requires ParseFile to succeed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace SmartConverterPro.Tests
{
    public class SubtitleTests : IDisposable
    {
        /// <summary>
        /// The folder name includes a fresh GUID, so runs that overlap in time never share files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "subtests-" + Guid.NewGuid().ToString("N"));

        public SubtitleTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Recursive delete also removes the output files the tests write.
            Directory.Delete(folder, true);
        }

        private Subtitle parse(string name, string text)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            Subtitle subtitle = new Subtitle(path);
            Assert.True(subtitle.ParseFile(path));
            return subtitle;
        }

        [Fact]
        public void SrtParsesIntoPlainEntries()
        {
            // Formatting tags are stripped and a two-line cue keeps its lines joined by CRLF.
            // Times are in milliseconds: 00:15:54,429 is 15*60000 + 54*1000 + 429 = 954429.
            Subtitle subtitle = parse("a.srt", "1\r\n00:00:01,000 --> 00:00:02,500\r\n<i>Hello</i> <font color=\"#FFFFFF\">there</font>\r\n\r\n2\r\n00:15:54,429 --> 00:15:56,282\r\nFirst line\r\n<b>Second</b> line");
            Assert.Equal(2, subtitle.EntryCount());
            Assert.Equal("Hello there", subtitle.Entries[0].Subtitle);
            Assert.Equal(1000, subtitle.Entries[0].StartTime);
            Assert.Equal(2500, subtitle.Entries[0].EndTime);
            Assert.Equal("First line\r\nSecond line", subtitle.Entries[1].Subtitle);
            Assert.Equal(954429, subtitle.Entries[1].StartTime);
        }

        [Fact]
        public void WriteShiftsTimesByTheOffset()
        {
            // 00:59:59,000 is 3599000 ms. With the 1500 offset it becomes 3600500, which is
            // written as 01:00:00,500, and the end 3600900 becomes 3602400, written as
            // 01:00:02,400.
            Subtitle subtitle = parse("a.srt", "1\n00:59:59,000 --> 01:00:00,900\nHello\n");
            subtitle.OffSet = 1500;
            string outFile = Path.Combine(folder, "out.srt");
            subtitle.writeSubtitle(outFile);
            // After writing, the subtitle points at the new file.
            Assert.Equal(outFile, subtitle.WorkingFile);
            // The empty last line is the blank line that ends a cue.
            Assert.Equal(new[] { "1", "01:00:00,500 --> 01:00:02,400", "Hello", "" }, File.ReadAllLines(outFile));

            // A time moved before the start is written as zero.
            subtitle.OffSet = -3600000;
            // 3599000 - 3600000 is -1000, so the start is written as zero, while the end, 3600900
            // - 3600000 = 900, stays positive.
            subtitle.writeSubtitle(outFile);
            Assert.Equal(new[] { "1", "00:00:00,000 --> 00:00:00,900", "Hello", "" }, File.ReadAllLines(outFile));
        }

        [Fact]
        public void ScanAndAdjustSeparatesOverlappingCues()
        {
            Subtitle subtitle = new Subtitle(Path.Combine(folder, "a.srt"));
            subtitle.Entries = new List<SubtitleEntry>
            {
                new SubtitleEntry { StartTime = 0, EndTime = 5000 },
                new SubtitleEntry { StartTime = 4900, EndTime = 5010 },
                new SubtitleEntry { StartTime = 5030, EndTime = 9000 }
            };
            // The expected values show a 20 ms gap. The second start moves from 4900 to 5000 + 20.
            // Its old end of 5010 now falls before that start, so it becomes 5040. The third start
            // of 5030 is then below 5040 and moves to 5060.
            subtitle.ScanAndAdjust();
            // The second ends before its new start, so its end moves too; the third overlaps the moved second.
            Assert.Equal(5020, subtitle.Entries[1].StartTime);
            Assert.Equal(5040, subtitle.Entries[1].EndTime);
            Assert.Equal(5060, subtitle.Entries[2].StartTime);
            Assert.Equal(9000, subtitle.Entries[2].EndTime);
        }

        [Fact]
        public void OtherFormatIsReadThroughFfmpeg()
        {
            Subtitle subtitle = parse("b.vtt", "WEBVTT\n\n00:00:01.000 --> 00:00:02.500\nHello\n");
            Assert.Equal(1, subtitle.EntryCount());
            Assert.Equal("Hello", subtitle.Entries[0].Subtitle);
            Assert.Equal(1000, subtitle.Entries[0].StartTime);
            Assert.Equal(2500, subtitle.Entries[0].EndTime);
            string temp = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DaldeBex", "SmartConverterPro", "b-testConvert.srt");
            // The intermediate SRT file made while converting must be gone once parsing ends.
            Assert.False(File.Exists(temp));
        }
    }
}
