using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json;
using ShedConverterLib;
using SmartConverterPro.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Shapes;

namespace SmartConverterPro
{
    /// <summary>
    /// Interaction logic for FolderMonitoringSetupWindow.xaml
    /// </summary>
    public partial class FolderMonitoringSetupWindow : Window
    {
        /// <summary>
        /// Rows shown in the list; each is a folder record with keys path, destination, folderID,
        /// threshold and conversion. It is replaced, not updated, after every add or remove, so the
        /// ItemsSource is reassigned each time.
        /// </summary>
        private ObservableCollection<Dictionary<string, string>> monitoredFolders;

        public FolderMonitoringSetupWindow()
        {
            InitializeComponent();

            // add all output types to combo box
            for (int i = 0; i < ConverterInterface.destinationCount(); i++) { conversionComboBox.Items.Add( ConverterInterface.destinationNameFor( ConverterInterface.destinationAt(i) ) ); }
            // The last destination in the converter's list is dropped, so combo index i maps
            // straight to ConverterInterface.destinationAt(i) in AddFolderButton_Click; reordering
            // or filtering the items would break that mapping.
            conversionComboBox.Items.RemoveAt(conversionComboBox.Items.Count - 1);  // we don't want ALL.
            conversionComboBox.SelectedIndex = 0;

            // create an observable list of monitored folders and set it to the listview
            monitoredFolders = JsonConvert.DeserializeObject<ObservableCollection<Dictionary<string, string>>>(Properties.Settings.Default.monitor_folders);
            // An empty or missing monitor_folders setting deserializes to null; an empty
            // collection keeps folderIsValid's loop from throwing.
            if (monitoredFolders == null) { monitoredFolders = new ObservableCollection<Dictionary<string, string>>(); }
            FolderListView.ItemsSource = monitoredFolders;

            // Set status of enable checkbox and show/hide
            EnableCheckBox.IsChecked = Properties.Settings.Default.monitoring_enabled;
            // The controls start in step with the saved flag, because setting IsChecked above may
            // not raise Checked or Unchecked when the value matches the default.
            FolderListView.IsEnabled   = Properties.Settings.Default.monitoring_enabled;
            RemoveButton.IsEnabled     = Properties.Settings.Default.monitoring_enabled;
            NewFolderGroupBox.IsEnabled= Properties.Settings.Default.monitoring_enabled;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ChooseMonitorFolder_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();

            dialog.Title = "Choose folder to Monitor";
            dialog.IsFolderPicker = true;

            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                // Check to see if that's the same as the destination. Source and Dest cannot be the same
                if (dialog.FileName.Equals(DestinationTextBox.Text))
                {
                    MessageBox.Show(this, "The source and destination folders must be different.", "Cannot Add Folder");
                    return;
                }

                // check to see if it's already used as a destination
                bool found = false;
                // Rejects a folder that is already some entry's destination, so converted output
                // is not picked up again as new input.
                foreach (Dictionary<string, string> D in monitoredFolders)
                {
                    // Comparison is exact and case-sensitive; a trailing slash or different casing
                    // passes as a different folder.
                    if (dialog.FileName.Equals(D["destination"])) { found = true; }
                }

                // check to see if it's a root folder - can't monitor the root folder otherwise we'll never see anything!
                // check to see if it's in windows - no don't monitor the windows folder!
                // check to see if it's in system folder. apparently C:\Windows and C:\Windows\System32 are different
                if (this.folderIsValid(dialog.FileName) && !found)
                {
                    MonitorTextBox.Text = dialog.FileName;
                }
                else
                {
                    MessageBox.Show(this, "Folder cannot be root, Windows, System, or a sub folder of an already monitored folder", "Cannot Add Folder");
                }
            }
        }

        private void ChooseDestinationFolder_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();

            dialog.Title = "Choose folder to Monitor";
            dialog.IsFolderPicker = true;

            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                // Check to see if that's the same as the monitored folder. Source and Dest cannot be the same
                if (dialog.FileName.Equals(MonitorTextBox.Text))
                {
                    MessageBox.Show(this, "The source and destination folders must be different.", "Cannot Add Folder");
                    return;
                }

