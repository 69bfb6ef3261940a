/*
 * Fetches movie metadata from The Movie Database's web API through a chain of asynchronous
 * requests, each one started from the previous response's handler. A title search, or a search
 * from a known movie ID, first makes sure the image configuration is loaded. It then requests
 * translations, movie details, releases, cast and posters in that order, and usually ends by using
 * a cached poster file or starting its download. Responses are handled in requestComplete, which
 * routes each one to a single parser. The parsers write into the shared metaData dictionary and
 * report failures by storing METADATA_ERROR and calling the callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SmartConverterCommon;

namespace SmartConverterPro
{
    /// <summary>
    /// Holds one search at a time. searchTitle, searchID, searchYear and doingFoundSearch are
    /// overwritten by each entry point, so only one request chain should be in flight per instance.
    /// </summary>
    public class MovieMetadataFinder : MetadataFinder
    {
        /// <summary>
        /// Appended as the api_key query parameter to every URL this class builds, including the
        /// poster image download.
        /// </summary>
        private static string movieDBAPIKey = "YOUR_TMDB_API_KEY";

        private string searchTitle;
        /// <summary>
        /// Movie ID used by the detail steps after translations. It is set by foundMovieSearch and
        /// movieIDSearch, and read by the releases, cast, posters and configuration-resume steps.
        /// </summary>
        private int searchID;
        /// <summary>
        /// Year to prefer among title results; 0 means no preference.
        /// </summary>
        private int searchYear;
        /// <summary>
        /// Set by foundMovieSearch and cleared only when processConfigResponse resumes the found
        /// search, which it routes to translations instead of a title search.
        /// </summary>
        private bool doingFoundSearch;

        public MovieMetadataFinder(string aCache, MetadataCallback aCallback) : base(aCache, aCallback)
        {
            this.searchYear = 0;
        }

        /// <summary>
        /// Returns true when the shared image configuration is already loaded. Otherwise it starts
        /// the configuration request and returns false, and the caller must stop there;
        /// processConfigResponse later resumes the search from the fields saved before this call.
        /// </summary>
        private bool checkConfiguration()
        {
            if (MetadataConfig.Configuration.MoviesConfigured)
                return true;

            string url = "http://api.themoviedb.org/3/configuration?api_key=" + movieDBAPIKey;

            doRequest(url, REQUEST_CONFIG);
            return false;
        }
        
        /// <summary>
        /// Saves title and year before checking configuration so the configuration handler can
        /// replay this call with the same arguments.
        /// </summary>
        public override void movieTitleSearch(String title, int aYear)
        {
            searchTitle = title;
            searchYear = aYear;
            if (!checkConfiguration())
                return;

            string url = "http://api.themoviedb.org/3/search/movie?query=" + Uri.EscapeDataString(title) + "&api_key="+ movieDBAPIKey;

            // Unlike foundMovieSearch, metaData is kept and only a stale error is dropped, so keys
            // from earlier searches stay until a later response overwrites them.
            metaData.Remove(MetaDataKeys.METADATA_ERROR);

            doRequest(url, REQUEST_TITLE);
        }

        /// <summary>
        /// Starts from a movie ID already chosen and skips the title search. metaData is replaced
        /// with a fresh dictionary seeded from the arguments. When a year is given the release date
        /// becomes January 1 of it, e.g. 1999 gives 1999-01-01, until the details response supplies
        /// a parseable date.
        /// </summary>
        public void foundMovieSearch(String aTitle, int aMovieID, int aYear)
        {
            searchID = aMovieID;
            searchYear = aYear;
            searchTitle = aTitle;
            this.metaData = new Dictionary<string, dynamic>();
            this.metaData[MetaDataKeys.METADATA_TYPE] = MetaDataKeys.MEDIA_MOVIE;
            this.metaData[MetaDataKeys.TITLE] = aTitle;
            this.metaData[MetaDataKeys.METADATA_ID] = aMovieID;
            if (aYear > 0)
            {
                this.metaData[MetaDataKeys.RELEASE_DATE] = new DateTime(aYear, 1, 1);
            }

            metaData.Remove(MetaDataKeys.METADATA_ERROR);
            doingFoundSearch = true;

            if (!checkConfiguration())
                return;

            // Same request as findTranslations; the chain continues in
            // processTranslationsResponse.
            string url = "http://api.themoviedb.org/3/movie/"+aMovieID+"/translations?api_key=" + movieDBAPIKey;
            doRequest(url, REQUEST_TRANSLATIONS);
        }

        private void findTranslations(int aMovieID)
        {
            string url = "http://api.themoviedb.org/3/movie/" + aMovieID + "/translations?api_key=" + movieDBAPIKey;
            doRequest(url, REQUEST_TRANSLATIONS);
        }

        /// <summary>
        /// Requests the main detail record. The language parameter is added only when languageCode
        /// is set, and processTranslationsResponse sets it to a listed translation or to en before
        /// calling this.
        /// </summary>
        private void movieIDSearch(int aMovieID)
        {
            searchID = aMovieID;
            string url = "http://api.themoviedb.org/3/movie/" + searchID + "?api_key=" + movieDBAPIKey;
            if (!string.IsNullOrEmpty(languageCode))
            {
                url = url + "&language=" + languageCode;
            }
             
            doRequest(url, REQUEST_ID);
        }

        private void findReleases(int aMovieID)
        {
            string url = "http://api.themoviedb.org/3/movie/" + aMovieID + "/releases?api_key=" + movieDBAPIKey;
            doRequest(url, REQUEST_RELEASES);
        }

        private void findMovieCast(int aMovieID)
        {
            // The URL is built from searchID; every caller in this class passes searchID as
            // aMovieID.
            string url = "http://api.themoviedb.org/3/movie/" + searchID + "/casts?api_key=" + movieDBAPIKey;
            doRequest(url, REQUEST_CAST);
        }

        private void findMoviePosters(int aMovieID)
        {
            string url = "http://api.themoviedb.org/3/movie/" + searchID + "/images?api_key=" + movieDBAPIKey;
            doRequest(url, REQUEST_POSTERS);
        }

        /// <summary>
        /// Takes entry posterIndex of the POSTERS list, remembers it as this movie's default and in
        /// POSTER_INDEX, then uses a cached file or starts a download. Returns false when
        /// configuration was not yet loaded or the cached file was used, and true only when a
        /// download was started. posterIndex must be within the list.
        /// </summary>
        public override bool downloadPoster(int posterIndex)
        {
            if (!checkConfiguration())
                return false;
            Dictionary<String, String> defaults = AppResources.getDefaultPosters();

            // Same key format as processFindPostersResponse, so the saved index is found again the
            // next time this movie is looked up.
            string defaultsKey = "movie_" + metaData[MetaDataKeys.METADATA_ID];
            List<String> posters = metaData[MetaDataKeys.POSTERS] as List<String>;

            AppResources.setDefaultPoster(defaultsKey, posterIndex);
            metaData[MetaDataKeys.POSTER_INDEX] = "" + posterIndex;
            string posterPath = posters[posterIndex];
            // The cache file name is the ID, a dash, the index and the remote extension; ID 603,
            // index 2 and path /abc.jpg give 603-2.jpg, so each poster of a movie gets its own
            // file.
            string localFileName = metaData[MetaDataKeys.METADATA_ID] + "-" + posterIndex + System.IO.Path.GetExtension(posterPath);
            string fullLocalPath = cachePath + "\\" + localFileName;
            // On a cache hit the callback gets the finished metadata at once, and no download
            // starts.
            if (System.IO.File.Exists(fullLocalPath))
            {//image in cache use this one
                metaData[MetaDataKeys.LOCAL_POSTER] = fullLocalPath;
                this.callback.metadataReceived(metaData);
                return false;
            }

            // MovieImageURL already holds the base URL plus the size segment chosen in
            // processConfigResponse, so only the poster path is appended.
            string source = MetadataConfig.Configuration.MovieImageURL + posterPath + "?api_key=" + movieDBAPIKey;

            doDownload(source, fullLocalPath);

            return true;
        }

        /// <summary>
        /// Receives each finished request. Cancellation and errors end the chain with
        /// METADATA_ERROR set, sent to metadataSearchResultsReceived when PresentSearchResults is
        /// true and to metadataReceived otherwise. A successful result goes to the parser matching
        /// requestType; each doRequest call in this class passes one of these constants, and each
        /// parser starts the next request or calls back.
        /// </summary>
        public override void requestComplete(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                Console.WriteLine("MovieMF:: request cancelled");
                metaData[MetaDataKeys.METADATA_ERROR] = "Request Cancelled";
                if (PresentSearchResults)
                {
                    callback.metadataSearchResultsReceived(metaData);
                    return;
                }
                else
                {
                    callback.metadataReceived(metaData);
                    return;
                }
            }

            if (e.Error == null)
            {//sucess

                if (requestType.Equals(REQUEST_CONFIG))
                {
                    processConfigResponse(e.Result);
                }
                else if (requestType.Equals(REQUEST_TITLE))
                {
                    processTitleResponse(e.Result);
                }
                else if (requestType.Equals(REQUEST_TRANSLATIONS))
                {
                    processTranslationsResponse(e.Result);
                }
                else if (requestType.Equals(REQUEST_ID))
                {
                    processFindMovieIDResponse(e.Result);
                }
                else if (requestType.Equals(REQUEST_RELEASES))
                {
                    processFindReleasesResponse(e.Result);
                }
                else if (requestType.Equals(REQUEST_CAST))
                {
                    processFindCastResponse(e.Result);
                }
                else if (requestType.Equals(REQUEST_POSTERS))
                {
                    processFindPostersResponse(e.Result);
                }
            }
            else
            {
                Console.WriteLine("MovieMF:: error searching: "+e.Error.Message);
                metaData[MetaDataKeys.METADATA_ERROR] = e.Error.Message;
                if (PresentSearchResults)
                {
                    callback.metadataSearchResultsReceived(metaData);
                    return;
                }
                else
                {
                    callback.metadataReceived(metaData);
                    return;
                }
            }
        }

        /// <summary>
        /// Builds ALL_VIDEOS from the search results. Each release date is parsed into a DateTime
        /// or removed when it is absent or unparseable, so later code can read any remaining date
        /// directly as a DateTime.
        /// </summary>
        private void processTitleResponse(System.IO.Stream response)
        {
            Console.WriteLine("MovieFinder:: Title Search response");
            if (response != null)
            {
                System.IO.StreamReader sr = new System.IO.StreamReader(response);
                string data = sr.ReadToEnd();
                sr.Close();
                
                Dictionary<string, dynamic> json = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(data);

                JArray retArray = json["results"];

                List<Dictionary<string, dynamic>> results = new List<Dictionary<string, dynamic>>();

                foreach (JObject obj in retArray)
                {
                    Dictionary<string, dynamic> entry = obj.ToObject<Dictionary<string, dynamic>>();
                    
                    DateTime date;
                    if (entry.ContainsKey(MetaDataKeys.RELEASE_DATE) && DateTime.TryParse((string)entry[MetaDataKeys.RELEASE_DATE], out date))
                    {
                        entry[MetaDataKeys.RELEASE_DATE] = date;
                    }
                    else
                    {
                        entry.Remove(MetaDataKeys.RELEASE_DATE);
                    }
                    results.Add(entry);
                }

                this.metaData[MetaDataKeys.ALL_VIDEOS] = results;
                if (results.Count > 0)
                {
                    int index = 0;
                    // Picks the first result released in searchYear, and entries without a date
                    // still advance the index. With searchYear 2010 and dates 2012, none, 2010 the
                    // index stops at 2; when nothing matches, the loop ends at Count and the index
                    // falls back to 0.
                    if (searchYear != 0)
                    {
                        foreach (Dictionary<string, dynamic> entry in results)
                        {
                            if (entry.ContainsKey(MetaDataKeys.RELEASE_DATE))
                            {
                                DateTime date = entry[MetaDataKeys.RELEASE_DATE];
                                if (date.Year == searchYear)
                                    break;
                            }
                            index++;
                        }
                        if (index >= results.Count)
                            index = 0;
                    }

                    Dictionary<String, dynamic> pick = results[index];
                    int id = (int)pick[MetaDataKeys.METADATA_ID];
                    // When presenting results, the caller gets the whole list to choose from and
                    // the chain stops here. Otherwise the picked ID continues into translations.
                    if (PresentSearchResults)
                    {
                        callback.metadataSearchResultsReceived(metaData);
                    }
                    else
                    {
                        findTranslations(id);
                    }
                }
                else
                {
                    Console.WriteLine("MovieFinder:: No Results Found");
                    // An empty result list is reported as an error naming the searched title.
                    metaData[MetaDataKeys.METADATA_ERROR] = "No Results found for " + searchTitle;
                    if (PresentSearchResults)
                    {
                        callback.metadataSearchResultsReceived(metaData);
                    }
                    else
                    {
                        callback.metadataReceived(metaData);
                    }
                }
            }
            else
            {
                Console.WriteLine("MovieFinder:: title response is null!");
                metaData[MetaDataKeys.METADATA_ERROR] = "title Response null";
                if (PresentSearchResults)
                {
                    callback.metadataSearchResultsReceived(metaData);
                }
                else
                {
                    callback.metadataReceived(metaData);
                }
            }
        }

        /// <summary>
        /// Collects the ISO 639-1 codes the movie is translated into and keeps languageCode only
        /// when it is among them, otherwise switching to en. The details request then asks for a
        /// listed language or for en. The movie ID is read from this response and passed on.
        /// </summary>
        private void processTranslationsResponse(System.IO.Stream response)
        {
            Console.WriteLine("MovieFinder:: Translations Search response");
            if (response != null)
            {
                System.IO.StreamReader sr = new System.IO.StreamReader(response);
                String data = sr.ReadToEnd();
                sr.Close();

                Dictionary<string, dynamic> rootObject = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(data);
                JArray retArray = rootObject[MDB_TRANSLATIONS];
                List<string> availableLocal = new List<string>();
                foreach (JObject obj in retArray)
                {
                    availableLocal.Add((string)obj.GetValue("iso_639_1"));
                }

                if (!availableLocal.Contains(languageCode))
                {//default to english
                    languageCode = "en";
                }
                int movieID = (int)rootObject["id"];

                movieIDSearch(movieID);
            }
            else
            {
                Console.WriteLine("MovieFinder:: Translations Search response is null!");
                metaData[MetaDataKeys.METADATA_ERROR] = "Translations Search response null";
                callback.metadataReceived(metaData);
            }
        }

        /// <summary>
        /// Copies each detail field that is present into metaData under its MetaDataKeys name, so a
        /// missing field leaves any earlier value in place, such as the seed title from
        /// foundMovieSearch. The type and site fields are set on every call.
        /// </summary>
        private void processFindMovieIDResponse(System.IO.Stream response)
        {
            Console.WriteLine("MovieFinder:: FindMovieID response");
            if (response != null)
            {
                System.IO.StreamReader sr = new System.IO.StreamReader(response);
                string data = sr.ReadToEnd();
                sr.Close();

                dynamic json = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(data);
                if (json.ContainsKey(MDB_RUNTIME))
                {
                    metaData[MetaDataKeys.RUNTIME] = json[MDB_RUNTIME];
                }
                if (json.ContainsKey(MDB_BUDGET))
                {
                    metaData[MetaDataKeys.BUDGET] = json[MDB_BUDGET];
                }
                if (json.ContainsKey(MDB_REVENUE))
                {
                    metaData[MetaDataKeys.REVENUE] = json[MDB_REVENUE];
                }
                if (json.ContainsKey(MDB_MOVIEID))
                {
                    metaData[MetaDataKeys.METADATA_ID] = json[MDB_MOVIEID];
                }
                if (json.ContainsKey(MDB_TITLE))
                {
                    metaData[MetaDataKeys.TITLE] = json[MDB_TITLE];
                }
                if (json.ContainsKey(MDB_ORIGINAL_TITLE))
                {
                    metaData[MetaDataKeys.ORIGINAL_TITLE] = json[MDB_ORIGINAL_TITLE];
                }
                if (json.ContainsKey(MDB_ADULT))
                {
                    metaData[MetaDataKeys.ADULT] = json[MDB_ADULT];
                }
                if (json.ContainsKey(MDB_HOMEPAGE))
                {
                    metaData[MetaDataKeys.HOMEPAGE] = json[MDB_HOMEPAGE];
                }
                if (json.ContainsKey(MDB_STATUS))
                {
                    metaData[MetaDataKeys.STATUS] = json[MDB_STATUS];
                }
                if (json.ContainsKey(MDB_TAGLINE))
                {
                    metaData[MetaDataKeys.TAGLINE] = json[MDB_TAGLINE];
                }
                if (json.ContainsKey(MDB_OVERVIEW))
                {
                    metaData[MetaDataKeys.OVERVIEW] = json[MDB_OVERVIEW];
                }
                if (json.ContainsKey(MDB_IMDBID))
                {
                    metaData[MetaDataKeys.IMDB_ID] = json[MDB_IMDBID];
                }
                if (json.ContainsKey(MDB_POSTER))
                {
                    metaData[MetaDataKeys.POSTER] = json[MDB_POSTER];
                }
                if (json.ContainsKey(MDB_BACKDROP))
                {
                    metaData[MetaDataKeys.BACKDROP] = json[MDB_BACKDROP];
                }
                    
                metaData[MetaDataKeys.METADATA_TYPE] = MetaDataKeys.MEDIA_MOVIE;
                metaData[MetaDataKeys.SITE_NAME] = "themoviedb.org";
                    metaData[MetaDataKeys.SITE_LINK] = "http://themoviedb.org/";

                if (json.ContainsKey(MDB_RELEASE_DATE))
                {
                    DateTime date;
                    // A date that fails to parse leaves any earlier RELEASE_DATE untouched.
                    if (DateTime.TryParse(json[MDB_RELEASE_DATE], out date))
                    {
                        metaData[MetaDataKeys.RELEASE_DATE] = date;
                    }
                }

                // Genres, companies, countries and spoken languages are each flattened to a list
                // of their name values, in response order.
                if (json.ContainsKey(MDB_GENRES))
                {
                    List<String> genres = new List<String>();
                    JArray retArray = json[MDB_GENRES];
                    foreach (JObject obj in retArray)
                    {
                        genres.Add((string)obj.GetValue("name"));
                    }
                    metaData[MetaDataKeys.GENRES] = genres;
                }

                if (json.ContainsKey(MDB_PRODUCTION_COMPANIES))
                {
                    List<String> companies = new List<String>();
                    JArray retArray = json[MDB_PRODUCTION_COMPANIES];
                    foreach (JObject obj in retArray)
                    {
                        companies.Add((string)obj.GetValue("name"));
                    }
                    metaData[MetaDataKeys.PRODUCTION_COMPANIES] = companies;
                }

                if (json.ContainsKey(MDB_PRODUCTION_COUNTRIES))
                {
                    List<String> countries = new List<String>();
                    JArray retArray = json[MDB_PRODUCTION_COUNTRIES];
                    foreach (JObject obj in retArray)
                    {
                        countries.Add((string)obj.GetValue("name"));
                    }
                    metaData[MetaDataKeys.PRODUCTION_COUNTRIES] = countries;
                }

                if (json.ContainsKey(MDB_SPOKEN_LANGUAGES))
                {
                    List<String> languages = new List<String>();
                    JArray retArray = json[MDB_SPOKEN_LANGUAGES];
                    foreach (JObject obj in retArray)
                    {
                        languages.Add((string)obj.GetValue("name"));
                    }
                    metaData[MetaDataKeys.SPOKEN_LANGUAGES] = languages;
                }

                // Continues with releases for searchID, which movieIDSearch set just before this
                // request.
                findReleases(searchID);
            }
            else
            {
                Console.WriteLine("MovieFinder:: FindMovieID response is null!");
                metaData[MetaDataKeys.METADATA_ERROR] = "MovieID search response null";
                callback.metadataReceived(metaData);
            }
        }

        /// <summary>
        /// Reads the certification from the US release entry only, stopping at the first match. If
        /// there is no US entry or its certification is empty, CONTENT_RATING is left unset.
        /// </summary>
        private void processFindReleasesResponse(System.IO.Stream response)
        {
            Console.WriteLine("MovieFinder:: Find Releases response");
            if (response != null)
            {
                System.IO.StreamReader sr = new System.IO.StreamReader(response);
                string data = sr.ReadToEnd();
                sr.Close();

                Dictionary<string, dynamic> json = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(data);

                if (json.ContainsKey("countries"))
                {
                    JArray countries = json["countries"];

                    string country = "US";

                    string certification = "";
                    foreach (JObject obj in countries)
                    {
                        string tag = (string)obj.GetValue("iso_3166_1");
                        if (tag.Equals(country))
                        {
                            certification = (string)obj.GetValue("certification");
                            break;
                        }
                    }

                    if (!string.IsNullOrEmpty(certification))
                    {
                        metaData[MetaDataKeys.CONTENT_RATING] = certification;
                    }
                }

                findMovieCast(searchID);
            }
            else
            {
                Console.WriteLine("MovieFinder:: Find Release response is null!");
                metaData[MetaDataKeys.METADATA_ERROR] = "FindRelease response null";
                callback.metadataReceived(metaData);
            }
        }

        /// <summary>
        /// Stores cast and crew as lists with one string dictionary per person, then moves on to
        /// posters whether or not either list was present.
        /// </summary>
        private void processFindCastResponse(System.IO.Stream response)
        {
            Console.WriteLine("MovieFinder:: FindCast response");
            if (response != null)
            {
                System.IO.StreamReader sr = new System.IO.StreamReader(response);
                string data = sr.ReadToEnd();
                sr.Close();

                Dictionary<string, dynamic> json = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(data);

                if (json.ContainsKey(MDB_CAST))
                {
                    JArray retArray = json[MDB_CAST];
                    List<Dictionary<string, string>> cast = retArray.ToObject<List<Dictionary<string, string>>>();
                    metaData[MetaDataKeys.CAST] = cast;
                }
                if (json.ContainsKey(MDB_CREW))
                {
                    JArray retArray = json[MDB_CREW];
                    List<Dictionary<string, string>> crew = retArray.ToObject<List<Dictionary<string, string>>>();
                    metaData[MetaDataKeys.CREW] = crew;
                }
               
                findMoviePosters(searchID);
            }
            else
            {
                Console.WriteLine("MovieFinder:: FindCast response is null!");
                metaData[MetaDataKeys.METADATA_ERROR] = "FindCast response null";
                callback.metadataReceived(metaData);
            }
        }

        /// <summary>
        /// Keeps only the file_path of each poster, in server order, and stores the paths as
        /// POSTERS, which downloadPoster indexes into. With no posters the chain ends here with the
        /// metadata gathered so far.
        /// </summary>
        private void processFindPostersResponse(System.IO.Stream response)
        {
            Console.WriteLine("MovieFinder:: FindPosters response");
            if (response != null)
            {
                StreamReader sr = new StreamReader(response);
                string data = sr.ReadToEnd();
                sr.Close();

                Dictionary<string, dynamic> json = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(data);

                if (json.ContainsKey(MDB_POSTERS))
                {
                    JArray retArray = json[MDB_POSTERS];
                    List<Dictionary<string, string>> posters = retArray.ToObject<List<Dictionary<string, string>>>();
                    List<String> paths = new List<String>();
                    foreach (Dictionary<string, string> entry in posters)
                    {
                        paths.Add(entry["file_path"]);
                    }
                    metaData[MetaDataKeys.POSTERS] = paths;
                    if (paths.Count == 0)
                    {
                        callback.metadataReceived(metaData);
                        return;
                    }
                    int index = 0;

                    // A default index saved from an earlier choice is reused while it is still in
                    // range; a saved 3 with only 2 posters falls back to 0.
                    Dictionary<String, String> defaults = AppResources.getDefaultPosters();
                    string defaultsKey = "movie_" + searchID;
                    if (defaults.ContainsKey(defaultsKey))
                    {
                        index = int.Parse(defaults[defaultsKey]);
                        if (index >= paths.Count)
                        {
                            index = 0;
                        }
                    }
                    // Stored as a string, matching how downloadPoster writes it.
                    metaData[MetaDataKeys.POSTER_INDEX] = "" + index;
                    downloadPoster(index);
                }
            }
            else
            {
                Console.WriteLine("MovieFinder:: FindPosters response is null!");
                metaData[MetaDataKeys.METADATA_ERROR] ="FindPosters response null";
                callback.metadataReceived(metaData);
            }
        }

        /// <summary>
        /// Builds MovieImageURL from base_url plus the largest poster size, which is original when
        /// listed and otherwise the widest wN value. Sizes w92, w500 and original give original;
        /// w92 and w500 give w500. Every other tag must be one letter followed by a number for the
        /// parse to succeed.
        /// </summary>
        private void processConfigResponse(System.IO.Stream response)
        {
            Console.WriteLine("MovieFinder:: Process Config response");
            if (response != null)
            {
                StreamReader sr = new StreamReader(response);
                string data = sr.ReadToEnd();
                sr.Close();

                Dictionary<string, dynamic> json = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(data);
                JObject jo = json["images"];

                Dictionary<string, dynamic> image = jo.ToObject<Dictionary<string, dynamic>>();

                string baseURL = image["base_url"];

                JArray retArray = image["poster_sizes"];

                string poster = "";
                int maxsize = 0;
                foreach (JToken tok in retArray)
                {
                    string tag = (string)tok;
                    if (tag.Equals("original"))
                    {
                        poster = "original";
                    }
                    else
                    {
                        int size = int.Parse(tag.Substring(1));
                        if (size > maxsize)
                        {
                            maxsize = size;
                        }
                    }
                }

                if (string.IsNullOrEmpty(poster))
                {
                    poster = "w" + maxsize;
                }

                // MetadataConfig.Configuration is shared, so once MoviesConfigured is set, later
                // searches skip the configuration request.
                MetadataConfig mcon = MetadataConfig.Configuration;
                mcon.MovieImageURL = baseURL + poster;
                mcon.MoviesConfigured = true;
                // Resumes whichever search was waiting on configuration. searchTitle is set by
                // both entry points, so the found search is resumed alone when it is the one waiting.
                if (!string.IsNullOrEmpty(searchTitle) && !doingFoundSearch)
                {
                    movieTitleSearch(searchTitle, searchYear);
                }
                if (doingFoundSearch)
                {
                    doingFoundSearch = false;
                    findTranslations(this.searchID);
                }
            }
            else
            {
                // Failure here ends the chain through the callback, and the waiting search is not
                // resumed.
                Console.WriteLine("Config Response is null!");
                metaData[MetaDataKeys.METADATA_ERROR] = "Config Response null";
                callback.metadataReceived(metaData);
            }
        }
    }
}
