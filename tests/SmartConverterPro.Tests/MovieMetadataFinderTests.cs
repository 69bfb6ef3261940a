/*
 * Tests MovieMetadataFinder against a LocalResponder that serves canned JSON for each request
 * path. The search helper runs one title search, waits for the single callback, and checks that
 * the callback came through the search-results path exactly when PresentSearchResults is set. The
 * cases cover a full details fetch, choosing a film by year, presenting all matches, starting from
 * a known ID while the configuration is unloaded, no matches, and a refused connection, which must
 * end in METADATA_ERROR.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Xunit;

namespace SmartConverterPro.Tests
{
    public class MovieMetadataFinderTests
    {
        /// <summary>
        /// Two films with the same title but different ids and years, so only the year can tell
        /// them apart.
        /// </summary>
        private const string twoFilms = "{\"results\":[{\"id\":603,\"title\":\"The Film\",\"release_date\":\"2003-05-15\"},"
            + "{\"id\":604,\"title\":\"The Film\",\"release_date\":\"1999-03-31\"}]}";

        // Configuration, translations, releases, casts and images are the same for every film.
        private static string answer(Uri uri, string results)
        {
            string path = uri.AbsolutePath;
            if (path.EndsWith("/configuration"))
                return "{\"images\":{\"base_url\":\"http://image.example/t/p/\",\"poster_sizes\":[\"w92\",\"w780\",\"w342\"]}}";
            // "/3/configuration" splits into just three parts, so it is answered first, before
            // index 3 is read. For the other paths index 3 is taken as the film id; for
            // /3/search/movie it is "movie" and goes unused.
            string id = path.Split('/')[3];
            if (path.EndsWith("/search/movie"))
                return results;
            if (path.EndsWith("/translations"))
                return "{\"id\":" + id + ",\"translations\":[{\"iso_639_1\":\"en\"}]}";
            // GB rates the film 15 and US rates it R; the first test expects R.
            if (path.EndsWith("/releases"))
                return "{\"countries\":[{\"iso_3166_1\":\"GB\",\"certification\":\"15\"},{\"iso_3166_1\":\"US\",\"certification\":\"R\"}]}";
            if (path.EndsWith("/casts"))
                return "{\"cast\":[{\"name\":\"An Actor\",\"character\":\"Neo\"}],\"crew\":[]}";
            if (path.EndsWith("/images"))
                return "{\"posters\":[]}";
            // Any other path is the details request. The title "Film <id>" shows that details were
            // fetched and not just the search hit; 604 keeps its 1999 date.
            return "{\"id\":" + id + ",\"title\":\"Film " + id + "\",\"release_date\":\"" + (id == "604" ? "1999-03-31" : "2003-05-15")
                + "\",\"runtime\":136,\"genres\":[{\"id\":28,\"name\":\"Action\"}]}";
        }

        private static Dictionary<string, object> search(string results, int year, bool present)
        {
            TestCallback callback = new TestCallback();
            using (new LocalResponder(uri => answer(uri, results)))
            {
                MovieMetadataFinder finder = new MovieMetadataFinder(Path.GetTempPath(), callback);
                finder.PresentSearchResults = present;
                // The tests pass a year of 0 where the year is not meant to pick the film.
                finder.movieTitleSearch("The Film", year);
                Dictionary<string, object> meta = callback.Wait();
                Assert.Equal(present, callback.SearchResults);
                return meta;
            }
        }

        [Fact]
        public void TitleSearchEndsWithTheFilmDetails()
        {
            Dictionary<string, object> meta = search("{\"results\":[{\"id\":603,\"title\":\"The Film\",\"release_date\":\"2003-05-15\"}]}", 0, false);
            Assert.False(meta.ContainsKey(MetaDataKeys.METADATA_ERROR));
            Assert.Equal("Film 603", meta[MetaDataKeys.TITLE]);
            Assert.Equal(new DateTime(2003, 5, 15), meta[MetaDataKeys.RELEASE_DATE]);
            // Asserted as 136L because Assert.Equal on objects also compares type, and an int 136
            // would not match.
            Assert.Equal(136L, meta[MetaDataKeys.RUNTIME]);
            Assert.Equal(new List<string> { "Action" }, meta[MetaDataKeys.GENRES]);
            Assert.Equal("R", meta[MetaDataKeys.CONTENT_RATING]);
            Assert.Equal("An Actor", ((List<Dictionary<string, string>>)meta[MetaDataKeys.CAST])[0]["name"]);
            // w780 is chosen from the configured sizes even though it is not the last one listed.
            Assert.Equal("http://image.example/t/p/w780", MetadataConfig.Configuration.MovieImageURL);
        }

        [Fact]
        public void YearPicksTheFilmReleasedThatYear()
        {
            Dictionary<string, object> meta = search(twoFilms, 1999, false);
            // The year 1999 selects id 604 over 603, which is listed first.
            Assert.Equal("Film 604", meta[MetaDataKeys.TITLE]);
        }

        [Fact]
        public void PresentedSearchStopsWithAllFilms()
        {
            Dictionary<string, object> meta = search(twoFilms, 0, true);
            // Presenting stops after the search, with both films listed and no details such as
            // runtime fetched.
            Assert.Equal(2, ((List<Dictionary<string, object>>)meta[MetaDataKeys.ALL_VIDEOS]).Count);
            Assert.False(meta.ContainsKey(MetaDataKeys.RUNTIME));

            // A film listed with no release date is kept, without one.
            meta = search("{\"results\":[{\"id\":605,\"title\":\"The Film\"}]}", 0, true);
            // The single listed film has no release date, so no RELEASE_DATE key is added.
            Assert.False(((List<Dictionary<string, object>>)meta[MetaDataKeys.ALL_VIDEOS])[0].ContainsKey(MetaDataKeys.RELEASE_DATE));
        }

        [Fact]
        public void FoundFilmWaitsForTheConfigurationAndGoesOnAlone()
        {
            // Cleared so the finder has to load the configuration first. The id is given, so no
            // search request may be sent.
            MetadataConfig.Configuration.MoviesConfigured = false;
            TestCallback callback = new TestCallback();
            using (LocalResponder responder = new LocalResponder(uri => answer(uri, twoFilms)))
            {
                new MovieMetadataFinder(Path.GetTempPath(), callback).foundMovieSearch("The Film", 604, 1999);
                Assert.Equal("Film 604", callback.Wait()[MetaDataKeys.TITLE]);
                // The configuration must be the first request logged.
                Assert.Equal("/3/configuration", responder.Paths[0]);
                Assert.DoesNotContain("/3/search/movie", responder.Paths);
            }
        }

        [Fact]
        public void NoResultsEndsWithMetadataError()
        {
            Dictionary<string, object> meta = search("{\"results\":[]}", 0, false);
            Assert.Equal("No Results found for The Film", meta[MetaDataKeys.METADATA_ERROR]);
        }

        [Fact]
        public void RefusedConnectionEndsWithMetadataError()
        {
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // With a closed port as the proxy, every request fails to connect.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + LocalResponder.ClosedPort());
            try
            {
                TestCallback callback = new TestCallback();
                new MovieMetadataFinder(Path.GetTempPath(), callback).movieTitleSearch("The Film", 0);
                Assert.True(callback.Wait().ContainsKey(MetaDataKeys.METADATA_ERROR));
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
            }
        }
    }
}
