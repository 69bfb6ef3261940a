using System;
using Xunit;

namespace SmartConverterPro.Tests
{
    public class NameParserTests
    {
        [Fact]
        public void SceneNameGivesShowSeasonAndEpisode()
        {
            NameParser parser = new NameParser("Show.Name.S02E05.720p.HDTV.x264.mkv");
            Assert.True(parser.isTVSeries());
            Assert.Equal("Show Name", parser.getVideoName());
            Assert.Equal(2, parser.getSeason());
            Assert.Equal(5, parser.getEpisode());
            Assert.Null(parser.getAirDate());

            // A three-digit episode keeps its last digit.
            Assert.Equal(100, new NameParser("Show.Name.S01E100.720p.HDTV.x264.mkv").getEpisode());
        }

        [Fact]
        public void DatedEpisodeGivesItsAirDate()
        {
            NameParser parser = new NameParser("The.Daily.Show.2012.06.05.HDTV.x264.mp4");
            Assert.True(parser.isTVSeries());
            Assert.Equal("The Daily Show", parser.getVideoName());
            Assert.Equal(new DateTime(2012, 6, 5), parser.getAirDate());
        }

        [Fact]
        public void FilmGivesItsYearAndNotTheCodecDigits()
        {
            // x264 and 1080p must not be read as an episode number or a year.
            NameParser parser = new NameParser("Dune.Part.Two.2024.1080p.WEBRip.x264.mkv");
            Assert.True(parser.isMovie());
            Assert.Equal("Dune Part Two", parser.getVideoName());
            Assert.Equal(2024, parser.getYear());
            Assert.Equal(new DateTime(2024, 1, 1), parser.getAirDate());
            Assert.True(new NameParser("Dune.Part.Two.2024.1080p.WEBRip.x265.mkv").isMovie());
            Assert.True(new NameParser("Dune.Part.Two.2024.1080p.WEB-DL.H.265-GROUP.mkv").isMovie());
        }

        [Fact]
        public void HomeVideoKeepsTheWholeName()
        {
            NameParser parser = new NameParser("Kids_at_the-beach.mov");
            Assert.Equal(NameParser.VideoType.HomeMovie, parser.getVideoType());
            Assert.Equal("Kids at the beach", parser.getVideoName());
            Assert.Null(parser.getAirDate());

            // A camera counter, or a 1080p tag with no year, is no season and episode.
            Assert.Equal(NameParser.VideoType.HomeMovie, new NameParser("IMG_1234.mov").getVideoType());
            Assert.Equal(NameParser.VideoType.HomeMovie, new NameParser("Kids.at.the.beach.1080p.mkv").getVideoType());
            // Nor is a phone's date and time stamp a film's year.
            Assert.Equal(NameParser.VideoType.HomeMovie, new NameParser("VID_20190704_123456.mp4").getVideoType());
            // A date that opens the name leaves no series or film name, so it is a home video too.
            parser = new NameParser("2019-07-04 Birthday.mp4");
            Assert.Equal(NameParser.VideoType.HomeMovie, parser.getVideoType());
            Assert.Equal("2019 07 04 Birthday", parser.getVideoName());
        }
    }
}
