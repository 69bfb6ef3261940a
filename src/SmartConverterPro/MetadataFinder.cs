/*
 * Base for metadata lookups: it keeps a metadata dictionary, a cache path, a language code read
 * from settings and a callback, and exposes overridable search entry points. doRequest starts an
 * asynchronous web read whose response goes to requestComplete, which derived classes override.
 * doDownload fetches a file asynchronously, and its completion handler records the local poster
 * path and reports through the callback. requestType and downloadPath hold only the latest call's
 * values, and the completion handlers read them back, so each must be set before its request
 * starts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Xml.Linq;

namespace SmartConverterPro
{
    public class MetadataFinder
    {
        /// <summary>
        /// Field names used to read values out of TV-series responses.
        /// </summary>
        public static string TVDB_LANGUAGE = "language";
        public static string TVDB_SERIESID = "seriesid";
        public static string TVDB_ID = "id";
        public static string TVDB_SERIES_NAME = "SeriesName";
        public static string TVDB_EPISODE_NAME = "EpisodeName";
        public static string TVDB_OVERVIEW = "Overview";
        public static string TVDB_IMDBID = "IMDB_ID";

        public static string TVDB_BANNER = "banner";
        public static string TVDB_POSTER = "poster";
        public static string TVDB_AIRDATE = "FirstAired";
        public static string TVDB_EPISODE_NUM = "EpisodeNumber";
        public static string TVDB_SEASON_NUM = "SeasonNumber";
        public static string TVDB_GENRE = "Genre";
        public static string TVDB_CAST = "Actors";
        public static string TVDB_DIRECTOR = "Director";
        public static string TVDB_WRITER = "Writer";
        public static string TVDB_CONTENT_RATING = "ContentRating";

        /// <summary>
        /// Field names for movie responses; many match a MetaDataKeys value, for example MDB_POSTER
        /// and POSTER are both "poster_path", so a value can be stored under the name it arrived
        /// with.
        /// </summary>
        public static string MDB_MOVIEID = "id";
        public static string MDB_TITLE = "title";
        public static string MDB_ORIGINAL_TITLE = "original_title";
        public static string MDB_ADULT = "adult";
        public static string MDB_POSTER = "poster_path";
        public static string MDB_POSTERS = "posters";
        public static string MDB_BACKDROP = "backdrop_path";
        public static string MDB_RELEASE_DATE = "release_date";
        public static string MDB_TAGLINE = "tagline";
        public static string MDB_STATUS = "status";

        public static string MDB_TRANSLATIONS = "translations";
        public static string MDB_RUNTIME = "runtime";
        public static string MDB_BUDGET = "budget";
        public static string MDB_REVENUE = "revenue";
        public static string MDB_HOMEPAGE = "homepage";
        public static string MDB_OVERVIEW = "overview";
        public static string MDB_IMDBID = "imdb_id";
        public static string MDB_GENRES = "genres";
        public static string MDB_PRODUCTION_COMPANIES = "production_companies";
        public static string MDB_PRODUCTION_COUNTRIES = "production_countries";
        public static string MDB_SPOKEN_LANGUAGES = "spoken_languages";
        public static string MDB_CAST = "cast";
        public static string MDB_CREW = "crew";

        /// <summary>
        /// Request kinds stored in requestType before a web call, so the shared completion handler
        /// can tell which kind of response arrived; doDownload sets REQUEST_DOWNLOAD.
        /// </summary>
        public static string REQUEST_CONFIG = "config";
        public static string REQUEST_TITLE = "title";
        public static string REQUEST_ID = "id";
        public static string REQUEST_EPISODE = "episode";
        public static string REQUEST_CAST = "cast";
        public static string REQUEST_POSTERS = "posters";
        public static string REQUEST_DOWNLOAD = "download";
        public static string REQUEST_TRANSLATIONS = "translations";
        public static string REQUEST_RELEASES = "releases";

        protected string cachePath { get; set; }
        protected string languageCode { get; set; }
        /// <summary>
        /// MetaData and getMetaData both hand out this same instance, so callers and the completion
        /// handlers all edit one shared dictionary.
        /// </summary>
        protected Dictionary<String, Object> metaData { get; set; }
        protected MetadataCallback callback { get; set; }
        protected string requestType { get; set; }
        /// <summary>
        /// Target file of the latest doDownload, read back by web_DownloadFileCompleted.
        /// </summary>
        private string downloadPath;

        public Dictionary<String, Object> MetaData
        {
            get { return metaData; }
            set { metaData = value; }
        }

        public bool PresentSearchResults { get; set; }

        /// <summary>
        /// Leaves cachePath and callback null, so a completed download, which calls back through
        /// callback, needs the two-argument constructor.
        /// </summary>
        public MetadataFinder() 
        {
            metaData = new Dictionary<string, object>();
            PresentSearchResults = false;
            // Read once at construction; a later change to the setting does not reach an existing
            // finder.
            languageCode = Properties.Settings.Default.metadataCode;
        }

        public MetadataFinder(string aCachePath, MetadataCallback theCallback)
        {
            callback = theCallback;
            cachePath = aCachePath;
            PresentSearchResults = false;
            metaData = new Dictionary<string, object>();
            languageCode = Properties.Settings.Default.metadataCode;
        }

        /// <summary>
        /// The response stream is delivered to requestComplete, which this class leaves empty for
        /// derived classes to override.
        /// </summary>
        public void doRequest(string URL, string type)
        {
            // Set before the read starts so it is in place when requestComplete runs; a second
            // call before the first completes overwrites it.
            requestType = type;
            Console.WriteLine("request: " + type);
            WebClient web = new WebClient();
            web.OpenReadCompleted += new OpenReadCompletedEventHandler(requestComplete);
            web.OpenReadAsync(new Uri(URL));
        }

        public void doDownload(string downloadURL, string aFileName)
        {
            requestType = REQUEST_DOWNLOAD;
            downloadPath = aFileName;
            Console.WriteLine("MF Download File to: " + aFileName);
            WebClient web = new WebClient();
            web.DownloadFileCompleted += new AsyncCompletedEventHandler(web_DownloadFileCompleted);
            web.DownloadFileAsync(new Uri(downloadURL), aFileName);
        }

        /// <summary>
        /// Example: a finished download to cache\123_d.jpg gives baseName "123_d", so the file is
        /// copied to cache\123.jpg and the "_d" file deleted, LOCAL_POSTER becomes cache\123.jpg,
        /// and both callbacks fire. A name without "_d", such as cache\123.jpg, is recorded as it
        /// is and only metadataReceived is called.
        /// </summary>
        void web_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            Console.WriteLine("MF:: Download finished - " + downloadPath);
            
            string baseName = Path.GetFileNameWithoutExtension(downloadPath);
            if ( e.Error == null )
            {
                if ( baseName.EndsWith("_d") )
                {
                    string finalName = baseName.Remove(baseName.Length - 2) + Path.GetExtension(downloadPath);
                    string nPath = Path.Combine(Path.GetDirectoryName(downloadPath), finalName);
                    // Copying with overwrite and then deleting replaces any existing file that
                    // already has the final name.
                    System.IO.File.Copy(downloadPath, nPath, true);
                    System.IO.File.Delete(downloadPath);
                    metaData[MetaDataKeys.LOCAL_POSTER] = nPath;
                    // metadataReceived runs first so the receiver has adopted this dictionary
                    // before metadataPosterDownloadFinished reads from it.
                    callback.metadataReceived(metaData);
                    callback.metadataPosterDownloadFinished();
                }
                else
                {
                    metaData[MetaDataKeys.LOCAL_POSTER] = downloadPath;
                    callback.metadataReceived(metaData);
                }
            }
            else
            {
                //we have an error need to call back with data:
                Console.WriteLine("Download error: " + e.Error.Message);
                // The failed download leaves its file behind, which would pass for a poster later.
                System.IO.File.Delete(downloadPath);
                // The error key is written into the shared dictionary and stays there after the
                // callback returns.
                metaData[MetaDataKeys.METADATA_ERROR] = "Download Error. " + e.Error.Message;
                callback.metadataReceived(metaData);
            }
        }

        void web_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Console.WriteLine("MF:: Download Progres: " + e.ProgressPercentage.ToString());
        }

        /// <summary>
        /// Seeds title and type from the parsed file name. Add throws ArgumentException if a key is
        /// already present, so this runs once, on a fresh dictionary. A movie year of 1999 is
        /// stored as 1 January 1999, and a year outside 1 to 9999 makes the DateTime constructor
        /// throw.
        /// </summary>
        public void addBasicData(NameParser parser)
        {
            if (parser.isTVSeries())
            {
                metaData.Add(MetaDataKeys.METADATA_TYPE, MetaDataKeys.MEDIA_TVSHOW);
                metaData.Add(MetaDataKeys.TITLE, parser.getVideoName());
                metaData.Add(MetaDataKeys.SERIES_NAME, parser.getVideoName());
                metaData.Add(MetaDataKeys.SEASON_NUMBER, parser.getSeason());
                metaData.Add(MetaDataKeys.EPISODE_NUMBER, parser.getEpisode());
            }
            else if (parser.isMovie())
            {
                metaData.Add(MetaDataKeys.METADATA_TYPE, MetaDataKeys.MEDIA_MOVIE);
                metaData.Add(MetaDataKeys.TITLE, parser.getVideoName());
                metaData.Add(MetaDataKeys.RELEASE_DATE, new DateTime(parser.getYear(), 1, 1));
            }
            else
            {
                metaData.Add(MetaDataKeys.METADATA_TYPE, MetaDataKeys.MEDIA_HOMEMOVIE);
                metaData.Add(MetaDataKeys.TITLE, parser.getVideoName());
            }
        }

        public void addBasicData(Dictionary<string, string> prevData)
        {
        }

        public Dictionary<String, Object> getMetaData()
        {
            return metaData;
        }

        public virtual void requestComplete(object sender, OpenReadCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Returning false tells MetadataManager that no download started, so it leaves its search
        /// marked finished.
        /// </summary>
        public virtual bool downloadPoster(int posterIndex)
        {
            return false;
        }

        /// <summary>
        /// Search entry points, which do nothing in this class; MetadataManager's constructor calls
        /// the air-date tvTitleSearch when the parser finds an air date, and otherwise the season
        /// and episode overload.
        /// </summary>
        public virtual void tvTitleSearch(string title, int season, int episode)
        {
        }

        public virtual void tvTitleSearch(string title, DateTime? airDate)
        {
        }

        public virtual void findSeries(int aSeriesID)
        {
        }

        public virtual void findSeriesEpisode(int aSeriesID, int aSeason, int aEpisode)
        {
        }

        public virtual void findSeriesEpisode(int aSeriesID, DateTime? aAirDate)
        {
        }

        public virtual void movieTitleSearch(string title, int aYear)
        { 
        }


    }
}
