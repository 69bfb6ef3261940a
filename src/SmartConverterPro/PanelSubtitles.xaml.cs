/*
 * Shows a conversion item's subtitles in two lists: internal tracks, taken from file index 0, each
 * with a tick and a language choice, and tracks of the item's other files, each with a tick and a
 * description. updatePanel reads both lists from the item and adjusts labels, margins and the drop
 * hint. updateConversion writes the ticks and languages back to the item. Dropped files are handed
 * to the item as subtitle files.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace SmartConverterPro
{
    /// <summary>
    /// Interaction logic for PanelSubtitles.xaml
    /// </summary>
    public partial class PanelSubtitles : UserControl
    {
        private ConversionItem convItem;
        /// <summary>
        /// Built only on an updatePanel call that finds it empty, so later refreshes keep the
        /// user's ticks and language choices.
        /// </summary>
        private List<Dictionary<string, object>> internalSubTrackList;
        /// <summary>
        /// Cleared and refilled on every updatePanel; being observable, the bound list box follows
        /// these changes without ItemsSource being set again.
        /// </summary>
        ObservableCollection<Dictionary<string, object>> externalSubTrackList;

        public ConversionItem conversionItem { get { return convItem; } set { convItem = value; } }

        public PanelSubtitles()
        {
            InitializeComponent();

            internalSubTrackList = new List<Dictionary<string, object>>();
            externalSubTrackList = new ObservableCollection<Dictionary<string, object>>();
            ExternalSubtitleListBox.ItemsSource = externalSubTrackList;
        }
        public void updatePanel()
        {
            // Until conversionItem is set there is nothing to read; ConversionPanel sets it right
            // after construction.
            if (convItem == null)
            {
                return;
            }

            // Internal Subtitles
            if (internalSubTrackList.Count == 0)
            {
                for (int i = 0; i < convItem.subtitleCount(); i++)
                {
                    string subtitleCode = convItem.SubtitleLanguageCode(i);
                    LanguageLookup lang = new LanguageLookup();
                    string langEntry = lang.FindName(subtitleCode);
                    // A code with no known name shows as Unknown, which is also put first among
                    // the options so the selection is always one of them.
                    if (string.IsNullOrEmpty(langEntry)) langEntry = "Unknown";
                    List<string> languageList = lang.AllNames;
                    languageList.Insert(0, "Unknown");
                    // The list box binds each row by key: selection is the chosen language name,
                    // checked the tick, options the choices.
                    var track = new Dictionary<string, object>();
                    track.Add("selection", langEntry);
                    track.Add("checked", true);
                    track.Add("options", languageList);

                    // add it to the list
                    internalSubTrackList.Add(track);
                }
                // A plain List does not report changes, so it is bound only after all rows are
                // added.
                InternalSubListBox.ItemsSource = internalSubTrackList;
            }


			// External Subtitles
            externalSubTrackList.Clear();
            // File 0 holds the internal tracks, so only f > 0 adds rows; with three files, every
            // track of files 1 and 2 is listed.
            for (int f = 0; f < convItem.FileCount(); f++)
            {
                for (int i = 0; i < convItem.subtitleCount(f); i++)
                {
                    if (f > 0)
                    {
                        string longDescription = convItem.GetSubtitleDescription(TrackIndex.Make(f, i));
                        Subtitle s = convItem.GetSubtitle(TrackIndex.Make(f, i));
                        Dictionary<string, object> track = new Dictionary<string, object>
                        {
                            ["subtitle"] = s,
                            ["index"] = TrackIndex.Make(f, i),
                        };
                        // The row's index key is what updateConversion uses to set the skip flag.
                        externalSubTrackList.Add(new Dictionary<string, object>
                            {
                                ["description"] = longDescription,
                                ["checked"] = true,
                                ["track"] = track,
                                ["index"] = TrackIndex.Make(f, i),
                            });
                    }
                }
            }
      
            
            // The drop hint shows only when both lists are empty.
            if (internalSubTrackList.Count == 0 && externalSubTrackList.Count == 0)
            {
                dropImage.Visibility = Visibility.Visible;
                dropLabel.Visibility = Visibility.Visible;
            } 

            // With internal tracks present, both section labels show and the drop hint moves to
            // the right.
            if (internalSubTrackList.Count > 0)
            {
                internalLabel.Visibility = Visibility.Visible;
                externalLabel.Visibility = Visibility.Visible;
                topLabel.Content = "Selected Subtitles will be included in conversion";
                dropImage.Margin = new Thickness(312, dropImage.Margin.Top, dropImage.Margin.Right, dropImage.Margin.Bottom);
                dropLabel.Margin = new Thickness(240, dropLabel.Margin.Top, dropLabel.Margin.Right, dropLabel.Margin.Bottom);

            }

            if (externalSubTrackList.Count > 0)
            {
                topLabel.Content = "Selected Subtitles will be included in conversion";
                externalLabel.Visibility = Visibility.Visible;
               

                // With no internal tracks, the external label and list take the internal ones'
                // position.
                if (internalSubTrackList.Count == 0)
                {
                    externalLabel.Margin = internalLabel.Margin;
                    ExternalSubtitleListBox.Margin = InternalSubListBox.Margin;

                }

                // Hidden once external tracks exist.
                dropImage.Visibility = Visibility.Hidden;
                dropLabel.Visibility = Visibility.Hidden;

            }

        }

        /// <summary>
        /// Hands the ticks and the internal tracks' languages to the item before it converts; a
        /// panel never opened has no rows and changes nothing.
        /// </summary>
        public void updateConversion()
        {
            // Row i is track i of file 0, the same order updatePanel read them in; an unticked row
            // becomes a skipped track.
            for (int i = 0; i < internalSubTrackList.Count; i++)
            {
                convItem.SetSkipSubtitle(TrackIndex.Make(0, i), !(bool)internalSubTrackList[i]["checked"]);
                convItem.SetSubtitleLanguage((string)internalSubTrackList[i]["selection"], TrackIndex.Make(0, i));
            }
            // External rows pass only their tick; their language is set through the edit dialog.
            foreach (var track in externalSubTrackList)
            {
                convItem.SetSkipSubtitle((TrackIndex)track["index"], !(bool)track["checked"]);
            }
        }

        public void AddExternalSubtitle(string subPath)
        {
            // The panel is not refreshed here; a later updatePanel lists the new file's tracks.
            convItem.AddSubtitleFile(subPath);
        }

        /// <summary>
        /// Handled here, so the main window does not take the dropped files as new items.
        /// </summary>
        private void OnSubtitleDrop(object sender, DragEventArgs e)
        {
            // Drops without files are ignored but still marked handled below.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                foreach (string file in (string[])e.Data.GetData(DataFormats.FileDrop))
                {
                    AddExternalSubtitle(file);
                }
            }
            e.Handled = true;
        }

        private void OnInternalSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (var track in internalSubTrackList)
            {
                // Do nothing
            }
        }

        private void OnInternalTrackUnchecked(object sender, RoutedEventArgs e)
        {
            foreach (var track in internalSubTrackList)
            {
            }
        }

        private void OnInternalTrackChecked(object sender, RoutedEventArgs e)
        {
            foreach (var track in internalSubTrackList)
            {
            }
        }

        private void OnExternalEdit_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            Dictionary<string, dynamic> di = b.DataContext as Dictionary<string, dynamic>;
            Subtitle s = di["subtitle"];
            SubtitleEditWindow se = new SubtitleEditWindow(s);
            // ShowDialog blocks until the dialog closes, so the language read next is whatever the
            // dialog left on the subtitle.
            se.ShowDialog();   
            convItem.SetSubtitleLanguage(s.Language, di["index"]);
            // Rebuilds the external rows from the item.
            updatePanel();

		}
	}
}
