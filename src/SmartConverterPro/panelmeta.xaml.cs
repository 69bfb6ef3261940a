/*
 * A WPF user control that shows and edits the metadata of one ConversionItem. A caller sets
 * conversionItem and then calls updatePanel, which reads the item's metadata dictionary into the
 * text boxes, labels, poster image and type combo box, and moves two labels to suit the media
 * type. Changing the combo box writes the chosen media type back into that same dictionary and
 * runs updatePanel again, while updateVisibleItems shows or hides controls by type and poster
 * count. The poster arrows and the custom-artwork buttons hand their work to the item or its
 * metaManager, and the haveCustom flag set by updatePanel decides which hover button appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ShedConverterLib;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SmartConverterPro
{
    /// <summary>
    /// Interaction logic for PanelMeta.xaml
    /// </summary>
    
    public partial class PanelMeta : UserControl
    {
        public PanelMeta()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The item on display; updatePanel returns at once while this is null.
        /// </summary>
        ConversionItem convItem;

        /// <summary>
        /// The setter only stores the item and redraws nothing, so updatePanel must be called after
        /// assigning it.
        /// </summary>
        public ConversionItem conversionItem
        {
            set
            {
                convItem = value;
            }
            get
            {
                return convItem;
            }
        }

        /// <summary>
        /// The dictionary fetched by the last updatePanel call; it stays null until then, and
        /// typeComboBox_SelectionChanged checks for that before writing into it.
        /// </summary>
        Dictionary<string, object> metadata;

        public void updatePanel()
        {
            if (convItem == null)
                return;

            // Metadata is fetched again on every refresh, and it must be assigned before
            // updateVisibleItems runs because that method reads the POSTERS entry from it.
            metadata = convItem.getMetadata();

            // Hides the overlay that onNext and onPrev show, so it stays up only until the next
            // refresh.
            posterOverlay.Visibility = Visibility.Hidden;

            Console.WriteLine("::PanelMeta:: updatePanel (" + convItem.FileName + ")");

            // Visibility follows the combo box index as it stands now, before the METADATA_TYPE
            // block below may change it; that change raises SelectionChanged, which runs
            // updatePanel again with the new index.
            updateVisibleItems();

            if (metadata.ContainsKey(MetaDataKeys.TITLE))
            {
                titleTextBox.Text = (string)metadata[MetaDataKeys.TITLE];
                // Only the title falls back to its placeholder when the stored value is empty; the
                // other text fields show an empty stored string as it is.
                if (String.IsNullOrEmpty(titleTextBox.Text))
                    titleTextBox.Text = "Series Title";
            }
            else
                titleTextBox.Text = "Series Title";

            if (metadata.ContainsKey(MetaDataKeys.EPISODE_NAME))
                episodeNameTextBox.Text = (string)metadata[MetaDataKeys.EPISODE_NAME];
            else
                episodeNameTextBox.Text = "Episode Name";

            if (metadata.ContainsKey(MetaDataKeys.SEASON_NUMBER))
                seasonTextBox.Text = "" + metadata[MetaDataKeys.SEASON_NUMBER];
            else
                seasonTextBox.Text = "?";

            if (metadata.ContainsKey(MetaDataKeys.EPISODE_NUMBER))
                episodeTextBox.Text = "" + metadata[MetaDataKeys.EPISODE_NUMBER];
            else
                episodeTextBox.Text = "?";

            if (metadata.ContainsKey(MetaDataKeys.OVERVIEW))
                overviewTextBox.Text = (string)metadata[MetaDataKeys.OVERVIEW];
            else
                overviewTextBox.Text = "No Description Available";

            if (metadata.ContainsKey(MetaDataKeys.RELEASE_DATE))
            {
                DateTime date = (DateTime)metadata[MetaDataKeys.RELEASE_DATE];
                // The format gives the day without padding, the abbreviated month name and the
                // year, so 5 March 2012 shows as "5 Mar 2012" in an English culture.
                releaseLabel.Content = date.ToString("d MMM yyy");
            }
            else
                releaseLabel.Content = "Unknown Date";



            if (metadata.ContainsKey(MetaDataKeys.LOCAL_POSTER))
            {
                try
                {
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    // OnLoad reads the whole file during EndInit, so the image no longer depends
                    // on the file afterwards. A bad path or unreadable file throws here and is
                    // only logged, which leaves the previous poster in place.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.UriSource = new Uri((string)metadata[MetaDataKeys.LOCAL_POSTER]);
                    image.EndInit();
                    poster.Source = image;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("PanelMeta:: Exception setting poster to local poster!\n" + ex.Message+"\n\n"+ex);
                }

                // The counter text and haveCustom change only when both keys exist; otherwise they
                // keep their values from the previous item.
                if (metadata.ContainsKey(MetaDataKeys.POSTERS) && metadata.ContainsKey(MetaDataKeys.POSTER_INDEX))
                {
                    List<string> posters = metadata[MetaDataKeys.POSTERS] as List<string>;
                    // The index is stored as a string. The value -1 marks custom artwork; any
                    // other value is zero-based, so index 0 among 3 posters shows "1 of 3".
                    int posterIndex = int.Parse((string)metadata[MetaDataKeys.POSTER_INDEX]);

                    if (posterIndex == -1)
                    {
                        posterTextBlock.Text = "Custom";
                        haveCustom = true;
                    }
                    else
                    {
                        posterTextBlock.Text = (posterIndex + 1) + " of " + posters.Count;
                        haveCustom = false;
                    }
                }
            }
            else
            {
                // With no local poster, the image and counter are cleared, but haveCustom keeps
                // its last value.
                posterTextBlock.Text = "";
                poster.Source = null;
            }

            durationLabel.Content = convItem.Duration;

            if (metadata.ContainsKey(MetaDataKeys.METADATA_TYPE))
            {
                string meta_type = (string)metadata[MetaDataKeys.METADATA_TYPE];
                // The combo box indexes are 0 for home movie, 1 for TV show and 2 for movie, the
                // same mapping typeComboBox_SelectionChanged writes back. TV shows push the
                // release and duration labels 110 and 136 below the combo box to leave room for
                // the episode fields, movies use 50 and 73, and other types move only the duration
                // label, because updateVisibleItems hides the release label for them. Without a
                // METADATA_TYPE key, the combo box and the margins are left as they were.
                if (meta_type.Equals(MetaDataKeys.MEDIA_TVSHOW))
                {
                    typeComboBox.SelectedIndex = 1;

                    releaseLabel.Margin = new Thickness(releaseLabel.Margin.Left, typeComboBox.Margin.Top + 110, releaseLabel.Margin.Right, releaseLabel.Margin.Bottom);
                    durationLabel.Margin = new Thickness(durationLabel.Margin.Left, typeComboBox.Margin.Top + 136, durationLabel.Margin.Right, durationLabel.Margin.Bottom);
                }
                else if (meta_type.Equals(MetaDataKeys.MEDIA_MOVIE))
                {
                    typeComboBox.SelectedIndex = 2;

                    releaseLabel.Margin = new Thickness(releaseLabel.Margin.Left, typeComboBox.Margin.Top + 50, releaseLabel.Margin.Right, releaseLabel.Margin.Bottom);
                    durationLabel.Margin = new Thickness(durationLabel.Margin.Left, typeComboBox.Margin.Top + 73, durationLabel.Margin.Right, durationLabel.Margin.Bottom);
                }
                else
                {
                    typeComboBox.SelectedIndex = 0;

                    durationLabel.Margin = new Thickness(durationLabel.Margin.Left, typeComboBox.Margin.Top + 50, durationLabel.Margin.Right, durationLabel.Margin.Bottom);
                }
            }

        }

        private void findInfo_Click(object sender, RoutedEventArgs e)
        {
            // The search window gets the item's metaManager and runs modally, so this handler
            // blocks until it closes.
            MetadataSearchWindow msw = new MetadataSearchWindow(convItem.metaManager);
            msw.ShowDialog();
        }

        /// <summary>
        /// When updatePanel sets SelectedIndex, this handler runs inside it and calls updatePanel
        /// once more. On that pass the index already matches the stored type, and assigning the
        /// same index raises no further event, so the nesting stops.
        /// </summary>
        private void typeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (metadata != null)
            {
                if (typeComboBox.SelectedIndex == 0)
                    metadata[MetaDataKeys.METADATA_TYPE] = MetaDataKeys.MEDIA_HOMEMOVIE;
                else if (typeComboBox.SelectedIndex == 1)
                    metadata[MetaDataKeys.METADATA_TYPE] = MetaDataKeys.MEDIA_TVSHOW;
                else if (typeComboBox.SelectedIndex == 2)
                    metadata[MetaDataKeys.METADATA_TYPE] = MetaDataKeys.MEDIA_MOVIE;

                updatePanel();
            }
        }

        /// <summary>
        /// Sets visibility for indexes 0 to 2 only. An index of -1 changes nothing, and indexes 1
        /// and 2 need metadata to be non-null.
        /// </summary>
        private void updateVisibleItems()
        {
            if (typeComboBox.SelectedIndex == 0) // HomeVideo
            {
                poster.Visibility = Visibility.Hidden;
                overviewTextBox.Visibility = Visibility.Hidden;
                findInfo.Visibility = Visibility.Hidden;
                releaseLabel.Visibility = Visibility.Hidden;
                posterTextBlock.Visibility = Visibility.Hidden;
                nextPosterButton.Visibility = Visibility.Hidden;
                prevPosterButton.Visibility = Visibility.Hidden;

                episodeNameTextBox.Visibility = Visibility.Hidden;
                episodeTextBox.Visibility = Visibility.Hidden;
                episodeLabel.Visibility = Visibility.Hidden;
                seasonTextBox.Visibility = Visibility.Hidden;
                seasonLabel.Visibility = Visibility.Hidden;
                episodeLabel.Visibility = Visibility.Hidden;
            }
            else if (typeComboBox.SelectedIndex == 1) // TvSeries
            {
                poster.Visibility = Visibility.Visible;
                overviewTextBox.Visibility = Visibility.Visible;
                findInfo.Visibility = Visibility.Visible;
                posterTextBlock.Visibility = Visibility.Visible;
                nextPosterButton.Visibility = Visibility.Visible;
                prevPosterButton.Visibility = Visibility.Visible;
                releaseLabel.Visibility = Visibility.Visible;

                episodeNameTextBox.Visibility = Visibility.Visible;
                episodeTextBox.Visibility = Visibility.Visible;
                episodeLabel.Visibility = Visibility.Visible;
                seasonTextBox.Visibility = Visibility.Visible;
                seasonLabel.Visibility = Visibility.Visible;
                episodeLabel.Visibility = Visibility.Visible;
            }
            else if (typeComboBox.SelectedIndex == 2) // TheMovie
            {
                poster.Visibility = Visibility.Visible;
                overviewTextBox.Visibility = Visibility.Visible;
                findInfo.Visibility = Visibility.Visible;
                releaseLabel.Visibility = Visibility.Visible;
                posterTextBlock.Visibility = Visibility.Visible;

                episodeNameTextBox.Visibility = Visibility.Hidden;
                episodeTextBox.Visibility = Visibility.Hidden;
                episodeLabel.Visibility = Visibility.Hidden;
                seasonTextBox.Visibility = Visibility.Hidden;
                seasonLabel.Visibility = Visibility.Hidden;
                episodeLabel.Visibility = Visibility.Hidden;
            }
            //if we are in TV or Movie mode, it depends how many artwork files we have
            if (typeComboBox.SelectedIndex == 1 || typeComboBox.SelectedIndex == 2)
            {
                // The movie block above leaves the arrow buttons as they were, and this block
                // decides them for both TV and movie modes: one poster hides the arrows, and two
                // or more show them.
                if (metadata.ContainsKey(MetaDataKeys.POSTERS))
                {
                    List<string> posters = metadata[MetaDataKeys.POSTERS] as List<string>;
                    if (posters.Count > 1)
                    {
                        nextPosterButton.Visibility = Visibility.Visible;
                        prevPosterButton.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        nextPosterButton.Visibility = Visibility.Hidden;
                        prevPosterButton.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    nextPosterButton.Visibility = Visibility.Hidden;
                    prevPosterButton.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// The overlay goes up before the request and stays until updatePanel next hides it.
        /// </summary>
        private void onNext(object sender, RoutedEventArgs e)
        {
            posterOverlay.Visibility = Visibility.Visible;
            convItem.metaManager.nextPoster();
        }

        private void onPrev(object sender, RoutedEventArgs e)
        {
            posterOverlay.Visibility = Visibility.Visible;
            convItem.metaManager.previousPoster();
        }

        /// <summary>
        /// Set only by updatePanel, when both POSTERS and POSTER_INDEX are present; it is true when
        /// the index is -1.
        /// </summary>
        bool haveCustom;

        #region Artwork mouseOver management

        /// <summary>
        /// Exactly one of the two buttons is shown: remove when custom artwork is in use, add
        /// otherwise.
        /// </summary>
        private void Artwork_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (haveCustom) {
                customRemoveButton.Visibility = Visibility.Visible;
                customAddButton.Visibility = Visibility.Hidden;
            }
            else {
                customAddButton.Visibility = Visibility.Visible;
                customRemoveButton.Visibility = Visibility.Hidden;
            }
        }

        private void Artwork_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // This handler sits on the poster's Grid, which also holds the add and remove buttons, so
            // moving onto them does not leave it. The buttons are hidden only when the pointer is
            // outside the image bounds as well.
            if (!VisualTreeHelper.GetDescendantBounds(poster).Contains(e.GetPosition(poster)))
            {
                customRemoveButton.Visibility = Visibility.Hidden;
                customAddButton.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Lets the user pick one .jpg or .png file and passes its path to the item.
        /// </summary>
        private void OnCustomAdd(object sender, System.Windows.RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension
            dlg.Multiselect = false;
            dlg.Filter = "Image files (*.jpg,*.png)|*.jpg;*.png";
            dlg.FilterIndex = 1;

            // Display OpenFileDialog by calling ShowDialog method 
            bool? result = dlg.ShowDialog();

            // ShowDialog returns a nullable bool, so cancelling or closing the dialog gives false
            // or null and skips the add.
            if (result == true)
            {
                customAddButton.Visibility = Visibility.Hidden;


                // The add button is hidden before the call. This handler does not redraw the
                // panel.
                conversionItem.AddCustomArtwork(dlg.FileName);
            }
        }

        private void OnCustomRemove(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only the item is told to drop its custom artwork; the panel itself is not redrawn
            // here.
            conversionItem.RemoveCustomArtwork();
        }

        #endregion
    }
}
