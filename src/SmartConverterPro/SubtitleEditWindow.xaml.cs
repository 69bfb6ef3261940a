/*
 * A dialog for previewing a Subtitle and adjusting its offset, encoding and language before it is
 * written again. setupList turns each entry into a row of start, end and text strings, with the
 * times shifted by WorkingOffset, and rebuilds the rows whenever the offset or encoding changes.
 * The offset moves in 100 ms steps and stays local until Done copies it to the Subtitle and
 * rewrites WorkingFile. A new encoding re-reads the original file at once, and the language choice
 * is stored on the Subtitle immediately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.Windows.Controls;


namespace SmartConverterPro
{
    /// <summary>
    /// Interaction logic for SubtitleEditWindow.xaml
    /// </summary>
    public partial class SubtitleEditWindow
    {
        private Subtitle editSubtitle;
        ObservableCollection<Dictionary<string, string>> entryList;
        private List<Encoding> encodings;
        /// <summary>
        /// Milliseconds, copied from the Subtitle's OffSet; it is written back only in Done_Click,
        /// so closing the window any other way leaves the Subtitle's offset unchanged.
        /// </summary>
        private long WorkingOffset { get; set; }
        /// <summary>
        /// Seconds for the text box: -1500 ms shows as "-1.5", and 100 ms shows as "0.1".
        /// </summary>
        public string DisplayOffset { get { return (WorkingOffset / 1000.0).ToString(); } }

        public SubtitleEditWindow(Subtitle subtitle)
        {
            InitializeComponent();
            editSubtitle = subtitle;
            WorkingOffset = editSubtitle.OffSet;
            titleLabel.Content = editSubtitle.WorkingFile;
            // entryList must exist before it is bound as the list view's source.
            setupList();
            subListView.ItemsSource = entryList;
            encodings = new List<Encoding>()
            {
                Encoding.UTF8,
                Encoding.GetEncoding(1252),
                Encoding.GetEncoding(1256),
                Encoding.GetEncoding(10004),
                Encoding.GetEncoding(50225),
                Encoding.GetEncoding(10001),
                Encoding.GetEncoding(51932),
                Encoding.GetEncoding(12000),
                Encoding.GetEncoding(936),
                Encoding.GetEncoding(10008),
                Encoding.GetEncoding(10002),
                Encoding.GetEncoding(10005),
                Encoding.GetEncoding(1255),
                Encoding.GetEncoding(10007),
                Encoding.GetEncoding(1251),
                Encoding.GetEncoding(10006),
                Encoding.GetEncoding(1253),
                Encoding.GetEncoding(10081),
                Encoding.GetEncoding(1254)
            };
            // Sorted by display name so the combo box lists encodings alphabetically.
            encodings.Sort((first, second) => first.EncodingName.CompareTo(second.EncodingName));
            encodingComboBox.ItemsSource = encodings;
            encodingComboBox.SelectedItem = editSubtitle.GetEncoding();
            LanguageLookup langLookup = new LanguageLookup();
            List<string> languageList = langLookup.AllNames;
            // "Unknown" at index 0 is the fallback selection when the subtitle's language is null
            // or not a known name.
            languageList.Insert(0, "Unknown");
            languageComboBox.ItemsSource = languageList;
            if (languageList.Contains(editSubtitle.Language))
            {
                languageComboBox.SelectedItem = editSubtitle.Language;
            }
            else
            {
                languageComboBox.SelectedIndex = 0;
            }
            OffsetTextBox.UpdateLayout();
        }

        private void setupList()
        {
            entryList = new ObservableCollection<Dictionary<string, string>>();
            // Builds a fresh collection on every call. The entries are not changed, because the
            // offset only shifts the displayed strings.
            foreach (SubtitleEntry entry in editSubtitle.Entries)
            {
                entryList.Add(new Dictionary<string, string>()
                {
                    { "start", entry.StartTimeString(WorkingOffset) },
                    { "end", entry.EndTimeString(WorkingOffset) },
                    { "subtitle", entry.Subtitle }
                });
            }
        }
        
        private void Done_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Commits the offset before writing. The WorkingFile from an earlier write is passed
            // back, so that file is overwritten.
            editSubtitle.OffSet = WorkingOffset;
            editSubtitle.writeSubtitle(editSubtitle.WorkingFile);
            Close();
        }

        private void encodingComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Encoding selectedEncoding = encodingComboBox.SelectedItem as Encoding;
            if(selectedEncoding == null)
            {
                return;
            }
            entryList.Clear();
            // The result is ignored; a failed reparse leaves Entries as an empty list, so the view
            // simply shows no rows.
            editSubtitle.ReparseFile(selectedEncoding);
            setupList();
            // Rebound because setupList replaced the collection, and the old one is no longer
            // filled.
            subListView.ItemsSource = entryList;
        }

        private void offsetChanged()
        {
            setupList();
            subListView.ItemsSource = entryList;
        }

        private void LanguageComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Becomes null if nothing is selected.
            editSubtitle.Language = languageComboBox.SelectedItem as string;
        }

        private void OnOffsetPlus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // One click moves the offset by 100 ms, which the text box shows as 0.1 seconds.
            WorkingOffset += 100;
            OffsetTextBox.Text = DisplayOffset;
            offsetChanged();
        }

        private void OnOffsetMinus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WorkingOffset -= 100;
            OffsetTextBox.Text = DisplayOffset;
            offsetChanged();
        }
    }
}
