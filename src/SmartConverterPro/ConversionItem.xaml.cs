/*
 * Each item is a control for one source file, driven by a state machine. Construction starts an
 * asynchronous read, and the read callback requests a thumbnail and then a match against a
 * destination. A successful match is what makes the item ready to convert. startConversion gathers
 * the track, subtitle, resolution, audio and metadata choices into ConversionOptions, starts the
 * converter and polls its progress every half second. Converter callbacks are queued to the
 * Dispatcher, and every state change raises ConversionItemChanged and notifies MainWindow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Daldebex.Common;
using Microsoft.VisualBasic.FileIO;
using ShedConverterLib;
using SmartConverterCommon;
using SmartConverterPro.Properties;

namespace SmartConverterPro
{
    /// <summary>
    /// Interaction logic for ConversionItem.xaml: one source file, read, matched against a destination
    /// and converted by the converter. Automatic items come from folder monitoring and are not shown
    /// in the list. The converter calls back from a worker thread, so every callback is passed on to
    /// the Dispatcher.
    /// </summary>
    public partial class ConversionItem : UserControl, ConverterCallback
    {
        public MetadataManager metaManager;
        public ConversionPanel panel;
        public event EventHandler<EventArgs> ConversionItemChanged;

        public bool IsAutomatic { get; set; }
        /// <summary>
        /// triggerMatch reads this to get the destination from MainWindow, and outputFile uses
        /// AutoLocation as the output folder; both are read only while IsAutomatic is true.
        /// </summary>
        public string AutoCode { get; set; }
        public string AutoLocation { get; set; }
        public string AutoFolderID { get; set; }
        public int AutoThreshold { get; set; }
        public string FullFileName { get; private set; }
        /// <summary>
        /// Chosen anew by outputFile at each start; deleted again when the run fails or is
        /// cancelled.
        /// </summary>
        public string FinalFile { get; private set; }
        /// <summary>
        /// Becomes 1 after a successful conversion; otherwise it holds the last value polled from
        /// the converter.
        /// </summary>
        public double Progress { get; private set; }
        public bool ForceConversion { get; set; }

        private ConverterInterface converter;
        private ConversionState state;
        /// <summary>
        /// True only after the converter accepted the current destination; cleared at every
        /// triggerMatch, so a pending match keeps readyToConvert false.
        /// </summary>
        private bool matched;
        /// <summary>
        /// Set by cancelConversion and cleared at each start; conversionFinished and completed read
        /// it to treat the run as neither a success nor an error.
        /// </summary>
        private bool cancelled;
        private ConversionDestination destination;
        /// <summary>
        /// Indexes of source audio tracks to leave out of the output.
        /// </summary>
        private HashSet<int> skipAudio = new HashSet<int>();
        /// <summary>
        /// Pairs of file number and track; file 0 is the source, and higher numbers are subtitle
        /// files added with addFile.
        /// </summary>
        private HashSet<Tuple<int, int>> skipSubtitles = new HashSet<Tuple<int, int>>();
        private Dictionary<int, string> subtitleLanguages = new Dictionary<int, string>();  // source track -> language name chosen in the panel; "Unknown" has no code
        private Size forceResolution = new Size(0, 0);
        /// <summary>
        /// Keyed by the file number that converter.addFile returned.
        /// </summary>
        private Dictionary<int, Subtitle> extraSubtitles = new Dictionary<int, Subtitle>();
        /// <summary>
        /// A fresh GUID path per item, so the thumbnails of different items never overwrite each
        /// other.
        /// </summary>
        private string thumbnailFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
        private DispatcherTimer progressTimer;

        private MainWindow mainWindow
        {
            get { return (MainWindow)Application.Current.MainWindow; }
        }

        public ConversionItem(string path)
        {
            InitializeComponent();
            FullFileName = path;
            converter = new ConverterInterface(this);
            metaManager = new MetadataManager(path, this);
            panel = new ConversionPanel(this);
            panel.Visibility = Visibility.Collapsed;
            itemStack.Children.Add(panel);
            progressTimer = new DispatcherTimer();
            progressTimer.Interval = TimeSpan.FromMilliseconds(500);
            progressTimer.Tick += progressTimer_Tick;
            titleText.Text = GetDisplayName();
            // The item shows as opening before the read starts; the read's result comes back
            // through finishedReadWithError.
            setState(ConversionState.STATE_OPENING, null);
            converter.readFile(path);
        }

        #region state and conversion

        public ConversionState getState()
        {
            return state;
        }

        private void setState(ConversionState newState, string message)
        {
            state = newState;
            messageText.Text = message;
            switch (state)
            {
                case ConversionState.STATE_CONVERTING:
                    statusControl.setStatus(StatusType.PROCESSING);
                    break;
                case ConversionState.STATE_SENDING:
                    statusControl.setStatus(StatusType.SENDING);
                    break;
                case ConversionState.STATE_SUCCESS:
                    statusControl.setStatus(StatusType.SUCCESS);
                    break;
                case ConversionState.STATE_ERROR:
                case ConversionState.STATE_OPENERROR:
                    statusControl.setStatus(StatusType.ERROR);
                    break;
                default:
                    statusControl.setStatus(StatusType.READY);
                    break;
            }
            // Removal is blocked while the converter or the copy step may still be using the
            // files.
            removeButton.IsEnabled = state != ConversionState.STATE_CONVERTING && state != ConversionState.STATE_SENDING;
            notifyChanged();
        }

        private void notifyChanged()
        {
            // The delegate is copied first, so a handler removed between the null check and the
            // call cannot cause a null call.
            EventHandler<EventArgs> handler = ConversionItemChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
            mainWindow.notifyChange(this);
        }

        /// <summary>
        /// Matches a read item against the selected destination, or its folder's destination when
        /// automatic. Nothing happens while no destination is chosen.
        /// </summary>
        public void triggerMatch()
        {
            // Items that are opening, failed to open, converting, sending or finished are left
            // alone. An item in ERROR may try again, for example after another destination is
            // chosen.
            if (state != ConversionState.STATE_READY && state != ConversionState.STATE_ERROR)
                return;
            // Cleared before the destination check, so an item with no destination cannot stay
            // ready against an older one.
            matched = false;
            destination = IsAutomatic ? mainWindow.getDestinationForCode(AutoCode) : mainWindow.getSelectedDestination();
            if (destination == null)
                return;
            // Clears any earlier error message while the match runs; the result arrives in
            // finishedMatchWithError.
            setState(ConversionState.STATE_READY, null);
            converter.match(destination.code, forceEncode());
        }

        public bool readyToConvert()
        {
            return state == ConversionState.STATE_READY && matched;
        }

        /// <summary>
        /// Encodes where a stream copy would do when asked to, or for AVCHD files when avchd_force is set.
        /// </summary>
        private bool forceEncode()
        {
            string ext = Path.GetExtension(FullFileName).ToLower();
            // Example: with avchd_force set, "Clip.MTS" lowers to ".mts" and is encoded, while
            // "clip.mp4" is encoded only when ForceConversion is true.
            return ForceConversion || (Settings.Default.avchd_force && (ext == ".mts" || ext == ".m2ts"));
        }

        public void startConversion()
        {
            // These run before the options are built, because the options below read skipAudio,
            // skipSubtitles and the chosen languages.
            panel.panelTracks.updateConversion();
            panel.panelSubtitles.updateConversion();
            ConversionOptions options = new ConversionOptions();
            options.SkipAudio.AddRange(skipAudio);
            // Size holds doubles; (0, 0) passes 0 x 0, which keeps the source size.
            options.Width = (int)forceResolution.Width;
            options.Height = (int)forceResolution.Height;
            options.Force = forceEncode();
            LanguageLookup languages = new LanguageLookup();
            // File 0 is the source: its language code comes from the converter unless a language
            // was chosen in the panel, which LanguageLookup then turns into a code. Added files
            // use their own Subtitle's language. Example: with one added file, track 0 of file 1
            // takes FindCode of extraSubtitles[1].Language.
            for (int f = 0; f < converter.fileCount(); f++)
            {
                for (int i = 0; i < converter.subtitleCount(f); i++)
                {
                    if (skipSubtitles.Contains(Tuple.Create(f, i)))
                        continue;
                    string code = f == 0 ? converter.subtitleLanguage(f, i) : languages.FindCode(extraSubtitles[f].Language);
                    if (f == 0 && subtitleLanguages.ContainsKey(i))
                        code = languages.FindCode(subtitleLanguages[i]);
                    options.Subtitles.Add(Tuple.Create(f, i, code));
                }
            }
            Settings settings = Settings.Default;
            options.AacPassthrough = settings.aac_passthrough;
            options.Ac3Passthrough = settings.ac3_passthrough;
            options.Ac3Both = settings.ac3_both;
            options.Ac3AacSurround = settings.ac3_aacSurround;
            options.DtsAacSurround = settings.dts_aacSurround;
            options.DtsAc3 = settings.dts_ac3;
            options.Threads = settings.useMultiCore ? 0 : 1;
            if (settings.doMetadata)
            {
                addMetadata(options);
            }
            // The demo converts only the first half of each file, and the first 30 seconds of one whose
            // length is unknown (a limit of 0 would convert it whole).
            if (!Registration.getInstance().isRegistered())
            {
                // Example: a 5400-second film gets a limit of 2700 seconds; a duration of 0 gets
                // 30.
                options.DurationLimit = MovieDuration > 0 ? MovieDuration / 2 : 30;
            }

            FinalFile = outputFile();
            cancelled = false;
            Progress = 0;
            statusControl.setProgress(0);
            setState(ConversionState.STATE_CONVERTING, null);
            converter.convert(FinalFile, options);
            // Polling stops in conversionFinished, whether the run succeeds, fails or is
            // cancelled.
            progressTimer.Start();
        }

        private void addMetadata(ConversionOptions options)
        {
            Dictionary<string, object> meta = metaManager.MetaData;
            // Each row maps an output tag to the metadata key it is read from. For TV series the
            // title tag takes the episode name, so that one key feeds both title and episode_id.
            string[,] tags = {
                { "title", metaManager.isTVSeries() ? MetaDataKeys.EPISODE_NAME : MetaDataKeys.TITLE }, { "show", MetaDataKeys.SERIES_NAME },
                { "season_number", MetaDataKeys.SEASON_NUMBER }, { "episode_sort", MetaDataKeys.EPISODE_NUMBER },
                { "episode_id", MetaDataKeys.EPISODE_NAME }, { "description", MetaDataKeys.OVERVIEW } };
            for (int i = 0; i < tags.GetLength(0); i++)
            {
                // Keys the lookup did not fill are skipped, so only found values become tags.
                if (meta.ContainsKey(tags[i, 1]))
                    options.Tags[tags[i, 0]] = Convert.ToString(meta[tags[i, 1]]);
            }
            // The release date is stored as a DateTime and written as year-month-day with dashes.
            if (meta.ContainsKey(MetaDataKeys.RELEASE_DATE))
                options.Tags["date"] = ((DateTime)meta[MetaDataKeys.RELEASE_DATE]).ToString("yyyy-MM-dd");
            // TV genres come as one "|"-separated string, film genres as a list.
            if (meta.ContainsKey(MetaDataKeys.GENRES))
            {
                List<string> genres = meta[MetaDataKeys.GENRES] as List<string>;
                // Example: "|Drama|Comedy|" is trimmed to "Drama|Comedy" and becomes "Drama,
                // Comedy".
                options.Tags["genre"] = genres != null ? String.Join(", ", genres) : Convert.ToString(meta[MetaDataKeys.GENRES]).Trim('|').Replace("|", ", ");
            }
            if (File.Exists(metaManager.PosterPath))
            {
                options.CoverArt = metaManager.PosterPath;
                // Square cover art is used only for TV posters, and only while squareTVPosters is
                // set.
                options.SquareCoverArt = Settings.Default.squareTVPosters && metaManager.isTVSeries();
            }
        }

        /// <summary>
        /// The folder's output for automatic items, else the source folder or the chosen output
        /// folder. The name is the source's, with " - destination" when appendDestType is set, and a
        /// number added where it would be the source or an existing file.
        /// </summary>
        private string outputFile()
        {
            string folder;
            if (IsAutomatic)
                folder = AutoLocation;
            else if (Settings.Default.outputSourceFolder)
                folder = Path.GetDirectoryName(FullFileName);
            else
                folder = mainWindow.getLocation();
            string name = Path.GetFileNameWithoutExtension(FullFileName);
            if (Settings.Default.appendDestType)
                name += " - " + destination.name;
            string ext = ConverterInterface.destinationExtension(destination.code);
            string path = Path.Combine(folder, name + ext);
            // The comparison ignores case. Example: converting "clip.mp4" to an .mp4 destination
            // in its own folder gives the source's own path, so "clip (1).mp4" is tried next, then
            // "clip (2).mp4" if that one exists.
            for (int i = 1; path.Equals(FullFileName, StringComparison.OrdinalIgnoreCase) || File.Exists(path); i++)
            {
                path = Path.Combine(folder, name + " (" + i + ")" + ext);
            }
            return path;
        }

        void progressTimer_Tick(object sender, EventArgs e)
        {
            // Runs on the UI thread every 500 ms while the timer is running.
            Progress = converter.progress();
            statusControl.setProgress(Progress);
            notifyChanged();
        }

        public void cancelConversion()
        {
            // The flag is set before cancel, so the finishing callback, whenever it arrives, sees
            // the run as cancelled.
            cancelled = true;
            converter.cancel();
        }

        private void conversionFinished(string error)
        {
            progressTimer.Stop();
            if (error != null || cancelled)
            {
                // Any partial output is removed. A cancel passes no error, so completed returns
                // the item to READY.
                if (File.Exists(FinalFile))
                    File.Delete(FinalFile);
                completed(cancelled ? null : error);
                return;
            }
            Progress = 1;
            statusControl.setProgress(1);
            if (Settings.Default.preserveFileTimes)
            {
                // Only creation and last-write times are copied from the source.
                File.SetCreationTime(FinalFile, File.GetCreationTime(FullFileName));
                File.SetLastWriteTime(FinalFile, File.GetLastWriteTime(FullFileName));
            }
            if (!Settings.Default.addToitunes)
            {
                completed(null);
                return;
            }
            // The converted file is copied into the library's automatic import folder.
            setState(ConversionState.STATE_SENDING, null);
            // Settings.Default.autoLocation is a setting, not this item's AutoLocation; a file of
            // the same name already there is overwritten.
            string target = Path.Combine(Settings.Default.autoLocation, Path.GetFileName(FinalFile));
            // The copy runs on the thread pool so the UI stays responsive, and its result is
            // brought back to the Dispatcher. Task wraps a failure in an AggregateException, so
            // the inner exception's message is the one reported.
            Task.Run(() => File.Copy(FinalFile, target, true)).ContinueWith(t =>
                Dispatcher.BeginInvoke(new Action(() => completed(t.IsFaulted ? t.Exception.InnerException.Message : null))));
        }

        /// <summary>
        /// A cancelled item is ready to convert again.
        /// </summary>
        private void completed(string error)
        {
            // cancelled is checked before error, so a cancelled run that also failed still ends as
            // READY. MainWindow is told in every case.
            if (cancelled)
                setState(ConversionState.STATE_READY, null);
            else if (error != null)
                setState(ConversionState.STATE_ERROR, error);
            else
                setState(ConversionState.STATE_SUCCESS, null);
            mainWindow.onConversionCompleted(this, cancelled, error);
        }

        public void trashOriginal()
        {
            // The source goes to the Recycle Bin, and only error dialogs are shown.
            FileSystem.DeleteFile(FullFileName, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
        }

        #endregion

        #region converter callbacks

        public void finishedReadWithError(string error)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // On success the duration is shown and a thumbnail is requested only when there is
                // a video stream. Matching then starts at once, which needs the READY state set
                // just before it.
                if (error != null)
                {
                    setState(ConversionState.STATE_OPENERROR, error);
                    return;
                }
                durationText.Text = Duration;
                setState(ConversionState.STATE_READY, null);
                if (converter.videoCount() > 0)
                {
                    converter.thumbnail(thumbnailFile);
                }
                triggerMatch();
            }));
        }

        public void finishedMatchWithError(string error)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // This is the only place matched becomes true. An error leaves the item in ERROR,
                // from which triggerMatch may try again.
                matched = error == null;
                setState(matched ? ConversionState.STATE_READY : ConversionState.STATE_ERROR, error);
            }));
        }

        public void finishedConversionWithError(string error)
        {
            Dispatcher.BeginInvoke(new Action(() => conversionFinished(error)));
        }

        public void finishedThumbnailWithError(string error)
        {
            // The error is not checked; showImage does nothing when no thumbnail file was written.
            Dispatcher.BeginInvoke(new Action(showImage));
        }

        public void finishedReadExtraFile(int filenum, string error)
        {
            // The subtitle panel is refreshed once an added file has been read; the error is not
            // checked here.
            Dispatcher.BeginInvoke(new Action(() => panel.panelSubtitles.updatePanel()));
        }

        #endregion

        #region file facts and choices

        public string FileName
        {
            get { return Path.GetFileName(FullFileName); }
        }

        /// <summary>
        /// In seconds.
        /// </summary>
        public double MovieDuration
        {
            get { return converter.duration(); }
        }

        public string Duration
        {
            // Example: 3725.6 seconds rounds to 3726 and shows as 1:02:06.
            get { return TimeSpan.FromSeconds(Math.Round(MovieDuration)).ToString(@"h\:mm\:ss"); }
        }

        public bool IsAudioOnly
        {
            get { return converter.videoCount() == 0; }
        }

        public Size getResolution()
        {
            return new Size(converter.videoWidth(), converter.videoHeight());
        }

        public int videoCount()
        {
            return converter.videoCount();
        }

        public int audioCount()
        {
            return converter.audioCount();
        }

        public int FileCount()
        {
            return converter.fileCount();
        }

        public int subtitleCount()
        {
            // Counts only the source's own subtitle tracks, which are in file 0.
            return converter.subtitleCount(0);
        }

        public int subtitleCount(int file)
        {
            return converter.subtitleCount(file);
        }

        public string GetVideoDescription(int index)
        {
            return converter.videoDescription(index);
        }

        public string GetAudioDescription(int index)
        {
            return converter.audioDescription(index);
        }

        /// <summary>
        /// Added subtitle files are described by their name and language.
        /// </summary>
        public string GetSubtitleDescription(TrackIndex index)
        {
            if (index.File == 0)
                return converter.subtitleDescription(index.File, index.Track);
            Subtitle subtitle = extraSubtitles[index.File];
            // Example: an added "film.en.srt" tagged English shows as "film.en.srt (English)";
            // with no language it shows "(Unknown)".
            return Path.GetFileName(subtitle.OriginalFile) + " (" + (subtitle.Language ?? "Unknown") + ")";
        }

        public string SubtitleLanguageCode(int index)
        {
            return converter.subtitleLanguage(0, index);
        }

        /// <summary>
        /// Null for the source's own tracks.
        /// </summary>
        public Subtitle GetSubtitle(TrackIndex index)
        {
            Subtitle subtitle;
            // TryGetValue leaves subtitle null for any number that is not an added file, so file 0
            // gives null.
            extraSubtitles.TryGetValue(index.File, out subtitle);
            return subtitle;
        }

        public void SetSubtitleLanguage(string language, TrackIndex index)
        {
            // A source track keeps only the language name here, and startConversion turns it into
            // a code; added files store the language on their Subtitle.
            if (index.File == 0)
                subtitleLanguages[index.Track] = language;
            else
                extraSubtitles[index.File].Language = language;
        }

        public void SetSkipSubtitle(TrackIndex index, bool skip)
        {
            // Tuples compare by value, so Remove finds the pair that Add stored.
            if (skip)
                skipSubtitles.Add(Tuple.Create(index.File, index.Track));
            else
                skipSubtitles.Remove(Tuple.Create(index.File, index.Track));
        }

        /// <summary>
        /// Parses a dropped subtitle file, writes its working SRT copy and adds that to the converter.
        /// </summary>
        public void AddSubtitleFile(string path)
        {
            Subtitle subtitle = new Subtitle(path);
            // A file that cannot be parsed is reported in the message line and is not added.
            if (!subtitle.ParseFile(path))
            {
                messageText.Text = "Could not read subtitles from " + Path.GetFileName(path);
                return;
            }
            // The working copy gets a fresh GUID name, so repeated drops do not clash. The file
            // number that addFile returns becomes the key.
            subtitle.writeSubtitle(Guid.NewGuid() + ".srt");
            extraSubtitles[converter.addFile(subtitle.WorkingFile)] = subtitle;
        }

        public bool GetSkipAudio(int index)
        {
            return skipAudio.Contains(index);
        }

        public void SetSkipAudio(int index, bool skip)
        {
            if (skip)
                skipAudio.Add(index);
            else
                skipAudio.Remove(index);
        }

        /// <summary>
        /// 0 x 0 keeps the source size.
        /// </summary>
        public void SetForceResolution(Size size)
        {
            forceResolution = size;
        }

        #endregion

        #region metadata

        public Dictionary<string, object> getMetadata()
        {
            return metaManager.MetaData;
        }

        public string GetDisplayName()
        {
            string title = metaManager.getDisplayTitle();
            // Falls back to the file name while no title is known.
            return String.IsNullOrEmpty(title) ? FileName : title;
        }

        public void metadataReceived()
        {
            // The refresh is queued to the Dispatcher, so this may be called from any thread,
            // including the UI thread through AddCustomArtwork.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                titleText.Text = GetDisplayName();
                showImage();
                panel.panelMeta.updatePanel();
            }));
        }

        /// <summary>
        /// The poster when there is one, else the video's thumbnail.
        /// </summary>
        private void showImage()
        {
            // The poster is preferred over the thumbnail; when neither file exists, the current
            // image is kept.
            string file = File.Exists(metaManager.PosterPath) ? metaManager.PosterPath : thumbnailFile;
            if (!File.Exists(file))
                return;
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // OnLoad reads the whole file at EndInit, so the file is not held open and can be
            // replaced or deleted later.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.UriSource = new Uri(file);
            image.EndInit();
            thumbnail.Source = image;
        }

        public void notifyPosters(string seriesID)
        {
            mainWindow.triggerPosters(seriesID);
        }

        /// <summary>
        /// Another episode of the same series chose or fetched a poster: this item takes the series'
        /// default poster too.
        /// </summary>
        public void posterReady(string seriesID)
        {
            Dictionary<string, object> meta = metaManager.MetaData;
            string index;
            // Acts only when this item has looked-up posters, belongs to the same series, and a
            // default poster index is stored under "tv_" plus the series ID. That index is stored
            // as a string and parsed here.
            if (meta.ContainsKey(MetaDataKeys.POSTERS) && seriesID.Equals(artworkSeries())
                && AppResources.getDefaultPosters().TryGetValue("tv_" + seriesID, out index))
            {
                metaManager.MetadataFinder.downloadPoster(int.Parse(index));
            }
        }

        /// <summary>
        /// A TV series' artwork is cached as "&lt;seriesID&gt;-custom.&lt;ext&gt;" for all its episodes;
        /// other items take the picture as their own poster.
        /// </summary>
        public void AddCustomArtwork(string file)
        {
            Dictionary<string, object> meta = metaManager.MetaData;
            string seriesID = artworkSeries();
            if (seriesID == null)
            {
                // An item that is not part of a series keeps the picture as its local poster, with
                // index "-1", the same index passed to downloadPoster for series artwork below.
                meta[MetaDataKeys.LOCAL_POSTER] = file;
                meta[MetaDataKeys.POSTER_INDEX] = "-1";
                metadataReceived();
                return;
            }
            // Earlier custom artwork of any extension is removed first. Without this the series
            // could have two files, and File.Copy, which does not overwrite, would throw on a name
            // that is already taken.
            deleteCustomArtwork(seriesID);
            File.Copy(file, Path.Combine(metaManager.MetadataCachePath, seriesID + "-custom" + Path.GetExtension(file)));
            // -1 asks the finder for the custom picture; the other items of the series are told
            // afterwards.
            metaManager.MetadataFinder.downloadPoster(-1);
            notifyPosters(seriesID);
        }

        /// <summary>
        /// Back to the first looked-up poster, or to none.
        /// </summary>
        public void RemoveCustomArtwork()
        {
            Dictionary<string, object> meta = metaManager.MetaData;
            string seriesID = artworkSeries();
            if (seriesID != null)
            {
                deleteCustomArtwork(seriesID);
            }
            // The as-cast gives null for a value of another type, which is treated the same as
            // having no posters.
            List<string> posters = meta.ContainsKey(MetaDataKeys.POSTERS) ? meta[MetaDataKeys.POSTERS] as List<string> : null;
            if (posters != null && posters.Count > 0)
            {
                // Index 0 is the first looked-up poster.
                metaManager.MetadataFinder.downloadPoster(0);
            }
            else
            {
                meta.Remove(MetaDataKeys.LOCAL_POSTER);
                meta.Remove(MetaDataKeys.POSTER_INDEX);
                metadataReceived();
            }
            if (seriesID != null)
            {
                notifyPosters(seriesID);
            }
        }

        /// <summary>
        /// The series whose episodes share custom artwork, or null when this item is not one.
        /// </summary>
        private string artworkSeries()
        {
            Dictionary<string, object> meta = metaManager.MetaData;
            return metaManager.isTVSeries() && meta.ContainsKey(MetaDataKeys.SERIES_ID) ? meta[MetaDataKeys.SERIES_ID].ToString() : null;
        }

        private void deleteCustomArtwork(string seriesID)
        {
            // The pattern matches any extension, for example both "1234-custom.jpg" and
            // "1234-custom.png".
            foreach (string custom in Directory.GetFiles(metaManager.MetadataCachePath, seriesID + "-custom.*"))
            {
                File.Delete(custom);
            }
        }

        #endregion

        private void panelToggle_Checked(object sender, RoutedEventArgs e)
        {
            panel.Visibility = Visibility.Visible;
            // On opening, the panel refreshes whichever section is currently selected.
            panel.segControlChanged(panel.segControl.selectedIndex);
        }

        private void panelToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            panel.Visibility = Visibility.Collapsed;
        }

        private void removeButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.removeConversion(this);
        }
    }
}
