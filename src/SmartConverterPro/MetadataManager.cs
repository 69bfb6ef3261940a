/*
 * Ties one video file to its metadata. The constructor parses the file name, picks a TV or movie
 * finder, seeds basic data and, when the doMetadata setting is on, starts a title search. Finders
 * answer through the MetadataCallback methods, which adopt the new dictionary, set the finished
 * flag and notify the ConversionItem. MetaDataKeys supplies the string keys for that dictionary.
 * The manager's metaData often is the finder's own dictionary, and poster cycling moves a stored
 * index and asks the finder to download the chosen poster.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;

namespace SmartConverterPro
{
    /// <summary>
    /// Keys for the metadata dictionary and the values stored under METADATA_TYPE. WRITER and
    /// WRITERS, and DIRECTOR and DIRECTORS, share a string and so address the same entry.
    /// </summary>
    public class MetaDataKeys
    {
        public MetaDataKeys() { }
        // metadata keys:
        public static string LOCAL_POSTER = "local_poster";
        public static string METADATA_TYPE = "type";
        /// <summary>
        /// These MEDIA_ values are stored under METADATA_TYPE and compared with Equals by
        /// isTVSeries, isMovie, isHomeMovie and getDisplayTitle.
        /// </summary>
        public static string MEDIA_MOVIE = "Movie";
        public static string MEDIA_TVSHOW = "TV Show";
        public static string MEDIA_HOMEMOVIE = "Home Movie";
        public static string METADATA_ERROR = "error";

        public static string SITE_NAME = "SiteName";
        public static string SITE_LINK = "SiteLink";

        // movie stuff
        public static string METADATA_ID = "id";
        public static string TITLE = "title";
        public static string OVERVIEW = "overview";
        public static string IMDB_ID = "imdb_id";
        public static string POSTER = "poster_path";
        public static string RELEASE_DATE = "release_date";
        public static string ALL_VIDEOS = "all_videos";
        public static string POSTERS = "posters";
        public static string POSTER_INDEX = "poster_index";

        public static string ADULT = "adult";
        public static string RUNTIME = "runtime";
        public static string BUDGET = "budget";
        public static string REVENUE = "revenue";
        public static string ORIGINAL_TITLE = "original_title";
        public static string HOMEPAGE = "homepage";
        public static string STATUS = "status";
        public static string TAGLINE = "tagline";
        public static string BACKDROP = "backdrop_path";
        
        
        public static string GENRES = "genres";
        public static string GENRE = "genre";
        public static string PRODUCTION_COMPANIES = "production_companies";
        public static string PRODUCTION_COUNTRIES = "production_countries";
        public static string SPOKEN_LANGUAGES = "spoken_languages";
        public static string CAST = "cast";
        public static string CREW = "crew";


        // tv show stuff
        public static string SERIES_ID = "seriesid";
        public static string SERIES_NAME = "SeriesName";
        public static string SERIES_OVERVIEW = "SeriesOverview";
        public static string SERIES_IMDB_ID = "SeriesIMDBid";
        public static string EPISODE_NAME = "EpisodeName";

        public static string SEASON_NUMBER = "SeasonNumber";
        public static string EPISODE_NUMBER = "EpisodeNumber";
        public static string CONTENT_RATING = "ContentRating";
        public static string ABSOLUTE_NUMBER = "absolute_number";
        public static string SERIES_BANNER = "banner";

        public static string DVD_DISC_ID = "DVD_discid";
        public static string DVD_SEASON = "DVD_season";
        public static string DVD_EPISODE = "DVD_episodenumber";
        public static string DVD_CHAPTER = "DVD_chapter";

        public static string LANGUAGE = "language";
        public static string DIRECTOR = "Director";
        public static string WRITER = "Writer";
        public static string PRODUCTION_CODE = "ProductionCode";
        public static string GUEST_STARS = "GuestStars";
        public static string ACTORS = "Actors";
        public static string WRITERS = "Writer";
        public static string DIRECTORS = "Director";
        public static string PRODUCERS = "Producer";
        public static string NETWORK = "Network";
    }

    public class MetadataManager : MetadataCallback
    {
        private NameParser parser;

        /// <summary>
        /// Starts as the finder's own dictionary, then is replaced by the dictionary passed to
        /// metadataReceived or by a copy made in metadataSearchResultsReceived.
        /// </summary>
        private Dictionary<String, Object> metaData;

        private MetadataFinder finder;
        private ConversionItem convItem;
        /// <summary>
        /// Number of metadataReceived calls so far; it is only ever incremented.
        /// </summary>
        private int count;
        /// <summary>
        /// False while a search or poster download is pending; finishedSearch exposes it.
        /// </summary>
        private bool finished;
        private bool downloadingNewPoster;

        public Dictionary<String, Object> MetaData
        {
            get { return metaData; }
            set { metaData = value; }
        }
       
        public bool finishedSearch
        {
            get { return finished; }
        }

        public ConversionItem Conversion
        {
            get { return convItem; }
            set { convItem = value; }
        }

        /// <summary>
        /// Per-user local application data folder plus a fixed subfolder; makeMetadataFinder
        /// creates it if missing, and customTVArtworkExists searches it.
        /// </summary>
        public string MetadataCachePath
        {
            get { 
                return System.Environment.GetFolderPath(
                    System.Environment.SpecialFolder.LocalApplicationData) + 
                    "\\DaldeBex\\SmartConverterPro"; 
            }
        }

        public MetadataFinder MetadataFinder
        {
            get { return finder; }
        }

        /// <summary>
        /// Empty string when there is no dictionary or no downloaded local poster yet.
        /// </summary>
        public string PosterPath
        {
            get 
            {
                if ( metaData == null )
                    return "";

                if ( metaData.ContainsKey(MetaDataKeys.LOCAL_POSTER))
                    return (string)metaData[MetaDataKeys.LOCAL_POSTER];
                else
                    return ""; 
            }
        }

        /// <summary>
        /// A file whose type gets no finder is treated as a home movie and marked finished at once,
        /// with no search. Otherwise a search starts only if doMetadata is set, and finished stays
        /// false until a callback arrives.
        /// </summary>
        public MetadataManager(string aFile, ConversionItem anItem)
        {
            Console.WriteLine("::MetadataManager:: init with: " + aFile);
            convItem = anItem;
            parser = new NameParser(aFile);

            bool doMetadata = Properties.Settings.Default.doMetadata;

            count = 0;

            finder = makeMetadataFinder(parser.getVideoType());
            if (finder != null)
            {
                // metaData aliases the finder's dictionary, so values the finder writes later show
                // up here without a copy.
                finder.addBasicData(parser);
                metaData = finder.getMetaData();
            }
            else
            {
                //Unknown video type
                metaData = new Dictionary<string, object>();
                metaData.Add(MetaDataKeys.TITLE, parser.getVideoName());
                metaData.Add(MetaDataKeys.METADATA_TYPE, MetaDataKeys.MEDIA_HOMEMOVIE);
                finished = true;
                return;
            }

            if (doMetadata)
            {
                finished = false;
                if (parser.isTVSeries())
                {
                    // An air date found in the name takes precedence over season and episode
                    // numbers.
                    if (parser.getAirDate() != null)
                        finder.tvTitleSearch(parser.getVideoName(), parser.getAirDate());
                    else
                        finder.tvTitleSearch(parser.getVideoName(), parser.getSeason(), parser.getEpisode());
                }

                if (parser.isMovie())
                    finder.movieTitleSearch(parser.getVideoName(), parser.getYear());
            }
            else
            {
                finished = true;  //done here, no sense searching when not configured.
            }
        }

        /// <summary>
        /// Ensures the cache folder exists, then returns a new finder that calls back into this
        /// manager; any type other than TV series or movie yields null.
        /// </summary>
        public MetadataFinder makeMetadataFinder(
            NameParser.VideoType aType)
        {
            string cPath = this.MetadataCachePath;

            if (!Directory.Exists(cPath))
                Directory.CreateDirectory(cPath);

            if (aType == NameParser.VideoType.TVSeries )
                return new TVMetadataFinder(cPath, this);

            if ( aType == NameParser.VideoType.Movie )
                return new MovieMetadataFinder(cPath, this);

            return null;
        }

        /// <summary>
        /// Example: a TV show titled "Show" with season 3 and episode 12 gives "Show S03 E12",
        /// season 10 gives "S10", and a missing number counts as 0, giving "S00". A movie released
        /// in 2004 gives "Title (2004)". When TITLE is present, METADATA_TYPE must be present too,
        /// and the season, episode and date values must be int and DateTime for the casts to
        /// succeed.
        /// </summary>
        public string getDisplayTitle()
        {
            string title;
            if (metaData.ContainsKey(MetaDataKeys.TITLE))
                title = (string)metaData[MetaDataKeys.TITLE];
            else
                return "";

            // The stored type decides, because the type box and search results can change it.
            if (metaData[MetaDataKeys.METADATA_TYPE].Equals(
                    MetaDataKeys.MEDIA_TVSHOW))
            {
                int season = 0;
                if (metaData.ContainsKey(MetaDataKeys.SEASON_NUMBER))
                    season = (int)metaData[MetaDataKeys.SEASON_NUMBER];

                int episode = 0;
                if (metaData.ContainsKey(MetaDataKeys.EPISODE_NUMBER))
                    episode = (int)metaData[MetaDataKeys.EPISODE_NUMBER];

                string sString;
                string eString;
                if (season < 10)
                    sString = "S0" + season;
                else
                    sString = "S" + season;
                if (episode < 10)
                    eString = "E0" + episode;
                else
                    eString = "E" + episode;

                title = title + " " + sString + " " + eString;
            }

            if (metaData[MetaDataKeys.METADATA_TYPE].Equals(
                    MetaDataKeys.MEDIA_MOVIE))
            {
                if (metaData.ContainsKey(MetaDataKeys.RELEASE_DATE))
                {
                    DateTime rDate = (DateTime)metaData[MetaDataKeys.RELEASE_DATE];
                    title += " (" + rDate.Year + ")";
                }
            }

            return title;
        }

        /// <summary>
        /// An error dictionary is logged but not adopted, so the previous metadata is kept;
        /// finished is set and the conversion item notified either way.
        /// </summary>
        public void metadataReceived(Dictionary<String, Object> meta)
        {
            count++;
            Console.WriteLine("::MetadtaManager:: metadataReceived");

            if (!meta.ContainsKey(MetaDataKeys.METADATA_ERROR))
            {
                metaData = meta;
            }
            else
            {
                Console.WriteLine("!!MetadtaManager!! Error getting metadata:\n\t" +
                    meta[MetaDataKeys.METADATA_ERROR]);
            }


            printMetadata();
            finished = true;
            convItem.metadataReceived();
        }

        /// <summary>
        /// Replaces the finder with a new one of the chosen type and gives it a copy of the
        /// results, so the manager and the new finder share one dictionary while the caller's stays
        /// untouched. A home-movie type matches neither branch and changes nothing, and finished is
        /// left as it was.
        /// </summary>
        public void metadataSearchResultsReceived(Dictionary<String, Object> meta)
        {
            Console.WriteLine("::MetadtaManager:: metadataSearchResultsReceived");

            if (meta[MetaDataKeys.METADATA_TYPE].Equals(MetaDataKeys.MEDIA_TVSHOW))
            {
                finder = makeMetadataFinder(NameParser.VideoType.TVSeries);
                metaData = new Dictionary<string, object>(meta);
                finder.MetaData = metaData;
                printMetadata();
                convItem.metadataReceived();
            }

            if (meta[MetaDataKeys.METADATA_TYPE].Equals(MetaDataKeys.MEDIA_MOVIE))
            {
                finder = makeMetadataFinder(NameParser.VideoType.Movie);
                metaData = new Dictionary<string, object>(meta);
                finder.MetaData = metaData;
                printMetadata();
                convItem.metadataReceived();
            }
        }

        public void metadataPosterDownloadFinished()
        {
            // Requires SERIES_ID to be present; ToString accepts it whether it was stored as a
            // number or as text.
            convItem.notifyPosters(metaData[MetaDataKeys.SERIES_ID].ToString());
        }

        /// <summary>
        /// POSTER_INDEX is stored as text and parsed. Example with 5 posters: index "0" steps to
        /// -1, which is kept only for a TV series whose custom artwork file exists, and otherwise
        /// wraps to 4. Index "-1" steps to -2 and wraps to 4.
        /// </summary>
        public bool previousPoster()
        {
            if (metaData == null)
                return false;

            if (isHomeMovie())
                return false;

            if (metaData.ContainsKey(MetaDataKeys.POSTER_INDEX) && metaData.ContainsKey(MetaDataKeys.POSTERS))
            {
                int i = int.Parse((string)metaData[MetaDataKeys.POSTER_INDEX]);
                List<string> posters = metaData[MetaDataKeys.POSTERS] as List<string>;
                
                i = i - 1;
                if (i == -1)
                {
                    if (metaData.ContainsKey(MetaDataKeys.SERIES_ID))
                    {
                        // SERIES_ID must hold an int here, or the cast throws.
                        if (this.isTVSeries() && this.customTVArtworkExists((int)metaData[MetaDataKeys.SERIES_ID]))
                            i = -1;
                        else
                            i = posters.Count - 1;
                    }
                    else
                        i = posters.Count - 1;
                }
                else if (i < -1)
                    i = posters.Count - 1;

                // finished goes false only while a started download is pending; if the finder
                // starts none, the search stays finished.
                downloadingNewPoster = finder.downloadPoster(i);
                finished = !downloadingNewPoster;

                return downloadingNewPoster;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Example with 5 posters: index "4" steps to 5, which goes to -1 when a TV series has
        /// custom artwork and wraps to 0 otherwise; from -1 the next step is 0.
        /// </summary>
        public bool nextPoster()
        {
            if (metaData == null)
                return false;

            if (isHomeMovie())
                return false;

            if (metaData.ContainsKey(MetaDataKeys.POSTER_INDEX) && metaData.ContainsKey(MetaDataKeys.POSTERS))
            {
                int i = int.Parse((string)metaData[MetaDataKeys.POSTER_INDEX]);
                List<string> posters = metaData[MetaDataKeys.POSTERS] as List<string>;

                i = i + 1;
                if (i >= posters.Count)
                {
                    if (metaData.ContainsKey(MetaDataKeys.SERIES_ID))
                    {
                        if (this.isTVSeries() && this.customTVArtworkExists((int)metaData[MetaDataKeys.SERIES_ID]))
                            i = -1;
                        else
                            i = 0;
                    }
                    else
                        i = 0;
                }


                downloadingNewPoster = finder.downloadPoster(i);
                finished = !downloadingNewPoster;
                return downloadingNewPoster;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// This and the two methods below return false on a null dictionary or a missing type, so
        /// they are safe to call before any metadata arrives.
        /// </summary>
        public bool isTVSeries()
        {
            if (metaData != null)
            {
                if (metaData.ContainsKey(MetaDataKeys.METADATA_TYPE))
                {
                    if (metaData[MetaDataKeys.METADATA_TYPE].Equals(MetaDataKeys.MEDIA_TVSHOW))
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return false;
        }

        public bool isMovie()
        {
            if (metaData != null)
            {
                if (metaData.ContainsKey(MetaDataKeys.METADATA_TYPE))
                {
                    if (metaData[MetaDataKeys.METADATA_TYPE].Equals(MetaDataKeys.MEDIA_MOVIE))
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return false;
        }

        public bool isHomeMovie()
        {
            if (metaData != null)
            {
                if (metaData.ContainsKey(MetaDataKeys.METADATA_TYPE))
                {
                    if (metaData[MetaDataKeys.METADATA_TYPE].Equals(MetaDataKeys.MEDIA_HOMEMOVIE))
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Writes every entry to the console, putting list items and string-dictionary pairs one
        /// per line under their key.
        /// </summary>
        private void printMetadata()
        {
            if ( metaData == null )
            {
                Console.WriteLine("----{ metadata: null");
                return;
            }
            Console.WriteLine("----{ metadata:");
            foreach ( string key in metaData.Keys )
            {
                 Object value = metaData[key];
                 Console.Write(" -- " + key + ": ");

                if (value is List<string>)
                {
                    List<string> vList = value as List<string>;
                    foreach (string v in vList)
                    {
                        Console.Write("   - " + v + "\n");
                    }
                }
                else if (value is Dictionary<string, string>)
                {
                    Dictionary<string, string> vDict = value as Dictionary<string, string>;
                    foreach (string k in vDict.Keys)
                    {
                        Console.Write(" -- " + k + ": " + vDict[k] + "\n");
                    }
                }
                else
                    Console.Write(metaData[key] + "\n");
            }
            Console.WriteLine("}----");
        }

        private void testSearch()
        {
            string search = "http://thetvdb.com/api/GetSeries.php?seriesname=";

            search += parser.getVideoName();
            Uri uri = new Uri(search);
 

            WebClient web = new WebClient();
            web.OpenReadCompleted += new OpenReadCompletedEventHandler(tvdb_OpenReadCompleted);
            web.OpenReadAsync(uri);
        }

        void tvdb_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                System.Console.WriteLine("TVDB search completed");
                XmlReader reader = XmlReader.Create(e.Result);

                XElement xDoc = XElement.Load(reader);
                XElement series = xDoc.Element("Series");
                int seriesID = (int)series.Element(MetadataFinder.TVDB_SERIESID);
                string seriesName = (string)series.Element(MetadataFinder.TVDB_SERIES_NAME);
                string overview = (string)series.Element(MetadataFinder.TVDB_OVERVIEW);

            }
        }

        /// <summary>
        /// Example: series 12345 matches any file named 12345-custom with any extension, such as
        /// 12345-custom.jpg, in the cache folder, which makeMetadataFinder has already created.
        /// </summary>
        private bool customTVArtworkExists(int SeriesID)
        {
            string customFileName = SeriesID + "-custom";
            string[] files = Directory.GetFiles(this.MetadataCachePath, customFileName + ".*");
            return files.Length > 0;
        }


    }
}
