/*
 * A WPF dialog that searches for movie or TV metadata, lets the user pick a result and hands the
 * fetched details to the owning MetadataManager. The constructor copies the manager's metadata,
 * fills the title, year, season and episode fields, and creates a movie or TV finder with this
 * window as its callback. Search results come back through metadataSearchResultsReceived and are
 * bound to the results list. Apply shrinks the window with an animation, and only when that
 * animation completes is the full record requested; the outcome arrives in metadataReceived.
 * fieldsOK runs after each text or selection change to colour invalid fields and enable or disable
 * Apply.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SmartConverterPro {
    public partial class MetadataSearchWindow : Window, MetadataCallback {
        /// <summary>
        /// Decides whether the dialog works in movie or TV mode and receives the final metadata on
        /// success.
        /// </summary>
        private MetadataManager panelManager;
        /// <summary>
        /// A copy of the manager's dictionary, so storing new search results under ALL_VIDEOS
        /// replaces the entry here and not in the manager's own dictionary.
        /// </summary>
        private Dictionary<string, dynamic> panelMetadata;
        /// <summary>
        /// The list bound to the results view; the as cast leaves it null if the stored value is of
        /// another type.
        /// </summary>
        private List<Dictionary<string, dynamic>> allVideos;

        /// <summary>
        /// Assigned only in the constructor, to the movie or the TV finder depending on the
        /// manager's mode.
        /// </summary>
        private MetadataFinder finder;

        public MetadataSearchWindow(MetadataManager aManager) {
            InitializeComponent();
            panelManager = aManager;
            panelMetadata = new Dictionary<string, dynamic>(panelManager.MetaData);
            if (panelMetadata.ContainsKey(MetaDataKeys.ALL_VIDEOS)) {
                allVideos = panelMetadata[MetaDataKeys.ALL_VIDEOS] as List<Dictionary<string, dynamic>>;
                resultsListView.ItemsSource = allVideos;
			}
			// TITLE must be present in the manager's metadata; the dictionary indexer throws
			// KeyNotFoundException otherwise.
			titleTextBox.Text = (string)panelMetadata[MetaDataKeys.TITLE];
            // Movie mode hides season and episode and shows the year, taken from a stored release
            // date, e.g. 2010-05-01 gives "2010".
            if (panelManager.isMovie()) {
                seasonTextBox.Visibility = Visibility.Hidden;
                episodeTextBox.Visibility = Visibility.Hidden;
                titleLabel.Content = "Film Name";
                yearTextBox.Visibility = Visibility.Visible;
                if (panelMetadata.ContainsKey(MetaDataKeys.RELEASE_DATE)) {
                    DateTime date = (DateTime)panelMetadata[MetaDataKeys.RELEASE_DATE];
                    yearTextBox.Text = date.Year.ToString();
				}
				finder = new MovieMetadataFinder(panelManager.MetadataCachePath, this);
                // Search mode is switched on here and again before each search; shrink_Completed
                // switches it off before fetching the chosen record.
                finder.PresentSearchResults = true;
			}
            if (panelManager.isTVSeries()) {
                if (panelMetadata.ContainsKey(MetaDataKeys.SEASON_NUMBER)) {
                    seasonTextBox.Text = panelMetadata[MetaDataKeys.SEASON_NUMBER].ToString();
				}
                if (panelMetadata.ContainsKey(MetaDataKeys.EPISODE_NUMBER)) {
                    episodeTextBox.Text = panelMetadata[MetaDataKeys.EPISODE_NUMBER].ToString();
				}
				finder = new TVMetadataFinder(panelManager.MetadataCachePath, this);
                finder.PresentSearchResults = true;
			}
			// Runs validation once so the fields start coloured correctly; Apply stays disabled
			// until a result is selected.
			fieldsOK();
		}

        private void cancelButton_Click(object sender, RoutedEventArgs e) {
            Close();
		}

        /// <summary>
        /// Copies the selected result's title, and for movies its release year, into the fields.
        /// fieldsOK still runs when the selection is cleared, so Apply is disabled again.
        /// </summary>
        private void OnResultsListSelectionChange(object sender, SelectionChangedEventArgs e) {
            if (resultsListView.SelectedItem != null) {
                Dictionary<string, dynamic> selection = resultsListView.SelectedItem as Dictionary<string, dynamic>;
                titleTextBox.Text = (string)selection[MetaDataKeys.TITLE];
                if (panelManager.isMovie() && selection.ContainsKey(MetaDataKeys.RELEASE_DATE)) {
                    DateTime date = (DateTime)selection[MetaDataKeys.RELEASE_DATE];
                    yearTextBox.Text = date.Year.ToString();
				}
			}
			fieldsOK();
		}

        private void SearchButton_Click(object sender, RoutedEventArgs e) {
            errorTextBlock.Visibility = Visibility.Hidden;
            resultsListView.Visibility = Visibility.Visible;
            // Turned back on because a previous Apply may have switched it off.
            finder.PresentSearchResults = true;
            activityIndicator.Visibility = Visibility.Visible;
            if (panelManager.isMovie()) {
                int year = 0;
                // TryParse leaves 0 when the year is empty or not a number, e.g. "abc" gives 0.
                int.TryParse(yearTextBox.Text, out year);
                finder.movieTitleSearch(titleTextBox.Text, year);
                searchStatusLabel.Content = "Searching...";
			}
            if (panelManager.isTVSeries()) {
                // TV searches use the title only; season and episode are passed as 0 and are read
                // only when applying.
                finder.tvTitleSearch(titleTextBox.Text, 0, 0);
                searchStatusLabel.Content = "Searching...";
			}
		}

        private void ApplyButton_Click(object sender, RoutedEventArgs e) {
            // Disabled first so a second click cannot start another animation and fetch.
            applyButton.IsEnabled = false;
            // Animates Height from 344 to 140 over 200 ms; the fetch begins in the Completed
            // handler, after the window has shrunk.
            DoubleAnimation shrinkAnimation = new DoubleAnimation(344, 140, new Duration(TimeSpan.FromMilliseconds(200.0)));
			shrinkAnimation.Completed += new EventHandler(shrink_Completed);
			ApplyAnimationClock(HeightProperty, shrinkAnimation.CreateClock());
		}

        private void shrink_Completed(object sender, EventArgs e) {
            applyInfo.Visibility = Visibility.Visible;
            finder.PresentSearchResults = false;
            if (panelManager.isTVSeries() && resultsListView.SelectedItem != null) {
                Dictionary<string, dynamic> selection = resultsListView.SelectedItem as Dictionary<string, dynamic>;
                // fieldsOK enables Apply only when both season and episode parse as integers, so
                // these parses expect valid text.
                int season = int.Parse(seasonTextBox.Text);
                int episode = int.Parse(episodeTextBox.Text);
                TVMetadataFinder tvFinder = finder as TVMetadataFinder;
                // Requests the full series record for the chosen SERIES_ID and episode; the result
                // arrives through metadataReceived.
                tvFinder.findSeries(selection[MetaDataKeys.SERIES_ID], season, episode);
			}
            if (panelManager.isMovie() && resultsListView.SelectedItem != null) {
                Dictionary<string, dynamic> selection = resultsListView.SelectedItem as Dictionary<string, dynamic>;
                MovieMetadataFinder movieFinder = finder as MovieMetadataFinder;
                // A result without a release date is fetched with year 0.
                if (selection.ContainsKey(MetaDataKeys.RELEASE_DATE)) {
                    DateTime date = (DateTime)selection[MetaDataKeys.RELEASE_DATE];
                    movieFinder.foundMovieSearch((string)selection[MetaDataKeys.TITLE], (int)selection[MetaDataKeys.METADATA_ID], date.Year);
				} else {
                    movieFinder.foundMovieSearch((string)selection[MetaDataKeys.TITLE], (int)selection[MetaDataKeys.METADATA_ID], 0);
				}
			}
		}

        /// <summary>
        /// Receives the full record requested in shrink_Completed; null and an error entry both
        /// leave the dialog open with an OK button.
        /// </summary>
        public void metadataReceived(Dictionary<string, dynamic> meta) {
            if (meta == null) {
                //An internet error
                applyInfoActivityIndicator.Visibility = Visibility.Hidden;
                applyInfoOkButton.Visibility = Visibility.Visible;
                // Only the left margin changes, to 20, keeping the other margins, because the
                // activity indicator beside the label is now hidden.
                applyInfoLabel.Margin = new Thickness(20, applyInfoLabel.Margin.Top, applyInfoLabel.Margin.Right, applyInfoLabel.Margin.Bottom);
                applyInfoLabel.Content = "There was a problem downloading. No information will be applied.";
                return;
			}
            if (meta.ContainsKey(MetaDataKeys.METADATA_ERROR)) {
                applyInfoOkButton.Visibility = Visibility.Visible;
                applyInfoActivityIndicator.Visibility = Visibility.Hidden;
                applyInfoLabel.Margin = new Thickness(20, applyInfoLabel.Margin.Top, applyInfoLabel.Margin.Right, applyInfoLabel.Margin.Bottom);
                applyInfoLabel.Content = "There was a problem downloading information (" + meta[MetaDataKeys.METADATA_ERROR] + "). No information will be applied.";
                return;
			}
            // On success the manager applies the metadata; this window only closes.
            panelManager.metadataSearchResultsReceived(meta);
            Close();
		}

        /// <summary>
        /// Receives search results; null or an error entry hides the list and shows a message in
        /// its place.
        /// </summary>
        public void metadataSearchResultsReceived(Dictionary<string, dynamic> meta) {
            activityIndicator.Visibility = Visibility.Hidden;
            if (meta == null) {
                searchStatusLabel.Content = "Error";
                resultsListView.Visibility = Visibility.Hidden;
                errorTextBlock.Visibility = Visibility.Visible;
                errorTextBlock.Text = "There was a problem searching. Check your input or try again later.";
                return;
			}
            if (meta.ContainsKey(MetaDataKeys.METADATA_ERROR)) {
                searchStatusLabel.Content = "Error";
                resultsListView.Visibility = Visibility.Hidden;
                errorTextBlock.Visibility = Visibility.Visible;
                errorTextBlock.Text = "There was a problem searching (" + meta[MetaDataKeys.METADATA_ERROR] + "). Check your input or try again later.";
                return;
			}
            if (meta.ContainsKey(MetaDataKeys.ALL_VIDEOS)) {
                // Stored in the local copy as well as the bound list, so the panel copy keeps the
                // latest results.
                panelMetadata[MetaDataKeys.ALL_VIDEOS] = meta[MetaDataKeys.ALL_VIDEOS];
                allVideos = meta[MetaDataKeys.ALL_VIDEOS] as List<Dictionary<string, dynamic>>;
				searchStatusLabel.Content = "";
				resultsListView.ItemsSource = allVideos;
			} else {
                // Without ALL_VIDEOS the previously bound list stays in the view.
                searchStatusLabel.Content = "No results found";
			}
		}

        /// <summary>
        /// Poster downloads need no change in this dialog, so the callback does nothing.
        /// </summary>
        public void metadataPosterDownloadFinished() {
		}

        private void TextBoxChange(object sender, TextChangedEventArgs e) {
			fieldsOK();
		}

        /// <summary>
        /// Validates the fields for the current mode, colouring bad input red and enabling Apply
        /// only for valid input with a selected result.
        /// </summary>
        private void fieldsOK() {
            if (panelManager.isTVSeries()) {
                int number = 0;
                bool seasonOK = int.TryParse(seasonTextBox.Text, out number);
                // The parsed value is discarded; only success matters. E.g. season "2" and episode
                // "x" make the episode fields red and disable Apply.
                bool episodeOK = int.TryParse(episodeTextBox.Text, out number);
                bool titleOK = !string.IsNullOrEmpty(titleTextBox.Text);
                // TV mode needs a title plus integer season and episode.
                bool fieldsOK = seasonOK && episodeOK && titleOK ? true : false;
                applyButton.IsEnabled = fieldsOK && resultsListView.SelectedItem != null ? true : false;
                if (!titleOK) {
                    titleTextBox.Foreground = new SolidColorBrush(Colors.Red);
                    titleTextBox.BorderBrush = new SolidColorBrush(Colors.Red);
                } else {
                    titleTextBox.Foreground = new SolidColorBrush(Colors.Black);
                    titleTextBox.BorderBrush = new SolidColorBrush(Colors.DarkGray);
                }
                if (!seasonOK) {
                    seasonLabel.Foreground = new SolidColorBrush(Colors.Red);
                    seasonTextBox.Foreground = new SolidColorBrush(Colors.Red);
                    seasonTextBox.BorderBrush = new SolidColorBrush(Colors.Red);
                } else {
                    seasonLabel.Foreground = new SolidColorBrush(Colors.Black);
                    seasonTextBox.Foreground = new SolidColorBrush(Colors.Black);
                    seasonTextBox.BorderBrush = new SolidColorBrush(Colors.DarkGray);
                }
                if (!episodeOK) {
                    episodeLabel.Foreground = new SolidColorBrush(Colors.Red);
                    episodeTextBox.Foreground = new SolidColorBrush(Colors.Red);
                    episodeTextBox.BorderBrush = new SolidColorBrush(Colors.Red);
                } else {
                    episodeLabel.Foreground = new SolidColorBrush(Colors.Black);
                    episodeTextBox.Foreground = new SolidColorBrush(Colors.Black);
                    episodeTextBox.BorderBrush = new SolidColorBrush(Colors.DarkGray);
				}
			}
            if (panelManager.isMovie()) {
                bool yearParses = false;
                bool nameHasText = !string.IsNullOrEmpty(titleTextBox.Text);
                // The year is optional: empty text counts as valid, while "19a9" fails to parse
                // and turns red.
                if (string.IsNullOrEmpty(yearTextBox.Text)) {
                    yearParses = true;
				} else {
                    int number = 0;
                    yearParses = int.TryParse(yearTextBox.Text, out number);
				}
                if (!yearParses) {
                    yearTextBox.Foreground = new SolidColorBrush(Colors.Red);
                    yearTextBox.BorderBrush = new SolidColorBrush(Colors.Red);
                } else {
                    yearTextBox.Foreground = new SolidColorBrush(Colors.Black);
                    yearTextBox.BorderBrush = new SolidColorBrush(Colors.DarkGray);
				}
                if (!nameHasText) {
                    titleTextBox.Foreground = new SolidColorBrush(Colors.Red);
                    titleTextBox.BorderBrush = new SolidColorBrush(Colors.Red);
                } else {
                    titleTextBox.Foreground = new SolidColorBrush(Colors.Black);
                    titleTextBox.BorderBrush = new SolidColorBrush(Colors.DarkGray);
				}
                // Movie mode needs a title, a valid or empty year and a selected result.
                applyButton.IsEnabled = yearParses && nameHasText && resultsListView.SelectedItem != null ? true : false;
			}
		}

        /// <summary>
        /// Closes after the user acknowledges a download error.
        /// </summary>
        private void applyInfoOkButton_Click(object sender, RoutedEventArgs e) {
			Close();
		}
	}
}
