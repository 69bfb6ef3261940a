/*
 * Shows the saved application settings in a dialog and writes them back when OK is pressed. The
 * constructor fills the controls once through loadSettings; updateSettings copies them back, turns
 * the AC3 and DTS combo box indexes into sets of boolean flags, and saves. The auto-add folder is
 * handled differently: choosing one with onChangeAutoLocation saves it at once, and loadSettings
 * may store the default folder as soon as the window opens. Languages come from LanguageLookup and
 * are wrapped in LanguageItem, so the combo box shows names while each entry keeps its code.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using SmartConverterPro.Properties;
namespace SmartConverterPro
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Created once in the constructor. It fills the language list and, on save, converts the
        /// selected code with FindISO6391Code.
        /// </summary>
        LanguageLookup languageLookup;

        public SettingsWindow()
        {
            // Must run before loadSettings, which writes into the named controls that this call
            // creates.
            InitializeComponent();
            languageLookup = new LanguageLookup();
            loadSettings();
        }

        private void loadSettings()
        {
            autoAdd.IsChecked = Settings.Default.addToitunes;
            // Three cases: the standard folder is missing and no location is saved, so the
            // checkbox is disabled; the folder exists and no location is saved, so it becomes the
            // saved location; a location is already saved, so the label shows it without checking
            // that it exists.
            if (!Directory.Exists(System.Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) +
                @"\iTunes\iTunes Media\Automatically Add To iTunes") && string.IsNullOrEmpty(Settings.Default.autoLocation))
                //if the folder doesn't exist, and we didn't pick one previously, disable the checkbox
            {
                autoAdd.IsEnabled = false;
                autoLocationLabel.Content = "Could not location the Automatically add to iTunes folder.";
            }
            else
            {
                if (Directory.Exists(System.Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) +
                    @"\iTunes\iTunes Media\Automatically Add To iTunes") && string.IsNullOrEmpty(Settings.Default.autoLocation))
                {
                    //if it exists, update the settings
                    Settings.Default.autoLocation = System.Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) +
                    @"\iTunes\iTunes Media\Automatically Add To iTunes";
                    // This is saved immediately, so the default location stays stored even if the
                    // dialog is then cancelled.
                    Settings.Default.Save();
                }

                autoLocationLabel.Content = Settings.Default.autoLocation;
            }

            // sound_alert uses 0 for a sound at the end, 1 for a sound for each item and 2 for no
            // sound. Any other value leaves the radio buttons as the markup sets them.
            if (Settings.Default.sound_alert == 2)
            {
                noSound_radio.IsChecked = true;
            }
            if (Settings.Default.sound_alert == 1)
            {
                soundForEach_Radio.IsChecked = true;
            }
            if (Settings.Default.sound_alert == 0)
            {
                soundEnd_Radio.IsChecked = true;
            }

            trashOriginal.IsChecked = Settings.Default.sendOriginalToTrash;
            preserveFileTimes.IsChecked = Settings.Default.preserveFileTimes;
            outputToSource.IsChecked = Settings.Default.outputSourceFolder;
            forceAVCHD.IsChecked = Settings.Default.avchd_force;
            multiCore.IsChecked = Settings.Default.useMultiCore;
            appendPreset.IsChecked = Settings.Default.appendDestType;
            metadataCheckBox.IsChecked = Settings.Default.doMetadata;
            PreserveAacCheckBox.IsChecked = Settings.Default.aac_passthrough;
            squarePostersCheckBox.IsChecked = Settings.Default.squareTVPosters;
            // The raw indexes are stored. updateSettings shows which flags each index stands for.
            ac3ComboBox.SelectedIndex = Settings.Default.ac3_selection;
            dtsComboBox.SelectedIndex = Settings.Default.dts_selection;

            string selectedLanguageName = Settings.Default.metadataLanguage;
            // Clearing first leaves only LanguageItem objects in the list, which updateSettings
            // casts SelectedItem to.
            languageComboBox.Items.Clear();
            foreach (string name in languageLookup.AllNames)
            {
                string code = languageLookup.FindCode(name);
                // Languages with no name or no code are skipped. The saved selection is matched by
                // exact name, so if no name matches, no item is selected.
                if (!String.IsNullOrEmpty(name) && !String.IsNullOrEmpty(code)) { 
                    LanguageItem item = new LanguageItem(name, languageLookup.FindCode(name)); //create a LanguageItem from this language/code pair
                    languageComboBox.Items.Add(item); //load it to the ComboBox list
                    if (name.Equals(selectedLanguageName))
                        languageComboBox.SelectedItem = item; //mark it as the selected value if necessary
                }
            }
            }

        /* Called when OK button is pressed, or preset is changed, and updates program settings. */
        private void updateSettings()
        {
            // The (bool) casts expect each checkbox to hold true or false, not null.
            Settings.Default.addToitunes = (bool)autoAdd.IsChecked;
            Settings.Default.sendOriginalToTrash = (bool)trashOriginal.IsChecked;
            Settings.Default.preserveFileTimes = (bool)preserveFileTimes.IsChecked;
            Settings.Default.outputSourceFolder = (bool)outputToSource.IsChecked;
            // The radio buttons share a group, so only one of them sets sound_alert.
            if ((bool)noSound_radio.IsChecked)
            {
                Settings.Default.sound_alert = 2;
            }
            if ((bool)soundForEach_Radio.IsChecked)
            {
                Settings.Default.sound_alert = 1;
            }
            if ((bool)soundEnd_Radio.IsChecked)
            {
                Settings.Default.sound_alert = 0;
            }
            Settings.Default.avchd_force = (bool)forceAVCHD.IsChecked;
            Settings.Default.useMultiCore = (bool)multiCore.IsChecked;
            Settings.Default.appendDestType = (bool)appendPreset.IsChecked;
            Settings.Default.doMetadata = (bool)metadataCheckBox.IsChecked;
            LanguageItem selectedItem = (LanguageItem)languageComboBox.SelectedItem;
            // The display name is stored so loadSettings can reselect the item. The code is stored
            // separately in its ISO 639-1 form.
            Settings.Default.metadataLanguage = selectedItem.LanguageName;
            Settings.Default.metadataCode = languageLookup.FindISO6391Code(selectedItem.LanguageCode);

            Settings.Default.aac_passthrough = (bool)PreserveAacCheckBox.IsChecked;
            Settings.Default.squareTVPosters = (bool)squarePostersCheckBox.IsChecked;
            Settings.Default.ac3_selection = ac3ComboBox.SelectedIndex;
            // Index 0 clears all three flags, 1 sets passthrough only, 2 sets passthrough and
            // both, and 3 sets aacSurround only. For example, index 2 gives ac3_passthrough true,
            // ac3_both true and ac3_aacSurround false. An index outside 0–3 still goes into
            // ac3_selection but leaves the flags unchanged.
            if (ac3ComboBox.SelectedIndex == 0)
            {
                Settings.Default.ac3_passthrough = false;
                Settings.Default.ac3_both = false;
                Settings.Default.ac3_aacSurround = false;
            }
            else if (ac3ComboBox.SelectedIndex == 1)
            {
                Settings.Default.ac3_passthrough = true;
                Settings.Default.ac3_aacSurround = false;
                Settings.Default.ac3_both = false;
            }
            else if (ac3ComboBox.SelectedIndex == 2)
            {
                Settings.Default.ac3_passthrough = true;
                Settings.Default.ac3_both = true;
                Settings.Default.ac3_aacSurround = false;
            }
            else if (ac3ComboBox.SelectedIndex == 3)
            {
                Settings.Default.ac3_passthrough = false;
                Settings.Default.ac3_both = false;
                Settings.Default.ac3_aacSurround = true;
            }

            Settings.Default.dts_selection = dtsComboBox.SelectedIndex;
            // Index 0 clears both flags, 1 sets dts_aacSurround and 2 sets dts_ac3, so at most one
            // of them is true.
            if (dtsComboBox.SelectedIndex == 0)
            {
                Settings.Default.dts_aacSurround = false;
                Settings.Default.dts_ac3 = false;
            }
            else if (dtsComboBox.SelectedIndex == 1)
            {
                Settings.Default.dts_aacSurround = true;
                Settings.Default.dts_ac3 = false;
            }
            else if (dtsComboBox.SelectedIndex == 2)
            {
                Settings.Default.dts_aacSurround = false;
                Settings.Default.dts_ac3 = true;
            }

            // A single Save writes every value assigned above.
            Settings.Default.Save();
        }

        /* Cancel button - Close without saving. */
        private void cancel_button_Click(object sender, RoutedEventArgs e)
        {
            // Edits to the controls are dropped, but a folder already chosen through
            // onChangeAutoLocation stays saved.
            this.Close();
        }

        /* OK button - Close window and save.*/
        private void OK_button_Click(object sender, RoutedEventArgs e)
        {
            updateSettings();
            // Set only on OK, after the settings have been saved, so a cancel does not raise the
            // flag.
            MainWindow.itemsNeedRefresh = true;
            this.Close();
        }

        /* Disables options if checkboxes are selected and folders don't exist. */
        private void autoAdd_Checked(object sender, RoutedEventArgs e)
        {
            // Tests the folder chosen with Change... when there is one, else the default My Music folder.
            if (!(Directory.Exists(!string.IsNullOrEmpty(Settings.Default.autoLocation) ? Settings.Default.autoLocation : System.Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) +
                @"\iTunes\iTunes Media\Automatically Add To iTunes")))
            {
                // The checkbox stays disabled until onChangeAutoLocation picks a folder. Setting
                // IsChecked to false fires Unchecked, not this handler again.
                autoAdd.IsChecked = false;
                autoAdd.IsEnabled = false;
            }
        }

        private void tabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 1 is the advanced tab, which gets a shorter window. Every other tab uses 660.
            if (tabControl1.SelectedIndex == 1) { //advanced
                this.Height = 600.0;
            } else
            {
                this.Height = 660.0;
            }
        }

        private void onChangeAutoLocation(object sender, RoutedEventArgs e)
        {
            // This uses the Windows Forms folder picker. If the user cancels, nothing changes, and
            // the dialog is disposed either way.
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult result = fbd.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                Settings.Default.autoLocation = fbd.SelectedPath;
                Settings.Default.Save();
                // Only the label and the checkbox change, so unsaved edits made in this dialog are kept.
                autoLocationLabel.Content = Settings.Default.autoLocation;
                // Only enables the checkbox that loadSettings or autoAdd_Checked disabled. Ticking
                // it is left to the user.
                autoAdd.IsEnabled = true;
            }
            fbd.Dispose();
        }

        /// <summary>
        /// Pairs a language name with its code. ToString returns the name, which is what the combo
        /// box shows.
        /// </summary>
        private class LanguageItem
        {
            public string LanguageName;
            public string LanguageCode;

            public LanguageItem(string name, string code)
            {
                LanguageName = name;
                LanguageCode = code;
            }

            public override string ToString()
            {
                return LanguageName;
            }
        }
    }
}