                // check to see if it's a root folder - can't monitor the root folder otherwise we'll never see anything!
                // check to see if it's in windows - no don't monitor the windows folder!
                // check to see if it's in system folder. apparently C:\Windows and C:\Windows\System32 are different
                if (this.folderIsValid(dialog.FileName))
                {
                    DestinationTextBox.Text = dialog.FileName;
                }
                else
                {
                    MessageBox.Show(this, "Folder cannot be root, Windows, System, or a sub folder of an already monitored folder", "Cannot Add Folder");
                }
            }
        }

        /// <summary>
        /// Does nothing until both folders are chosen; the threshold text goes to AddFolder as is.
        /// </summary>
        private void AddFolderButton_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(MonitorTextBox.Text) || String.IsNullOrEmpty(DestinationTextBox.Text)) { return; }
            // get conversion type code
            string conversion = ConverterInterface.destinationAt(conversionComboBox.SelectedIndex);

            // add the folder to the monitorlist
            FolderMonitor.GlobalFolderMonitor.AddFolder(MonitorTextBox.Text, DestinationTextBox.Text, conversion, ThresholdTextbox.Text, ConvertExistingCheckbox.IsChecked.Value);
            // Rebuilt from the monitor's own list so the view shows the folderID assigned there,
            // which RemoveButton_Click needs later.
            monitoredFolders = new ObservableCollection<Dictionary<string, string>>(FolderMonitor.GlobalFolderMonitor.FolderList);
            FolderListView.ItemsSource = monitoredFolders;

            // clear input
            MonitorTextBox.Text = "";
            DestinationTextBox.Text = "";
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            if (FolderListView.SelectedItem == null) { return; }

            // remove the folder from the monitor list
            FolderMonitor.GlobalFolderMonitor.RemoveFolderWithID(monitoredFolders[FolderListView.SelectedIndex]["folderID"]);

            // Reloads from settings, which RemoveFolderWithID has just written, so the view
            // matches the saved state.
            monitoredFolders = JsonConvert.DeserializeObject<ObservableCollection<Dictionary<string, string>>>(Settings.Default.monitor_folders);
            FolderListView.ItemsSource = monitoredFolders;
        }


        /// <summary>
        /// True only if the path is not a drive root, not inside Windows or System, and not
        /// equal to or under a folder already in the list.
        /// </summary>
        private bool folderIsValid(string folderPath)
        {
            string windows_folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows);
            string system_folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
            string root_folder = System.IO.Path.GetPathRoot(folderPath);

            if ( root_folder.Equals(folderPath)) { return false; }
            if ( windows_folder.Equals(folderPath) || folderIsSubfolder(windows_folder, folderPath) ) { return false; }
            if ( system_folder.Equals(folderPath) || folderIsSubfolder(system_folder, folderPath) ) { return false; }

            foreach (Dictionary<string, string> D in monitoredFolders)
            {
                if (folderIsSubfolder(D["path"], folderPath)) { return false; }
                if (folderPath.Equals(D["path"])) { return false; }
            }

            return true;
        }

        /// <summary>
        /// Compares whole folder names, e.g. C:\Videos\New is a subfolder of C:\Videos but
        /// C:\Videos New is not.
        /// </summary>
        private bool folderIsSubfolder(string basePath, string testPath)
        {
            return testPath.StartsWith(basePath + System.IO.Path.DirectorySeparatorChar);
        }

        private void EnableCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // save the monitoring enabled state
            Settings.Default.monitoring_enabled = true;
            // Saved before the monitor is told, so the flag persists even if enabling throws.
            Settings.Default.Save();

            // inform the monitor
            FolderMonitor.GlobalFolderMonitor.EnableMonitoring();

            // enable the UI
            FolderListView.IsEnabled = true;
            RemoveButton.IsEnabled = true;
            NewFolderGroupBox.IsEnabled = true;
        }

        private void EnableCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // save the monitoring enabled state
            Settings.Default.monitoring_enabled = false;
            Settings.Default.Save();

            // inform the monitor
            FolderMonitor.GlobalFolderMonitor.DisableMonitoring();

            // disable UI
            FolderListView.IsEnabled = false;
            RemoveButton.IsEnabled = false;
            NewFolderGroupBox.IsEnabled = false;
        }
    }

    // Converter for Destination Codes
    public class ConversionDestinationConverter : IValueConverter
    {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value != null)
                {
                    // The bound value is the stored conversion code, turned into its display name
                    // for the column.
                    string key = (string)value;
                    return ConverterInterface.destinationNameFor(key);
                }
                return null;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
    }
}
