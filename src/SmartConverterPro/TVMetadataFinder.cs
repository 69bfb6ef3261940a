/*
 * Looks up TV show metadata from an online TV database as a chain of asynchronous requests, all
 * completing in requestComplete, which dispatches on the stored request type. A title search
 * scores the matching series and picks one. The chain then fetches series details, the episode (by
 * air date or by season and episode), and the poster list, then reuses or downloads one poster
 * into the cache folder. Every step adds keys to the shared metaData dictionary and reports
 * through the callback. The fields set by tvTitleSearch are read several responses later, so a new
 * search started mid-chain changes what the remaining steps use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Win32;
using SmartConverterCommon;

namespace SmartConverterPro
{
	public class TVMetadataFinder: MetadataFinder
    {
		/// <summary>
		/// Episode position used only when searchDate is null.
		/// </summary>
		private int seasonNumber;
		private int episodeNumber;
        /// <summary>
        /// Kept for the exact-name scoring point and the "No Results found" message.
        /// </summary>
        private string searchTitle;
        /// <summary>
        /// When set, the episode step queries by air date instead of by season and episode.
        /// </summary>
        private DateTime? searchDate;

        private static string tvDBApiKey = "YOUR_TVDB_API_KEY";

		public TVMetadataFinder(string cache, MetadataCallback theCallback):base(cache, theCallback)
		{
		}

		private void testSearch(string showName)
		{
            string aURL = "http://thetvdb.com/api/GetSeries.php?seriesname=";
            aURL += showName;
            Uri url = new Uri(aURL);
            WebClient wClient = new WebClient();
            wClient.OpenReadCompleted += new OpenReadCompletedEventHandler(requestComplete);
            wClient.OpenReadAsync(url);
		}


		/// <summary>
		/// Starts the chain at the title step. Any earlier error is dropped from metaData so a
		/// stale error does not reach the new result.
		/// </summary>
		public override void tvTitleSearch(string title, int season, int episode)
		{
            string url = "http://thetvdb.com/api/GetSeries.php?seriesname=";
            searchTitle = title;
            url += Uri.EscapeDataString(title);
			this.seasonNumber = season;
			this.episodeNumber = episode;
			// No air date from an earlier search: the episode is looked up by season and episode.
			searchDate = null;
			metaData.Remove(MetaDataKeys.METADATA_ERROR);
            doRequest(url, MetadataFinder.REQUEST_TITLE);
		}

        /// <summary>
        /// Air-date variant of the title search. If airDate is null, the episode step falls back to
        /// whatever seasonNumber and episodeNumber hold from an earlier call.
        /// </summary>
        public override void tvTitleSearch(string title, System.DateTime? airDate)
        {
            searchTitle = title;
            searchDate = airDate;
            metaData.Remove(MetaDataKeys.METADATA_ERROR);
            string url = "http://thetvdb.com/api/GetSeries.php?seriesname=" + Uri.EscapeDataString(title);
            doRequest(url, MetadataFinder.REQUEST_TITLE);
        }

		/// <summary>
		/// Does not reset metaData, so the series fields add to what the title step stored. An
		/// empty languageCode falls back to English.
		/// </summary>
		public override void findSeries(int aSeriesID)
		{
			string url = "http://thetvdb.com/api/" + tvDBApiKey + "/series/" + aSeriesID;

			if(String.IsNullOrEmpty(languageCode))
			{
				url += "/en.xml";
			}
			else
			{
				url += "/" + languageCode + ".xml";
			}
			doRequest(url, MetadataFinder.REQUEST_ID);
		}

		public override void findSeriesEpisode(int aSeriesID, DateTime? aAirDate)
		{
            // A null date becomes DateTime's default value, so the query is sent for 0001-01-01.
            string airDateString = aAirDate.GetValueOrDefault().ToString("yyyy-MM-dd");
            string url = "http://thetvdb.com/api/GetEpisodeByAirDate.php?apikey=" + tvDBApiKey + "&seriesid=" + aSeriesID + "&airdate=" + Uri.EscapeDataString(airDateString);
            doRequest(url, MetadataFinder.REQUEST_EPISODE);
		}

		/// <summary>
		/// Enters the chain at the series step with a known id. It starts a fresh metaData seeded
		/// with the id, season, episode and media type. searchDate is not cleared, so an air date
		/// left from an earlier search makes the next step look the episode up by that date.
		/// </summary>
		public void findSeries (int aSeriesID, int aSeason, int aEpisode)
		{
			seasonNumber = aSeason;
			episodeNumber = aEpisode;
			metaData = new Dictionary<string, object> ();
			metaData [MetaDataKeys.SEASON_NUMBER] = aSeason;
			metaData [MetaDataKeys.EPISODE_NUMBER] = aEpisode;
			metaData [MetaDataKeys.SERIES_ID] = aSeriesID;
			metaData[MetaDataKeys.METADATA_TYPE] = MetaDataKeys.MEDIA_TVSHOW;
			metaData.Remove (MetaDataKeys.ALL_VIDEOS);
			string url = "http://thetvdb.com/api/" + tvDBApiKey + "/series/" + aSeriesID;
			if (String.IsNullOrEmpty (languageCode)) {
				url += "/en.xml";
			} else {
				url += "/" + languageCode + ".xml";
			}
			doRequest (url, MetadataFinder.REQUEST_ID);
		}

		public override void findSeriesEpisode (int aSeriesID, int aSeason, int aEpisode)
		{
			// The season and episode are placed in the path after the literal segment "default",
			// followed by the language file.
			string url = "http://thetvdb.com/api/" + tvDBApiKey + "/series/" + aSeriesID + "/default/" + aSeason + "/" + aEpisode;

			if(String.IsNullOrEmpty(languageCode))
			{
				url += "/en.xml";
			}
			else
			{
				url += "/" + languageCode + ".xml";
			}
			doRequest(url, MetadataFinder.REQUEST_EPISODE);
		}

		private void findPosters(int aSeriesID)
		{
			string url = "http://thetvdb.com/api/" + tvDBApiKey + "/series/" + aSeriesID + "/banners.xml";
			doRequest(url, MetadataFinder.REQUEST_POSTERS);
		}

		/// <summary>
		/// Returns true only when a download was started. Every other path reports the metadata at
		/// once through metadataReceived and returns false. Requires SERIES_ID in metaData and, for
		/// a non-negative index, the POSTERS list; an index outside that list throws.
		/// </summary>
		public override bool downloadPoster(int posterIndex)
		{
			Console.WriteLine("TVFinder:: download poster. " + posterIndex);
			string aSeriesID = metaData [MetaDataKeys.SERIES_ID].ToString();
            string posterKey = "tv_" + aSeriesID;
			//first check to see if there is a custom poster.
			if (posterIndex == -1) {
				string customFileName = aSeriesID + "-custom";
				string[] foundFiles = Directory.GetFiles (cachePath, customFileName + ".*");
				if (foundFiles.Length > 0) {
                    // Storing -1 as the default makes the poster step pass -1 again on the next
                    // lookup, which routes back into this custom check.
                    SmartConverterCommon.AppResources.setDefaultPoster(posterKey, -1);
					metaData [MetaDataKeys.POSTER_INDEX] = "-1";
					metaData [MetaDataKeys.LOCAL_POSTER] = foundFiles [0];
					callback.metadataReceived (metaData);
					return false;
				}
				posterIndex = 0;
			}
            SmartConverterCommon.AppResources.setDefaultPoster(posterKey, posterIndex);
            
			metaData [MetaDataKeys.POSTER_INDEX] = "" + posterIndex;

			List<string> posterPaths = metaData[MetaDataKeys.POSTERS] as List<string>;
			string relPath = posterPaths[posterIndex];

			// Example: series 12345, index 2 and relPath "posters/12345-2.jpg" give "12345-2.jpg"
			// here and "12345-2_d.jpg" as the download target below.
			string localFileName = aSeriesID + "-" + posterIndex + Path.GetExtension(relPath);
			string fullLocalPath = cachePath + "\\" + localFileName;
			if (File.Exists (fullLocalPath)) {
                Console.WriteLine("TVFinder:: Poster exists already");
				metaData [MetaDataKeys.LOCAL_POSTER] = fullLocalPath;
				callback.metadataReceived (metaData);
				return false;
			}
			string tempLocalFileName = aSeriesID + "-" + posterIndex + "_d" + Path.GetExtension(relPath);
			string fullTempLocalPath = cachePath + "\\" + tempLocalFileName;
			// A leftover "_d" file is taken as a download in progress. LOCAL_POSTER is set to the
			// final path even though that file may not exist yet.
			if (File.Exists (fullTempLocalPath))
            {
                Console.WriteLine("TVFinder:: Poster exists but might be downloading still");
				metaData [MetaDataKeys.LOCAL_POSTER] =fullLocalPath;
				callback.metadataReceived (metaData);
				return false;
			}

			string url = "http://thetvdb.com/banners/" + relPath;

			doDownload (url, fullTempLocalPath);
			return true;
		}

		/// <summary>
		/// Runs for every request of the chain. Without a cancel or error, the stored requestType
		/// picks the parser; an unmatched type makes no callback.
		/// </summary>
		public override void requestComplete (object sender, OpenReadCompletedEventArgs e)
		{
			// Cancellation and errors report through the search-results callback when
			// PresentSearchResults is set, otherwise through metadataReceived, whatever step was
			// running.
			if (e.Cancelled) {
                System.Console.WriteLine("TVFinder:: request cancelled");
                metaData[MetaDataKeys.METADATA_ERROR] = "Request Cancelled";
                if (PresentSearchResults)
                {
                    callback.metadataSearchResultsReceived(metaData);
                }
                else
                {
                    callback.metadataReceived(metaData);
                }
                return;
			}
			if (e.Error == null) {
                System.Console.WriteLine("TVFinder:: Request completed. type: " + requestType);
				if (requestType.Equals(MetadataFinder.REQUEST_TITLE))
				{
					processTitleResponse (e.Result);
					return;
				}
				if (requestType.Equals(MetadataFinder.REQUEST_ID))
				{
					processFindSeriesResponse (e.Result);
					return;
				}
				if (requestType.Equals (MetadataFinder.REQUEST_EPISODE)) {
					processFindSeriesEpisodeResponse (e.Result);
					return;
				}
				if (requestType.Equals (MetadataFinder.REQUEST_POSTERS)) {
					processFindPostersResponse (e.Result);
					return;
				}
			} else {
                System.Console.WriteLine("TVFinder:: error searching: " + e.Error.Message);

				metaData[MetaDataKeys.METADATA_ERROR] = e.Error.Message;
				if(PresentSearchResults)
                {
					callback.metadataSearchResultsReceived(metaData);
					return;
				}
                callback.metadataReceived(metaData);
            }
        }

		//PROCESS TITLE RESPONSE
		private void processTitleResponse (Stream response)
		{
			Console.WriteLine ("TVFinder:: ProcessTitleResponse");
			if (response != null) {
				// The whole response is loaded into memory before the stream is closed.
				XmlReader reader = XmlReader.Create (response);

				XElement root = XElement.Load(reader);
				reader.Close();
				response.Close();

				List<Dictionary<string,object>> allShows = new List<Dictionary<string,object>> ();
				// Only direct Series children of the root are read.
				var seriesList = from series in root.Elements("Series") select series;
				foreach (var series in seriesList) {
					Dictionary<string,object> showInfo = new Dictionary<string,object> ();
					// A Series without an id element, or with non-numeric id text, throws here.
					showInfo [MetaDataKeys.SERIES_ID] = int.Parse(series.Element (MetadataFinder.TVDB_SERIESID).Value);
					
					// Optional fields are copied only when non-empty, so a present key always has
					// a non-empty value.
					string tempValue =(string) series.Element (MetadataFinder.TVDB_LANGUAGE);
					if (!string.IsNullOrEmpty (tempValue)) {
						showInfo [MetaDataKeys.LANGUAGE] = tempValue;
					}

					tempValue = (string)series.Element (MetadataFinder.TVDB_SERIES_NAME);
					if (!string.IsNullOrEmpty (tempValue)) {
						showInfo [MetaDataKeys.SERIES_NAME] = tempValue;
						showInfo [MetaDataKeys.TITLE] = tempValue;
					}

					tempValue = (string)series.Element (MetadataFinder.TVDB_OVERVIEW);
					if (!string.IsNullOrEmpty (tempValue)) {
						showInfo [MetaDataKeys.OVERVIEW] = tempValue;
					}

					tempValue = (string)series.Element (MetadataFinder.TVDB_IMDBID);
					if (!string.IsNullOrEmpty (tempValue)) {
						showInfo [MetaDataKeys.IMDB_ID] = tempValue;
					}

					tempValue =(string) series.Element (MetadataFinder.TVDB_BANNER);
					if (!string.IsNullOrEmpty (tempValue)) {
						showInfo [MetaDataKeys.SERIES_BANNER] = tempValue;
					}

					tempValue = (string)series.Element (MetadataFinder.TVDB_AIRDATE);
                    DateTime convertedAirdate = new DateTime();
                    // An air date that fails to parse leaves RELEASE_DATE absent, which bars this
                    // show from winning the multi-result choice below.
                    if (DateTime.TryParse(tempValue, out convertedAirdate))
                    {
                        showInfo[MetaDataKeys.RELEASE_DATE] = convertedAirdate;
                    }
		
                    showInfo[MetaDataKeys.METADATA_TYPE] = MetaDataKeys.MEDIA_TVSHOW;

					allShows.Add (showInfo);
				}
				// The candidate list is stored even when empty, so search-results callers can
				// always read ALL_VIDEOS.
				metaData [MetaDataKeys.ALL_VIDEOS] = allShows;

				if (allShows.Count == 0) {
					metaData [MetaDataKeys.METADATA_ERROR] = "No Results found for " + searchTitle;
					if (PresentSearchResults) {
						callback.metadataSearchResultsReceived (metaData);
					} else {
						callback.metadataReceived (metaData);
					}
					return;
				}
				// A single match is taken without scoring.
				if (allShows.Count == 1) {
					Dictionary<string,object> showInfo = allShows [0];
					int showID = (int)showInfo [MetaDataKeys.SERIES_ID];
					metaData [MetaDataKeys.SERIES_ID] = showID;
					metaData [MetaDataKeys.SERIES_NAME] = showInfo [MetaDataKeys.SERIES_NAME];
					metaData [MetaDataKeys.TITLE] = showInfo [MetaDataKeys.TITLE];
					if (showInfo.ContainsKey (MetaDataKeys.OVERVIEW)) {
						metaData [MetaDataKeys.OVERVIEW] = showInfo [MetaDataKeys.OVERVIEW];
					}
                    if (showInfo.ContainsKey(MetaDataKeys.RELEASE_DATE))
                    {
                        metaData[MetaDataKeys.RELEASE_DATE] = showInfo[MetaDataKeys.RELEASE_DATE];
                    }


					// In search-results mode the chain stops after the title step and leaves
					// further lookups to the caller.
					if (PresentSearchResults) {
						callback.metadataSearchResultsReceived (metaData);
						
					} else {
						findSeries (showID);
					}
					return;
				} else {
					// With several matches in search-results mode the caller picks from
					// ALL_VIDEOS.
					if (PresentSearchResults) {
						callback.metadataSearchResultsReceived (metaData);
						return;
					}


					// Scoring gives one point each for an overview, a banner, an IMDb id and an
					// exact case-insensitive name match. Example: A scores 3 with a 2005 date and
					// B scores 3 with a 2010 date, so B wins; a C scoring 4 with a 2001 date would
					// beat both. If no show qualifies, index 0 is used.
					int closestMatchIndex = 0;
					int matchingQualities = 0;
                    DateTime latestDate = new DateTime(1900, 1, 1);


					for(int i = 0; i < allShows.Count; i++) {
						int thisShowMatch = 0;
						var thisShowInfo = allShows[i];
						if(thisShowInfo.ContainsKey(MetaDataKeys.OVERVIEW)){
							if(thisShowInfo[MetaDataKeys.OVERVIEW] != null) {
								thisShowMatch++;
							}
						}
						if(thisShowInfo.ContainsKey(MetaDataKeys.SERIES_BANNER)){
							if(thisShowInfo[MetaDataKeys.SERIES_BANNER] != null) {
								thisShowMatch++;
							}
						}
						if(thisShowInfo.ContainsKey(MetaDataKeys.IMDB_ID)){
							if(thisShowInfo[MetaDataKeys.IMDB_ID] != null) {
								thisShowMatch++;
							}
						}
						string tempSeriesName = (string)thisShowInfo[MetaDataKeys.SERIES_NAME];
                        tempSeriesName = tempSeriesName.ToLower();
						if(tempSeriesName.Equals(searchTitle.ToLower())){
							thisShowMatch++;
						}
                        // A search for "conan" adds two extra points to the series named "conan
                        // (2010)".
                        if ("conan".Equals(searchTitle.ToLower()) && tempSeriesName.Equals("conan (2010)"))
                        {
                            thisShowMatch++;
                            thisShowMatch++;
                        }

                        // The highest score wins; between equal scores the later release date
                        // wins. A show with no parsed air date can never win.
                        if (thisShowMatch >= matchingQualities && thisShowMatch > 0 && thisShowInfo.ContainsKey(MetaDataKeys.RELEASE_DATE))
						{
                            if(thisShowInfo[MetaDataKeys.RELEASE_DATE] != null) {
                                DateTime tempDate = (DateTime)thisShowInfo[MetaDataKeys.RELEASE_DATE];
                                if (thisShowMatch > matchingQualities || tempDate > latestDate)
                                {
                                    latestDate = tempDate;
                                    closestMatchIndex = i;
                                    matchingQualities = thisShowMatch;
                                }
							}
						}
					}

					Dictionary<string,object> showInfo = allShows [closestMatchIndex];
					int showID = (int)showInfo [MetaDataKeys.SERIES_ID];
					metaData [MetaDataKeys.SERIES_ID] = showID;
					metaData [MetaDataKeys.SERIES_NAME] = showInfo [MetaDataKeys.SERIES_NAME];
					metaData [MetaDataKeys.TITLE] = showInfo [MetaDataKeys.TITLE];
					if (showInfo.ContainsKey (MetaDataKeys.OVERVIEW)) {
						metaData [MetaDataKeys.OVERVIEW] = showInfo [MetaDataKeys.OVERVIEW];
					}
                    if (showInfo.ContainsKey(MetaDataKeys.RELEASE_DATE))
                    {
                        metaData[MetaDataKeys.RELEASE_DATE] = showInfo[MetaDataKeys.RELEASE_DATE];
                    }


					if (PresentSearchResults) {
						callback.metadataSearchResultsReceived (metaData);
						
					} else {
						findSeries (showID);
					}

					return;
				}
			}
			// Reached only when the response stream is null.
			metaData[MetaDataKeys.METADATA_ERROR] = "Title Response null";
			if(PresentSearchResults)
            {
                callback.metadataSearchResultsReceived(metaData);
				return;
            }
                
			callback.metadataReceived (metaData);
		}




		//PROCESS FIND SERIES RESPONSE
		private void processFindSeriesResponse (Stream response)
		{
			Console.WriteLine("::TVMetaDataFinder:: process FindSeries response");
			if (response != null) {
				XmlReader reader = XmlReader.Create (response);

				XElement root = XElement.Load(reader);
				reader.Close();
				response.Close();
				// A missing Series element makes the helpers return empty strings and a seriesID
				// of 0.
				var singleSeries = root.Element ("Series");
				int seriesID = getIntValueFromElement (singleSeries, MetadataFinder.TVDB_ID);
				string seriesName = getStringValueFromElement (singleSeries, MetadataFinder.TVDB_SERIES_NAME);
				string overview = getStringValueFromElement (singleSeries, MetadataFinder.TVDB_OVERVIEW);
				string imdbId = getStringValueFromElement (singleSeries, MetadataFinder.TVDB_IMDBID);
				string posterPath = getStringValueFromElement (singleSeries, MetadataFinder.TVDB_POSTER);
				string genres = getStringValueFromElement (singleSeries, MetadataFinder.TVDB_GENRE);
				string castnames = getStringValueFromElement (singleSeries, MetadataFinder.TVDB_CAST);
				string rating = getStringValueFromElement (singleSeries, MetadataFinder.TVDB_CONTENT_RATING);


				//Set all the names in RESULT DATA!!	
				metaData [MetaDataKeys.TITLE] = seriesName;
				metaData[MetaDataKeys.SERIES_NAME] = seriesName;
				metaData [MetaDataKeys.SERIES_OVERVIEW] = overview;
				metaData[MetaDataKeys.POSTER] = posterPath;
				metaData [MetaDataKeys.GENRES] = genres;
				metaData [MetaDataKeys.CAST] = castnames;
				metaData[MetaDataKeys.CONTENT_RATING] = rating;

				
				//NEXT STEP:  LETS GET SPECIFIC EPISODE INFO!
				if (searchDate.HasValue)
                {
                    findSeriesEpisode(seriesID, searchDate);
                }
                else
                {
                    findSeriesEpisode(seriesID, seasonNumber, episodeNumber);
                }
				return;
			}
			System.Console.WriteLine("Find Series Response is null!");
			metaData[MetaDataKeys.METADATA_ERROR] = "Find Series Response null";
			// Unlike the title step, this error always goes through metadataReceived, even in
			// search-results mode.
			callback.metadataReceived (metaData);
		}

		//PROCESS FIND SERIES EPISODE RESPONSE
		private void processFindSeriesEpisodeResponse (Stream response)
		{
			Console.WriteLine("::TVMetaDataFinder:: process FindSeriesEpisode response");
			if (response != null) {
				XmlReader reader = XmlReader.Create (response);

				XElement root = XElement.Load(reader);
				reader.Close();
				response.Close();

				// No Episode element ends the chain with an error and no poster lookup.
				var singleEpisode = root.Element ("Episode");
				if (singleEpisode == null) {
					metaData[MetaDataKeys.METADATA_ERROR] = "No Episode found";
					callback.metadataReceived (metaData);
					return;
				}
				string episodeID = getStringValueFromElement(singleEpisode, MetadataFinder.TVDB_ID);
				string language = getStringValueFromElement(singleEpisode, MetadataFinder.TVDB_LANGUAGE);
				string episodeName = getStringValueFromElement(singleEpisode, MetadataFinder.TVDB_EPISODE_NAME);
				string overview = getStringValueFromElement(singleEpisode, MetadataFinder.TVDB_OVERVIEW);
				string imdbId = getStringValueFromElement(singleEpisode, MetadataFinder.TVDB_IMDBID);
				string airdateString = getStringValueFromElement(singleEpisode, MetadataFinder.TVDB_AIRDATE);
				string director = getStringValueFromElement(singleEpisode, MetadataFinder.TVDB_DIRECTOR);
				string writer = getStringValueFromElement(singleEpisode, MetadataFinder.TVDB_WRITER);
				// Missing season or episode elements become 0; text that is not an integer throws.
				int season = getIntValueFromElement(singleEpisode, MetadataFinder.TVDB_SEASON_NUM);
				int episodeNum = getIntValueFromElement(singleEpisode, MetadataFinder.TVDB_EPISODE_NUM);
                DateTime outDateTime;
                // RELEASE_DATE is replaced only on a successful parse, so the series-level date
                // from the title step otherwise stays.
                if (DateTime.TryParse(airdateString, out outDateTime))
                {
                    metaData[MetaDataKeys.RELEASE_DATE] = outDateTime;
                }


                metaData[MetaDataKeys.LANGUAGE] = language;
				metaData[MetaDataKeys.EPISODE_NAME] = episodeName;
				metaData[MetaDataKeys.OVERVIEW] = overview;
				metaData[MetaDataKeys.IMDB_ID] = imdbId;
				metaData[MetaDataKeys.EPISODE_NUMBER] = episodeNum;
				metaData[MetaDataKeys.SEASON_NUMBER] = season;
				metaData[MetaDataKeys.SITE_NAME] = "thetvdb.com";
				metaData[MetaDataKeys.SITE_LINK] = "http://thetvdb.com";
				metaData[MetaDataKeys.DIRECTORS] = director;
				metaData[MetaDataKeys.WRITERS] = writer;

				//NEXT STEP GET THE POSTER!
				findPosters((int)metaData[MetaDataKeys.SERIES_ID]);
				return;
			}
			System.Console.WriteLine("Find Series Episode Response is null!");
			metaData[MetaDataKeys.METADATA_ERROR] = "Find Series Episode Response null";
			callback.metadataReceived (metaData);
		}

		private void processFindPostersResponse (Stream response)
		{
			Console.WriteLine("::TVMetaDataFinder:: process FindPosters response");
			if (response != null) {
				XmlReader reader = XmlReader.Create (response);

				XElement root = XElement.Load (reader);
				reader.Close();
				response.Close();

				// Only banners whose BannerType is exactly "poster" (case-sensitive) and that have
				// a BannerPath are kept, in response order.
				var allPosters = from poster in root.Elements("Banner")
								 select poster;

				List<string> posterPaths = new List<string> ();
				foreach (var eachPoster in allPosters) {
					var thisPostersBannerType = eachPoster.Element ("BannerType");
					if (thisPostersBannerType != null) {
						if (thisPostersBannerType.Value.Equals("poster")) {
							var thisPostersPath = eachPoster.Element ("BannerPath");
							if (thisPostersPath != null) {
								posterPaths.Add (thisPostersPath.Value);

							}
						}
					}
				}
				metaData[MetaDataKeys.POSTERS] = posterPaths;
				// With no posters, the metadata is reported without POSTER_INDEX or LOCAL_POSTER.
				if(posterPaths.Count == 0)
				{
					callback.metadataReceived (metaData);
					return;
				}

				Dictionary<string, string> currentDefaults = SmartConverterCommon.AppResources.getDefaultPosters();
				int posterIndex = 0;
                // A saved default under "tv_<id>" is reused. One at or past the list end resets to
                // 0, while -1 passes through to the custom-poster check; stored text that isn't an
                // integer throws.
                if (currentDefaults.ContainsKey("tv_" + metaData[MetaDataKeys.SERIES_ID]))
                {
                    var defaultIndex = currentDefaults["tv_" + metaData[MetaDataKeys.SERIES_ID]];
                    posterIndex = int.Parse(defaultIndex);
                    if (posterIndex >= posterPaths.Count)
                    {
                        posterIndex = 0;
                    }
                }

				metaData[MetaDataKeys.POSTER_INDEX] = "" + posterIndex;
				// The return value is ignored: downloadPoster either calls back itself or starts
				// the download.
				downloadPoster(posterIndex);
				return;
			}
			System.Console.WriteLine("Find Posters Response is null!");
			metaData[MetaDataKeys.METADATA_ERROR] = "Find Posters Response null";
			callback.metadataReceived (metaData);
		}

		/// <summary>
		/// Gives "" for a null parent or a missing child, so the callers store strings and never
		/// null.
		/// </summary>
		private string getStringValueFromElement(XElement someElement, string key)
		{
			if (someElement == null) {
				return "";
			}
			string aValue = (string)someElement.Element (key);
			if (aValue == null) {
				return "";
			}
			return aValue;
		}

		/// <summary>
		/// Gives 0 for a null parent or a missing child. The explicit XElement conversion throws on
		/// text that is not an integer.
		/// </summary>
		private int getIntValueFromElement(XElement someElement, string key)
		{
			if (someElement == null) {
				return 0;
			}
			if (someElement.Element (key) == null) {
				return 0;
			}
			return (int)someElement.Element (key);
		}
	}
}
