/*
 * Classifies a video file as a TV episode, a movie or a home movie from its file name alone, and
 * pulls out the show or movie name, the season and episode numbers, and a year or air date.
 * Parsing runs once, from the path constructor or testParse, and stores every result in instance
 * fields that the getters and properties then read. parseName first checks whether the
 * dot-separated name carries a release keyword. If it does, it scans those components for episode
 * markers and dated episodes. If it does not, or nothing matched, it hands the whole name to
 * checkIsTVSeries and then checkIsMovie. Whichever check succeeds first fills the fields and the
 * name, and the later checks are skipped.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;

namespace SmartConverterPro
{
    /// <summary>
    /// Parses a video file into its episode and series, and guesses its media type
    /// </summary>
    public class NameParser
    {

        /// <summary>
        /// The order makes HomeMovie the value 0, so a parser built with no path reports HomeMovie
        /// until something sets the type.
        /// </summary>
        public enum VideoType
        {
            HomeMovie,
            TVSeries,
            Movie
        };

        String fullPath;
        /// <summary>
        /// Name without folder or extension; parseName splits it on dots, and the fallback checks
        /// search it whole.
        /// </summary>
        String fileName;
        /// <summary>
        /// Display name taken from the text before the match that gave the season, episode or year,
        /// with separators turned into spaces; stays null on a parser built without a path until a
        /// parse sets it.
        /// </summary>
        String videoName;

        /// <summary>
        /// Season and episode are 0 when no episode marker was found; parseName resets both before
        /// each parse.
        /// </summary>
        int season;
        int episode;

        /// <summary>
        /// Date parts of a dated episode, or only the year of a movie; 0 means not found.
        /// </summary>
        int year;
        int month;
        int day;

        /// <summary>
        /// Set to HomeMovie at the start of each parse and changed only when a series or movie
        /// check succeeds.
        /// </summary>
        VideoType type;

        /// <summary>
        /// Public setters let callers override any parsed value; nothing reparses or checks what
        /// they store.
        /// </summary>
        public int Season { get { return season; } set { season = value; } }
        public int Episode { get { return episode; } set { episode = value; } }
        public int Year { get { return year; } set { year = value; } }
        public int Month { get { return month; } set { month = value; } }
        public int Day { get { return day; } set { day = value; } }


        /// <summary>
        /// Constructor taking the full path to be parsed as input
        /// </summary>
        public NameParser(String name)
        {
            // Parsing happens at once, so the getters are ready as soon as the object exists.
            fullPath = name;
            parseName(fullPath);
        }

        /// <summary>
        /// Leaves every field at its default; call testParse or justTestMovie before reading
        /// results.
        /// </summary>
        public NameParser()
        {
        }

        /// <summary>
        /// test name parsing from path
        /// </summary>
        public void testParse(String file)
        {
            // Runs the same parse as the path constructor, so one parser can be reused for several
            // paths.
            parseName(file);
        }

        /// <summary>
        /// Runs only the movie check: on success it sets the type, year and name, and on failure it
        /// leaves the earlier type and values in place.
        /// </summary>
        public void justTestMovie(String file)
        {
            String name = Path.GetFileNameWithoutExtension(file);

            if (checkIsMovie(name))
                type = VideoType.Movie;
        }

        /// <summary>
        /// Breaks the name into its well-defined components
        /// </summary>
        private void parseName(String file)
        {
            // Resets the type and numbers first, so results of an earlier parse cannot leak into
            // this one.
            type = VideoType.HomeMovie;
            season = episode = year = month = day = 0;
            bool matched = false;

            fileName = Path.GetFileNameWithoutExtension(file); ;

            //Common release keywords that mark a dot-separated name
            String[] keyWords = { "720p", "480p", "1080p", "720i", "480i", "1080i", "HDTV", "SDTV", "BRRiP", "BRRip", "BDRip", "DVDRip", "dvdrip",
                                        "LIMITED", "PROPER", "REPACK", "RERIP", "REAL", "UNCUT", "DUBBED", "SUBBED", "INTERNAL", "OAR","PPV", "UNRATED", 
                                        "BBRip", "TS", "HDRip", "PPV", "BluRay", "PDTV", "CONVERT", "WEBRip", "x264"};

            // Lower-case copy compared against each component's ToLower, so keywords in any letter
            // case are found.
            String[] keyWordsLower = { "720p", "480p", "1080p", "720i", "480i", "1080i", "hdtv", "sdtv", "brrip", "bdrip", "dvdrip",
                                        "limited", "proper", "repack", "rerip", "real","uncut", "dubbed", "subbed","internal","oar", "ppv", "unrated", 
                                        "bbrip", "ts", "hdrip", "bluray", "pdtv","convert", "webrip", "x264"};


            // Dots are the only separator here, so a name split by spaces or dashes forms a single
            // component and skips the keyword path.
            String[] fileNameComponents = fileName.Split('.');
            bool hasKeyWord = false;

            // Any one keyword component is enough; e.g. "Show.S01E02.HDTV.x264" qualifies through
            // "HDTV".
            foreach (String item in fileNameComponents)
            {
                if ( keyWords.Contains(item) || keyWordsLower.Contains(item.ToLower()))
                {
                    hasKeyWord = true;
                    break;
                }
 
            }

            if (hasKeyWord)
            {


                // Components are tried left to right, and each is tested against four patterns in
                // turn; the first hit fills the fields and ends the loop, and the name becomes
                // every component before it.
                foreach (String element in fileNameComponents)
                {
                    // The length limit of 6 keeps only components that are nothing but the marker,
                    // such as "S01E02" or "s1e2"; "S01E02-GROUP" is too long and falls through to
                    // the whole-name search.
                    if (Regex.IsMatch(element, @"[Ss]\d{1,2}[Ee]\d{1,2}") && (element.Length <= 6))
                    {
                        Match regSeason = Regex.Match(element, "[Ss]");
                        Match regEpisode = Regex.Match(element, "[Ee]");

                        // Season is the digits between the first S and the first E, and episode is
                        // everything after that E; e.g. "S03E07" gives season 3, episode 7.
                        season = int.Parse(element.Substring(regSeason.Index + 1, regEpisode.Index - (regSeason.Index + 1)));
                        episode = int.Parse(element.Substring(regEpisode.Index + 1));

                        type = VideoType.TVSeries;
                        // makeName joins the components before the marker's position, so
                        // "Show.Name.S03E07.720p" yields "Show Name".
                        videoName = makeName(fileNameComponents, Array.IndexOf(fileNameComponents, element));

                        matched = true;
                        break;
                    }

                    // The same marker with an x between season and E, e.g. "S02xE05", here without
                    // a length limit; the season ends at the x.
                    if (Regex.IsMatch(element, @"[Ss]\d{1,2}[Xx]"+@"[Ee]\d{1,2}"))
                    {
                        Match regSeason = Regex.Match(element, "[Ss]");
                        Match regEpisode = Regex.Match(element, "[Ee]");
                        Match regX = Regex.Match(element, "[Xx]");

                        season = int.Parse(element.Substring(regSeason.Index + 1, regX.Index - (regSeason.Index + 1)));
                        episode = int.Parse(element.Substring(regEpisode.Index + 1));

                        type = VideoType.TVSeries;
                        videoName = makeName(fileNameComponents, Array.IndexOf(fileNameComponents, element));

                        matched = true;
                        break;

                    }

                    // Anchored, so the whole component must have the form "3x07"; a component like
                    // "1920x1080" has too many digits and fails.
                    if (Regex.IsMatch(element, @"^\d{1,2}[Xx]\d{1,2}$"))
                    {
                        Match regX = Regex.Match(element, "[Xx]");

                        season = int.Parse(element.Substring(0, regX.Index));
                        episode = int.Parse(element.Substring(regX.Index + 1));

                        type = VideoType.TVSeries;
                        videoName = makeName(fileNameComponents, Array.IndexOf(fileNameComponents, element));
                        matched = true;
                        break;
                    }
                    // A year after the show's name, followed by month and day components, e.g.
                    // "2012.06.05", marks a dated episode; the month must be 1 to 12 and the day 1
                    // to 31, with no check of the day against the month.
                    if (isYear(element))
                    {

                        int index = Array.IndexOf(fileNameComponents, element);


                        // Needs at least one title component before the year and at least one
                        // component after it for the month.
                        if (index > 0 && index < fileNameComponents.Length - 1)
                        {                                 
                            String nextElement = fileNameComponents[index + 1];

                            if (Regex.IsMatch(nextElement, @"^\d{1,2}$") && nextElement.Length <= 2)
                            {
                                int posMonth = int.Parse(nextElement);

                                if (posMonth >= 1 && posMonth <= 12)
                                {
                                    // Checks that a third component exists for the day before
                                    // reading index + 2.
                                    if (index +1 < fileNameComponents.Length - 1)
                                    {
                                        String posDay = fileNameComponents[index + 2];
                                        if (Regex.IsMatch(posDay, @"^\d{1,2}$") && posDay.Length <= 2)
                                        {
                                            int posDayI = int.Parse(posDay);

                                            if (posDayI >= 1 && posDayI <= 31)
                                            {
                                                type = VideoType.TVSeries;
                                                matched = true;

                                                year = int.Parse(element);
                                                month = posMonth;
                                                day = posDayI;

                                                // The name is the components before the year, e.g.
                                                // "Show.2012.06.05.HDTV" gives season-less series
                                                // "Show" with year 2012, month 6, day 5.
                                                videoName = makeName(fileNameComponents, Array.IndexOf(fileNameComponents, element));
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }

                // No component matched, so the whole name goes through the broader searches, which
                // also find markers with spaces or inside longer components.
                if (!matched)
                {
                   
                    // The series check runs before the movie check, so a name holding both an
                    // episode marker and a year is read as a series.
                    if (checkIsTVSeries(fileName))
                        type = VideoType.TVSeries;
                    else if (checkIsMovie(fileName))
                        type = VideoType.Movie;
                    else
                    {
                        type = VideoType.HomeMovie;
                        // Passing Length + 1 makes makeName keep the whole name and turn only its
                        // separators into spaces.
                        videoName = makeName(fileName, fileName.Length + 1);
                    }

                    
                }


            }
            else
            {

                // Names without a keyword skip the component scan and use only the whole-name
                // searches, in the same order as above.
                if (checkIsTVSeries(fileName))
                    type = VideoType.TVSeries;
                else if(checkIsMovie(fileName) )
                    type = VideoType.Movie;
                else
                {
                    type = VideoType.HomeMovie;
                    // E.g. "birthday_party-2" matches no pattern and becomes "birthday party 2".
                    videoName = makeName(fileName, fileName.Length + 1);
                }
            }


        }

        /// <summary>
        /// Joins the components before infoIndex with single spaces, turning dashes and underscores
        /// into spaces; an infoIndex of 0 gives an empty string.
        /// </summary>
        private String makeName(String[] components, int infoIndex)
        {
            String name = "";
            
            for (int i = 0; i < infoIndex; i++)
            {
                String sanitized = components[i].Replace("-", " ");
                sanitized = sanitized.Replace("_", " ");
                
                name = name + sanitized + " ";
            }

            return name.Trim();
        }

        /// <summary>
        /// matchIndex is where the season, episode or year text starts; the character just before
        /// it is taken as a separator and dropped, so "Show.Name.S01E02" with matchIndex 10 keeps
        /// "Show.Name" and returns "Show Name".
        /// </summary>
        private String makeName(String file, int matchIndex)
        {


            String name = "";


            // A match at the very start leaves no title, and Substring would otherwise get a
            // length of -1.
            if (matchIndex == 0)
                return name;

            name = file.Substring(0, matchIndex - 1);

            name = name.Replace(".", " ");
            name = name.Replace("-", " ");
            name = name.Replace("_", " ");
            return name.Trim();
        }

        private bool isYear(String element)
        {
            // Only exactly four digits from 1900 to the current year count as a year.
            if (Regex.IsMatch(element, @"\d{4}") && element.Length == 4)
            {
                int posYear = int.Parse(element);

                // The upper bound moves with the system clock, so a four-digit run later than the
                // current year is never taken as a year.
                if (posYear >= 1900 && posYear <= DateTime.Now.Year)
                {
                   return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tries name-wide episode patterns in a fixed order and acts on the first one present. A
        /// hit fills the season and episode, or the year, month and day, plus videoName, and
        /// returns true; the caller sets the type. Several branches return false once their pattern
        /// is found but rejected, without trying the patterns after them.
        /// </summary>
        private bool checkIsTVSeries(String fileName)
        {

            //S01E22
            if (Regex.IsMatch(fileName, @"[Ss]\d{1,2}\s{0,3}[Ee]\d{1,3}"))
            {
                // Episode may have up to three digits, and up to three spaces may sit before the
                // E; int.Parse accepts the spaces around the digits, e.g. "S01 E105" gives season
                // 1, episode 105.
                Match regS = Regex.Match(fileName, @"[Ss]\d{1,2}\s{0,3}[Ee]\d{1,3}");
                
                Match regSeason = Regex.Match(regS.Value, "[Ss]");
                Match regEpisode = Regex.Match(regS.Value, "[Ee]");

                season = int.Parse(regS.Value.Substring(regSeason.Index + 1, regEpisode.Index - (regSeason.Index + 1)));
                episode = int.Parse(regS.Value.Substring(regEpisode.Index + 1));

                // Title is everything before the marker, e.g. "The Show - S01E02" cuts to "The
                // Show -", and the dash becomes a space that Trim removes, giving "The Show".
                videoName = makeName(fileName, regS.Index);

                return true;
            }
            //s01.e22
            
            if (Regex.IsMatch(fileName, @"[Ss]\d{1,2}[Xx\.][Ee]\d{1,2}"))
            {
                Match regS = Regex.Match(fileName, @"[Ss]\d{1,2}[Xx\.][Ee]\d{1,2}");
                Match regSeason = Regex.Match(regS.Value, "[Ss]");
                Match regEpisode = Regex.Match(regS.Value, "[Ee]");
                Match regX = Regex.Match(regS.Value, "[Xx]");
                Match regDot = Regex.Match(regS.Value, @"[\.]");

                if (regX.Success)
                {
                    season = int.Parse(regS.Value.Substring(regSeason.Index + 1, regX.Index - (regSeason.Index + 1)));
                    episode = int.Parse(regS.Value.Substring(regEpisode.Index + 1));
                }
                else
                {
                    season = int.Parse(regS.Value.Substring(regSeason.Index + 1, regDot.Index - (regSeason.Index + 1)));
                    episode = int.Parse(regS.Value.Substring(regEpisode.Index + 1));
                }

                videoName = makeName(fileName, regS.Index);
                return true;
            }
            //Season 2 Episode 5
            if (Regex.IsMatch(fileName, @"(\bSeason|season\b)\s{0,3}\d{1,2}.{0,4}(\bEpisode|episode\b)\s{0,3}\d{1,2}"))
            {
                // The season text lies between "season" and "episode", the episode text is the
                // rest, and both are trimmed of separators; e.g. "Show Season 2 - Episode 5" gives
                // season 2, episode 5 and the name "Show".
                Match reg = Regex.Match (fileName, @"(\bSeason|season\b)\s{0,3}\d{1,2}.{0,4}(\bEpisode|episode\b)\s{0,3}\d{1,2}");
               
                    int seasonIndex = reg.Value.ToLower().IndexOf("season");
                    int episodeIndex = reg.Value.ToLower().IndexOf("episode");
                    string posSeason = reg.Value.Substring(seasonIndex+6, episodeIndex - (seasonIndex + 6));
                    string posEpisode = reg.Value.Substring(episodeIndex + 7, reg.Value.Length - (episodeIndex + 7));

                    char[] tokens = { ' ', '-', ',', '_', 'x', 'X', '.' };

                    int.TryParse(posSeason.Trim(tokens), out season);
                    int.TryParse(posEpisode.Trim(tokens), out episode);

                    if (season >= 0 && episode >= 0)
                    {
                        videoName = makeName(fileName, reg.Index);
                        return true;
                    }
                    else
                        return false;


            }

            //03x06
            if (Regex.IsMatch(fileName, @"\d{1,2}[Xx]\d{1,2}"))
            {
                // Season and episode sit around an x anywhere in the name, e.g. "Show 3x07" gives
                // season 3, episode 7 and the name "Show".
                Match regS = Regex.Match(fileName, @"\d{1,2}[Xx]\d{1,2}");

                Match regX = Regex.Match(regS.Value, "[Xx]");

                season = int.Parse(regS.Value.Substring(0, regX.Index));
                episode = int.Parse(regS.Value.Substring(regX.Index + 1));

                videoName = makeName(fileName, regS.Index);
                return true;
            }

            //208
            if (Regex.IsMatch(fileName, @"(\W|_)\d{3}(\W|_)"))
            {
                // Three digits between separators are read as season and episode, e.g.
                // "Show.208.HDTV" gives season 2, episode 8.
                Match reg = Regex.Match(fileName, @"(\W|_)\d{3}(\W|_)");

                // Skips the "264" and "265" of codec tags such as "x264" and "x265"; the method then
                // returns false without trying the later patterns.
                if (reg.Value.Contains("264") || reg.Value.Contains("265"))
                    return false;

                int value;
                int.TryParse(reg.Value.Substring(1,3), out value);

                if (value >= 0)
                {
                    season = value / 100;
                    episode = value % 100;

                    // reg.Index points at the leading separator, so adding 1 lets makeName drop
                    // exactly that separator and return "Show".
                    videoName = makeName(fileName, reg.Index + 1);

                    return true;
                }
                else
                    return false;
            }

            //208
            if (Regex.IsMatch(fileName, @"[^0-9]\d{3}$"))
            {
                // The same reading for three digits that end the name after a non-digit, e.g.
                // "Show - 208" gives season 2, episode 8 and the name "Show".
                Match reg = Regex.Match(fileName, @"[^0-9]\d{3}$");

                if (reg.Value.Contains("264") || reg.Value.Contains("265"))
                    return false;

                int value;
                int.TryParse(reg.Value.Substring(reg.Value.Length-3, 3), out value);

                if (value >= 0)
                {
                    season = value / 100;
                    episode = value % 100;

                    videoName = makeName(fileName, reg.Index + 1);

                    return true;
                }
                else
                    return false;
            }

            //208
            if (Regex.IsMatch(fileName, @"^\d{3}\b"))
            {
                // Three digits opening the name leave no title: the match index is 0, so makeName
                // gets 1 and returns an empty string.
                Match reg = Regex.Match(fileName, @"^\d{3}\b");

                int value;
                int.TryParse(reg.Value, out value);

                if (value >= 0)
                {
                    season = value / 100;
                    episode = value % 100;

                    videoName = makeName(fileName, reg.Index + 1);

                    return true;
                }
                else
                    return false;
            }


            //s01e22
            if (Regex.IsMatch(fileName, @"[Ss]\s{0,2}\d{1,2}\s{0,2}[Ee]\s{0,2}\d{1,2}"))
            {
                // Spaces are also allowed after S and E, e.g. "S 01 E 02", which the earlier
                // patterns miss; the season text is cut between the first s and the first e of the
                // match.
                Match reg = Regex.Match(fileName, @"[Ss]\s{0,2}\d{1,2}\s{0,2}[Ee]\s{0,2}\d{1,2}");

                int seasonIndex = reg.Value.ToLower().IndexOf("s");
                int episodeIndex = reg.Value.ToLower().IndexOf("e");
                string posSeason = reg.Value.Substring(seasonIndex + 1, episodeIndex - (seasonIndex + 1));
                string posEpisode = reg.Value.Substring(episodeIndex + 1, reg.Value.Length - (episodeIndex + 1));

                char[] tokens = { ' ', '-', ',', '_', 'x', 'X', '.' };

                int.TryParse(posSeason.Trim(tokens), out season);
                int.TryParse(posEpisode.Trim(tokens), out episode);

                if (season >= 0 && episode >= 0)
                {
                    videoName = makeName(fileName, reg.Index);
                    return true;
                }
                else
                    return false;

            }


            //2012-06-05
            if (Regex.IsMatch(fileName, @"\d{4}(\.|-)\d{2}(\.|-)\d{2}"))
            {
                // A dotted or dashed date needs a title before it and a valid year, month and day;
                // otherwise the date fields are cleared and the search stops here.
                Match reg = Regex.Match(fileName, @"\d{4}(\.|-)\d{2}(\.|-)\d{2}");

                String posYear = reg.Value.Substring(0,4);  
                if (reg.Index > 0 && isYear(posYear))
                {
                    year = int.Parse(posYear);
                    // Fixed offsets work because the pattern always has four year digits, one
                    // separator, and two digits each for month and day.
                    month = int.Parse(reg.Value.Substring(5, 2));
                    day = int.Parse(reg.Value.Substring(8, 2));

                    if (month > 0 && month <= 12 && day > 0 && day <= 31)
                    {
                        videoName = makeName(fileName, reg.Index);
                        return true;
                    }
                }

                year = 0;
                month = 0;
                day = 0;
                return false;
            }

            //four digits as season and episode  'show 1505'
            if (Regex.IsMatch(fileName, @"\b\d{4}\b"))
            {
                // The word boundaries need non-word characters around the run, so "Show 1505"
                // qualifies but "Show_1505" does not.
                Match reg = Regex.Match(fileName, @"\b\d{4}\b");

                int value;
                if (int.TryParse(reg.Value, out value))
                {
                    // Four digits standing alone up to 1924 are read as season and episode, e.g.
                    // "1505" gives season 15, episode 5; higher values are left for the movie year
                    // check, and digits joined to letters or an underscore ("IMG_1234", "1080p") are
                    // not read at all.
                    if (value <= 1924)
                    {
                        season = value / 100;
                        episode = value % 100;

                        videoName = makeName(fileName, reg.Index);

                        return true;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }


            return false;
        }

        /// <summary>
        /// Looks for a standalone four-digit year that follows some title text, and when one is
        /// found sets the year and the name before it; season, episode, month and day are left
        /// untouched.
        /// </summary>
        private bool checkIsMovie(string fileName)
        {
            // Dropping "1080p" keeps its digits out of the four-digit runs counted below; the
            // returned name is cut from this edited string.
            String formatted = fileName.Replace("1080p", "");

            // The lookarounds allow letters or separators next to the run but no further digits,
            // so "1999" counts inside "Film1999", while "19995" gives no run.
            if (Regex.IsMatch(formatted, @"(?<!\d)\d{4}(?!\d)"))
            {
                MatchCollection matches = Regex.Matches(formatted, @"(?<!\d)\d{4}(?!\d)");
                if (matches.Count > 1)
                {
                    bool found = false;
                    // With several four-digit runs the later ones are checked first, since a title
                    // can itself contain digits; e.g. "2001.A.Space.Odyssey.1968" takes 1968. The
                    // first run is the fallback, unless it opens the name and leaves no title.
                    for (int i = 1; i < matches.Count; i++)
                    {

                        Match reg = matches[i];
                        String match = reg.Value;
                        

                        if (isYear(match))
                        {
                            year = int.Parse(match);
                            videoName = makeName(formatted, reg.Index);
                            return true;
                        }
                    }


                    if (!found)
                    {
                        Match reg = matches[0];
                        String match = reg.Value;
                        if (reg.Index > 0 && isYear(match))
                        {
                            year = int.Parse(match);
                            videoName = makeName(formatted, reg.Index);
                            return true;
                        }
                        else
                            return false;
                    }

                }
                else
                {
                    // A lone run must not open the name and must be a year, e.g.
                    // "Movie.Title.1999.BluRay" gives 1999 and "Movie Title".
                    Match reg = matches[0];
                    String match = reg.Value;
                    if (reg.Index > 0 && isYear(match))
                    {
                        year = int.Parse(match);
                        videoName = makeName(formatted, reg.Index);
                        return true;
                    }
                    else
                        return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the release date from the parsed name
        /// </summary>
        /// <returns>A DateTime object if releas date was found</returns>
        public DateTime? getAirDate()
        {
            // E.g. a series parsed from "Show.2012.02.30" passes the 1 to 31 day check but yields
            // null here, since February 2012 has 29 days.
            if (isTVSeries())
            {
                // Series return a date only when year, month and day were all found and make a
                // real date; other types return 1 January of the year, and null when no year is set.
                if (year > 0 && month > 0 && day > 0 && day <= DateTime.DaysInMonth(year, month))
                    return new DateTime(year, month, day);
            } else if (year > 0)
            {
                return new DateTime(year, 1, 1);
            }

            return null;

        }

        /// <summary>
        /// Returns the media type
        /// </summary>
        /// <returns>A VideoType object value: HomeMovie, Movie, or TVSeries</returns>
        public VideoType getVideoType()
        {
                return type;
        }

        /// <summary>
        /// Tells media watcher if its TV series or not
        /// </summary>
        /// <returns>true if is TV series, false otherwise</returns>
        public bool isTVSeries()
        {
            // Reads only the type field, so it reflects the last parse or justTestMovie call.
            return (type == VideoType.TVSeries);
        }

        /// <summary>
        /// Tells media watcher if its a movie or not
        /// </summary>
        /// <returns>true if is a movie, false otherwise</returns>
        public bool isMovie()
        {
            return (type == VideoType.Movie);
        }

        /// <summary>
        /// Gets the season number from the parsed name
        /// </summary>
        /// <returns>The season number</returns>
        public int getSeason()
        {
            return season;
        }

        /// <summary>
        /// Gets the episode number from the parsed name
        /// </summary>
        /// <returns>The episode number</returns>
        public int getEpisode()
        {
            return episode;
        }

        /// <summary>
        /// Gets the release year from the parsed name
        /// </summary>
        /// <returns>The year the movie/series was released</returns>
        public int getYear()
        {
            return year;
        }

        /// <summary>
        /// Gets the name of the media
        /// </summary>
        /// <returns>A string containing the name</returns>
        public String getVideoName()
        {
            // Can be an empty string when the marker opens the name, e.g. "208.HDTV".
            return videoName;
        }

    }
}
