/*
 * Shows folder-monitoring history saved as JSON in the application settings, and lets the user
 * double-click an entry to reveal its output file in Explorer. The constructor deserializes the
 * setting into a collection of string dictionaries and binds it to the list view. The double-click
 * handler maps the list view's selected index back into that same collection.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SmartConverterPro
{
    /// <summary>
    /// Interaction logic for FolderMonitoringHistoryWindow.xaml
    /// </summary>
    public partial class FolderMonitoringHistoryWindow : Window
    {
        /// <summary>
        /// Each entry maps field names to string values; the double-click handler reads its
        /// "finalFile" key.
        /// </summary>
        ObservableCollection<Dictionary<string, string>> theLog;
        public FolderMonitoringHistoryWindow()
        {
            InitializeComponent();

            theLog = JsonConvert.DeserializeObject<ObservableCollection<Dictionary<string, string>>>(Properties.Settings.Default.monitor_history);

            historyListView.ItemsSource = theLog;
        }


        private void ListView_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            int theSelectedIndex = this.historyListView.SelectedIndex;

            // SelectedIndex is -1 when nothing is selected, so such clicks return here.
            if (theSelectedIndex < 0 || theSelectedIndex >= theLog.Count)
                return;

            var item = theLog[theSelectedIndex];
            if (item != null)
            {
                string path = item["finalFile"];
                if (File.Exists(path) == true)
                {
                    ProcessStartInfo pi = new ProcessStartInfo();
                    pi.FileName = "explorer.exe";
                    // "/select," opens the containing folder with the file highlighted; the quotes
                    // keep paths with spaces as one argument.
                    pi.Arguments = "/select,\"" + path + "\"";
                    Process p = new Process();
                    p.StartInfo = pi;
                    p.Start();
                }
                else
                {
                    // Reached when the recorded path no longer points to an existing file.
                    MessageBox.Show("Cannot open. File no longer exists!");
                }
            }
        }
    }
}
