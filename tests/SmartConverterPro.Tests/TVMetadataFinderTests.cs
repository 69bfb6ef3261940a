/*
 * Tests TVMetadataFinder against a LocalResponder that answers each web request through a function
 * of its Uri and records the requested paths by index. The canned XML covers a title search, a
 * series record, an episode record and a banner list. Each test starts a search and then takes the
 * resulting metadata dictionary from TestCallback.Wait. The asserted paths show the request order:
 * the search first, then the series record, then the episode lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace SmartConverterPro.Tests
{
    public class TVMetadataFinderTests
    {
        /// <summary>
        /// A search hit with series id 73, so the later requests go to /series/73/.
        /// </summary>
        private const string search = "<Data><Series><seriesid>73</seriesid><language>en</language><SeriesName>Show Name</SeriesName>"
            + "<Overview>A show.</Overview><FirstAired>2004-09-22</FirstAired></Series></Data>";
        private const string series = "<Data><Series><id>73</id><SeriesName>Show Name</SeriesName><Genre>|Drama|</Genre></Series></Data>";
        private const string episode = "<Data><Episode><id>901</id><EpisodeName>The Return</EpisodeName><SeasonNumber>2</SeasonNumber>"
            + "<EpisodeNumber>5</EpisodeNumber><FirstAired>2005-10-19</FirstAired></Episode></Data>";
        /// <summary>
        /// The only banner is fanart, so no poster is found and the POSTERS list stays empty.
        /// </summary>
        private const string banners = "<Banners><Banner><BannerPath>fanart/73-1.jpg</BannerPath><BannerType>fanart</BannerType></Banner></Banners>";

        /// <summary>
        /// Routes requests by their path. Any path containing "/default/" is the season and episode
        /// lookup, and any path it does not otherwise match gets the series record.
        /// </summary>
        private static string answer(Uri uri)
        {
            string path = uri.AbsolutePath;
            if (path.EndsWith("GetSeries.php"))
                return search;
            if (path.EndsWith("banners.xml"))
                return banners;
            return path.Contains("/default/") ? episode : series;
        }

        [Fact]
        public void TitleSearchEndsWithTheEpisode()
        {
            TestCallback callback = new TestCallback();
            using (LocalResponder responder = new LocalResponder(answer))
            {
                new TVMetadataFinder(Path.GetTempPath(), callback).tvTitleSearch("Show Name", 2, 5);
                Dictionary<string, object> meta = callback.Wait();
                Assert.False(meta.ContainsKey(MetaDataKeys.METADATA_ERROR));
                Assert.Equal("Show Name", meta[MetaDataKeys.SERIES_NAME]);
                Assert.Equal("The Return", meta[MetaDataKeys.EPISODE_NAME]);
                Assert.Equal(2, meta[MetaDataKeys.SEASON_NUMBER]);
                Assert.Equal(5, meta[MetaDataKeys.EPISODE_NUMBER]);
                Assert.Equal(new DateTime(2005, 10, 19), meta[MetaDataKeys.RELEASE_DATE]);
                Assert.Empty((List<string>)meta[MetaDataKeys.POSTERS]);
                // Paths[2] is the third request, the episode looked up by season and episode.
                Assert.Contains("/series/73/default/2/5/", responder.Paths[2]);
            }
        }

        [Fact]
        public void ExactNameBeatsANewerLowerScoringSeries()
        {
            // Substring(6) drops the opening "<Data>" of the single search result, so a newer
            // remake named "Show Name (US)" comes before the exact match inside one Data element.
            string shows = "<Data><Series><seriesid>74</seriesid><language>en</language><SeriesName>Show Name (US)</SeriesName>"
                + "<Overview>A remake.</Overview><FirstAired>2011-01-09</FirstAired></Series>" + search.Substring(6);
            TestCallback callback = new TestCallback();
            using (LocalResponder responder = new LocalResponder(uri => uri.AbsolutePath.EndsWith("GetSeries.php") ? shows : answer(uri)))
            {
                new TVMetadataFinder(Path.GetTempPath(), callback).tvTitleSearch("Show Name", 2, 5);
                callback.Wait();
                // Paths[1] is the series fetch, so this checks that id 73 was picked over 74.
                Assert.Contains("/series/73/", responder.Paths[1]);
            }
        }

        [Fact]
        public void EachSearchOnOneFinderStartsClean()
        {
            TestCallback callback = new TestCallback();
            // Any query with "Missing" gets an empty result, and the air-date lookup gets the
            // canned episode.
            using (LocalResponder responder = new LocalResponder(uri => uri.Query.Contains("Missing") ? "<Data></Data>"
                : uri.AbsolutePath.EndsWith("GetEpisodeByAirDate.php") ? episode : answer(uri)))
            {
                TVMetadataFinder finder = new TVMetadataFinder(Path.GetTempPath(), callback);
                finder.tvTitleSearch("Missing", 2, 5);
                Assert.Equal("No Results found for Missing", callback.Wait()[MetaDataKeys.METADATA_ERROR]);

                // An air-date search after a failed one reports no old error.
                finder.tvTitleSearch("Show Name", new DateTime(2005, 10, 19));
                Assert.False(callback.Wait().ContainsKey(MetaDataKeys.METADATA_ERROR));
                // The failed search made only Paths[0], so the air-date search's search, series
                // and date requests fall at indices 1 to 3.
                Assert.EndsWith("GetEpisodeByAirDate.php", responder.Paths[3]);

                // A season and episode search after it does not look the episode up by the old date.
                finder.tvTitleSearch("Show Name", 2, 5);
                callback.Wait();
                // Index 7 counts every request of the two earlier searches. It must be the season
                // and episode path, not another date lookup.
                Assert.Contains("/series/73/default/2/5/", responder.Paths[7]);
            }
        }

        [Fact]
        public void FailedPosterDownloadLeavesNoFileBehind()
        {
            string folder = Path.Combine(Path.GetTempPath(), "posters-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            TestCallback callback = new TestCallback();
            // A null answer makes every request fail, including the poster download.
            using (new LocalResponder(uri => null))
            {
                new TVMetadataFinder(folder, callback).doDownload("http://thetvdb.com/banners/posters/73-1.jpg", Path.Combine(folder, "73-0_d.jpg"));
                Assert.StartsWith("Download Error", (string)callback.Wait()[MetaDataKeys.METADATA_ERROR]);
                // The failed download must not leave a partial file in the target folder.
                Assert.Empty(Directory.GetFiles(folder));
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ServerErrorEndsWithMetadataError()
        {
            TestCallback callback = new TestCallback();
            // Only the episode lookup fails. The error text includes the 500 status.
            using (new LocalResponder(uri => uri.AbsolutePath.Contains("/default/") ? null : answer(uri)))
            {
                new TVMetadataFinder(Path.GetTempPath(), callback).tvTitleSearch("Show Name", 2, 5);
                Dictionary<string, object> meta = callback.Wait();
                Assert.Contains("500", (string)meta[MetaDataKeys.METADATA_ERROR]);
                // After the failure, the callback's SearchResults flag is still false.
                Assert.False(callback.SearchResults);
            }

            // An air date with no episode is an error too, not an empty episode.
            using (new LocalResponder(uri => uri.AbsolutePath.EndsWith("GetEpisodeByAirDate.php") ? "<Data><Error>No results</Error></Data>" : answer(uri)))
            {
                // An Error element in the air-date answer must still end with METADATA_ERROR set.
                new TVMetadataFinder(Path.GetTempPath(), callback).tvTitleSearch("Show Name", new DateTime(2005, 10, 19));
                Assert.True(callback.Wait().ContainsKey(MetaDataKeys.METADATA_ERROR));
            }
        }
    }
}
