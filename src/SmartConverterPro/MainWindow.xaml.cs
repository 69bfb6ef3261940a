/*
 * Runs the main window of a video converter: a manual batch list that the user fills by dialog or
 * drag and drop, and an automatic queue fed by a folder monitor. Manual items live in listBox and
 * run one after another, with bProcessing set, until onConversionCompleted finds no next item or a
 * cancel. Folder events go through openFile(path, folderId) into a pending list, and a 5-second
 * timer moves ready items into autoConversionItems, which run one at a time through
 * startAutoConversion. Registration is checked once the window is visible. All Console output is
 * redirected to a log file during construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup.Localizer;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using Daldebex.Common;
using Microsoft.Win32;
using ShedConverterLib;
using SmartConverterCommon;
using SmartConverterPro.My_Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Object = System.Object;

namespace SmartConverterPro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// True while a manual batch runs. updateButtons uses it to swap Convert for Cancel, and
        /// clearing the list and closing the window are refused while it is set.
        /// </summary>
        bool bProcessing = false;
        /// <summary>
        /// Set by startAutoConversion and cleared by onAutoConversionCompleted, so only one
        /// automatic conversion runs at a time.
        /// </summary>
        bool IsAutoProcessing = false;
        /// <summary>
        /// Set by the Cancel button and checked in onConversionCompleted to stop the chain to the
        /// next item; onConvert resets it at the start of each batch.
        /// </summary>
        bool bCancelAll = false;
        private bool isRegistered;
        private bool isExpired;
        private bool isDemo;
        private string logfile;
        /// <summary>
        /// Created on first use in openFile(path, folderId), so it can be null. autoTimer_Tick
        /// replaces it on every tick with the items that are still waiting.
        /// </summary>
        private List<ConversionItem>  autoPendingConversionItems;  // will be converted when duration is known!
        /// <summary>
        /// Items accepted for automatic conversion. Element 0 is the one started, and it is removed
        /// when it completes.
        /// </summary>
        List<ConversionItem> autoConversionItems;
        Dictionary<string, ConversionDestination> destinationMap;
        /// <summary>
        /// Maps an id to a poster index held as a string. It is persisted as "key:value" entries in
        /// the default_posters setting.
        /// </summary>
        Dictionary<string, string> defaultPosters;
        /// <summary>
        /// Static so other windows can request a re-match; Window_Activated checks the flag and
        /// clears it.
        /// </summary>
        public static Boolean itemsNeedRefresh = false;
        /// <summary>
        /// Bound to Ctrl+O in the constructor and routed to FileOpenShortcut.
        /// </summary>
        public static RoutedCommand OpenCommand = new RoutedCommand();
        private ActivationForm activationForm;
        private FolderMonitor monitor;

        /// <summary>
        /// Exists only once monitoring has been enabled, either at startup or through the monitor's
        /// enabled event.
        /// </summary>
        private DispatcherTimer autoTimer;
         
        public MainWindow()
        {
            // The handlers are attached before the rest of the setup so later failures reach them.
            // They write through Console, which points at the log file only after the redirection
            // further down.
            this.Dispatcher.UnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(Dispatcher_UnhandledException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            InitializeComponent();
            // Runs first so that initPosters, getLocation and the monitoring_enabled check read
            // settings that have already been migrated.
            updateSettings();
            initPosters();
            
            panelStart.Visibility = System.Windows.Visibility.Visible;
            listBox.Visibility = System.Windows.Visibility.Hidden;
            ScrollViewer.SetVerticalScrollBarVisibility(listBox, ScrollBarVisibility.Visible);

            ConverterInterface.initialise();

            destButtons.init();
            destLabel.Content = getLocation();

            // add open keyboard shortcut
            CommandBinding cb = new CommandBinding(OpenCommand, FileOpenShortcut);
            this.CommandBindings.Add(cb);
            KeyGesture kg = new KeyGesture(Key.O, ModifierKeys.Control);
            InputBinding ib = new InputBinding(OpenCommand, kg);
            this.InputBindings.Add(ib);

            // get the text updated
            updateTriggerText();


            // timer to let us know when we're registered
            DispatcherTimer registered = new DispatcherTimer(TimeSpan.FromMilliseconds(100), DispatcherPriority.Normal, registered_Tick, Application.Current.Dispatcher);
            registered.Start();

            // The log sits in a folder under the user's local application data; the folder is
            // created when it is missing.
            String logloc = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\DaldeBex\SmartConverterPro";
            logfile = logloc + "\\DaldebexLog.txt";
            if (!Directory.Exists(logloc))
            {
                Directory.CreateDirectory(logloc);
            }
            FileInfo fileInfo;
            if (System.IO.File.Exists(logfile))
            {
                fileInfo = new FileInfo(logfile);
                // A log larger than 300000 bytes is deleted at startup. If the delete fails, the
                // old file is kept and appended to.
                if (fileInfo.Length > 300000)
                {
                    try
                    {
                        System.IO.File.Delete(logfile);
                    }
                    catch (Exception ex)
                    {
                        // do nothing
                    }
                }
            }
            // FileShare.ReadWrite lets other programs open the log while this stream holds it.
            // AutoFlush writes each Console.WriteLine out at once, and from here on every Console
            // write in the process goes to this file.
            var fs = new System.IO.FileStream(logfile, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);
            Console.SetOut(new System.IO.StreamWriter(fs) { AutoFlush = true });
            Console.WriteLine("*****************************");
            Console.WriteLine("Starting Smart Converter Pro");
            Console.WriteLine("  Version: {0}", BuildInfo.getFullVersionString());
            Console.WriteLine("  Env Version: {0}", System.Environment.Version);
            try
            {
                // Reads the Release value from the 32-bit registry view of the .NET 4 Full setup
                // key. A missing key or value ends in an exception that is swallowed, so startup
                // continues without that line.
                using (Microsoft.Win32.RegistryKey ndpKey = Microsoft.Win32.RegistryKey.OpenBaseKey(
                Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32).OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
                {
                    int releaseKey = Convert.ToInt32(ndpKey.GetValue("Release"));
                    Console.WriteLine("  Version: " + releaseKey);
                }
            }
            catch (Exception ex)
            {
                // do nothing
            }
            Console.WriteLine("  Windows Version: {0}", BuildInfo.OSVersion());
            Console.WriteLine("*****************************");

            // The update feed URL is set before the update library is initialised; cleanup runs in
            // Window_Closing_1.
            WinSparkle.win_sparkle_set_appcast_url(@"https://cdn.vendor.example/smartconverterpro/windows/scpwupdate.xml");
            WinSparkle.win_sparkle_init();

            autoConversionItems = new List<ConversionItem>();
            monitor = FolderMonitor.GlobalFolderMonitor;
            // Subscribed before monitoring is enabled below, so the first events already reach
            // these handlers.
            monitor.FolderMonitoringAutoConvert += FolderMonitoringAutoConvert;
            monitor.FolderMonitoringEnabled += OnFolderMonitoringEnabled;
            monitor.FolderMonitoringDisabled += OnFolderMonitoringDisabled;
            // With monitoring on at startup, the timer starts before the monitor does, so queued
            // files are picked up within about 5 seconds.
            if (Properties.Settings.Default.monitoring_enabled)
            {
                autoTimer = new DispatcherTimer();
                autoTimer.Interval = new TimeSpan(0,0,0,5); // tick every 5 seconds.
                autoTimer.Tick += autoTimer_Tick;
                autoTimer.Start();
                monitor.EnableMonitoring();
            }
        }

        private void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            // Only logs the message and stack trace; this handler does not stop the process from
            // ending.
            var exception = e.ExceptionObject as Exception;
            Console.WriteLine("!! Unhandled app Exception: \n{0}\n{1}", exception.Message, exception.StackTrace.ToString());
        }

        private void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Only logs. e.Handled is left unset, so the exception keeps propagating after it is
            // written.
            Console.WriteLine("!! Unhandled Exception: \n{0}\n{1}", e.Exception.Message, e.Exception.StackTrace.ToString());
        }

        public void triggerPosters(string seriesID)
        {
            // Only items in the manual list are told; items in the automatic lists are not in
            // listBox and get no call here.
            foreach (ConversionItem item in listBox.Items)
            {
                item.posterReady(seriesID);
            }
        }
        private void OnFolderMonitoringEnabled(object sender, EventArgs eventArgs)
        {
            // Creates the timer lazily with the same 5-second interval the constructor uses, then
            // restarts it.
            if (autoTimer == null)
            {
                autoTimer = new DispatcherTimer();
                autoTimer.Interval = new TimeSpan(0, 0, 0, 5); // tick every 5 seconds.
                autoTimer.Tick += autoTimer_Tick;
            }
            autoTimer.Start();
        }

        private void OnFolderMonitoringDisabled(object sender, EventArgs eventArgs)
        {
            // Stops triage only. Items already pending or queued stay in their lists until the
            // timer runs again.
            autoTimer.Stop();
        }

        /// <summary>
        /// Sorts the pending folder items. For example, pending A is in open error, B is ready with
        /// duration 120 and threshold 60, and C is still opening: A is marked processed and logged,
        /// B moves to autoConversionItems, and C is kept. A ready item whose duration does not
        /// exceed its threshold is neither kept nor queued, so it leaves the pending list without
        /// being marked processed.
        /// </summary>
        void autoTimer_Tick(object sender, EventArgs e)
        {
            // check for any pending items that are ready to convert?
            if (autoPendingConversionItems == null || autoPendingConversionItems.Count == 0)
            {
                return;
            }
            // The items that are still waiting are collected here and replace the pending list
            // after the loop.
            List<ConversionItem> remains = new List<ConversionItem>();
            foreach (ConversionItem item in autoPendingConversionItems)
            {
                // An item that failed to open is marked as processed, logged and dropped from the
                // pending list.
                if (item.getState() == ConversionState.STATE_OPENERROR)
                {
                    // not worth trying to convert this one, remove it!
                    monitor.MarkFileAsProcessed(item.FullFileName, item.AutoFolderID);
                    monitor.MakeANoteInTheLog(item);
                    continue;
                }
                if (item.readyToConvert())
                {
                    // is this long enough to convert?
                    if (item.MovieDuration > item.AutoThreshold)
                    {
                        // defo convert this one! - this presumes anything else will always have a 0 theshold!
                        autoConversionItems.Add(item);
                    }
                }
                else
                {
                    // An item that is not ready and has failed is recorded with the monitor as
                    // processed and noted in the log, and is not kept for another try.
                    if (item.getState() == ConversionState.STATE_ERROR || item.getState() == ConversionState.STATE_OPENERROR)
                    {
                        monitor.MarkFileAsProcessed(item.FullFileName, item.AutoFolderID);
                        monitor.MakeANoteInTheLog(item);
                    }
                    else
                    {
                        // not ready yet, add it back to the pending list and check again later
                        remains.Add(item);
                    }
                }
            }
            autoPendingConversionItems = remains;
            if (autoConversionItems.Count > 0)
            {
                // While an automatic conversion runs, new items just wait in the queue. This
                // return also skips updateButtons for this tick.
                if (IsAutoProcessing)
                {
                    return;
                }
                // Only the head of the queue is started here; later items are started by
                // onAutoConversionCompleted as each one finishes.
                startAutoConversion(autoConversionItems[0]);
            }
               
            updateButtons();
        }
        private void FolderMonitoringAutoConvert(object sender, FolderMonitoringEventArgs folderMonitoringEventArgs)
        {
            // Invoke is synchronous, so the monitor's caller waits until openFile has added the
            // item on the UI thread. That thread is where the lists and the timer are used.
            Application.Current.Dispatcher.Invoke(new FolderMonitorConvertDelegate(gotFolderMonitorEvent), new object[] {folderMonitoringEventArgs.File, folderMonitoringEventArgs.FolderID});
        }
        public delegate void FolderMonitorConvertDelegate(String path, String id);
        private void gotFolderMonitorEvent(String filePath, String folderID)
        {
            openFile(filePath, folderID);
        }
        /// <summary>
        /// Turns a monitored file into a pending automatic item carrying its folder's output
        /// location, code, id and duration threshold. It does not touch listBox, so automatic items
        /// never show in the manual list.
        /// </summary>
        void openFile(string path, string folderId)
        {
            // A file already pending or queued for automatic conversion is not queued again.
            if ((autoPendingConversionItems != null && autoPendingConversionItems.Any(c => c.FullFileName == path)) || autoConversionItems.Any(c => c.FullFileName == path)) { return; }
            string destination = monitor.OutputLocationForFolder(folderId);
            string code = monitor.CodeForFolder(folderId);
            string threshold = monitor.ThresholdForFolder(folderId);
            ConversionItem item = new ConversionItem(path);
            item.IsAutomatic = true;
            item.AutoCode = code;
            item.AutoLocation = destination;
            item.AutoFolderID = folderId;
            int parsedThreshold = 0;
            // If TryParse fails, parsedThreshold is set to 0, so a blank or non-numeric threshold
            // accepts every file with a positive duration.
            Int32.TryParse(threshold, out parsedThreshold);
            item.AutoThreshold = parsedThreshold;
            if (autoPendingConversionItems == null)
            {
                autoPendingConversionItems = new List<ConversionItem>();
            }
            // The item is only queued here; autoTimer_Tick decides later whether it converts.
            autoPendingConversionItems.Add(item);
        }
        void registered_Tick(object sender, EventArgs args)
        {
            // Returning keeps the timer running, so the check waits until the window is on screen.
            if(!this.IsVisible)
            {
                return;
            }
            DispatcherTimer timer = sender as DispatcherTimer;
            // Stopping first makes this a one-shot check even if the dialog below takes a long
            // time.
            timer.Stop();
            verifyRegistration();
            Registration reg = Registration.getInstance();
            reg.LogStartup();
            // The activation dialog is modal, so the rest of this handler waits for it to close.
            if (isExpired || !isRegistered)
            {
                showRegistration();
            }
            updateButtons();
        }

        private void showRegistration()
        {
            // ShowDialog blocks until the form closes; the flags are then read again so any
            // activation made in the form takes effect.
            activationForm = new ActivationForm();
            activationForm.ShowDialog();
            verifyRegistration();
        }

        void verifyRegistration()
        {
            Registration registration = Registration.getInstance();

            // Both flags come from the Registration singleton; every caller of this method
            // refreshes them along with the label and title.
            isExpired = registration.isExpired();
            isRegistered = registration.isRegistered();
            // Worked cases: registered gives true, unregistered and not expired gives true,
            // unregistered and expired gives false. In this window the value is only logged.
            isDemo = isRegistered || !isExpired;

            System.Console.WriteLine("registration: {0}|{1}|{2}", isRegistered, isDemo, isExpired);
            // The label and title change only when the DEMO_CHECK_EXPIRY constant is on. The
            // unregistered branch sets the same text whether or not the trial has expired.
            if (DaldebexConstants.DEMO_CHECK_EXPIRY)
            {
                if (isRegistered)
                {
                    demoModeLabel.Visibility = Visibility.Hidden;
                    this.Title = "Smart Converter Pro";
                }
                else
                {
                    demoModeLabel.Content = String.Format("Demo Mode - 50% only");
                    this.Title = "Smart Converter Pro (Demo Mode)";
                    if (isExpired)
                    {
                        demoModeLabel.Content = String.Format("Demo Mode - 50% only");
                        this.Title = "Smart Converter Pro (Demo Mode)";
                    }
                    demoModeLabel.Visibility = Visibility.Visible;
                }
            }
        } 

        private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Console.WriteLine("Selected --- ");
            
        }

        private void listBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("Down --- ");
        }

        private void File_Click(object sender, RoutedEventArgs e)
        {
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            AboutBox about = new AboutBox();
            about.ShowDialog();
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
               
        }
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowHelp();
        }
        void ShowHelp()
        {
            try
            {
                HelpWindow window = new HelpWindow();
                Uri uri = new Uri(@"http://www.vendor.example/smart-converter-user-guide");
                Console.WriteLine("uri = " + uri.ToString() + " (" + uri.IsFile + ")");
                window.webBrowser.Navigate(uri);
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed - " + ex.ToString());
            }
        }
        private void helpImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ShowHelp();
        }

        private void FileExit_Click(object sender, RoutedEventArgs e)
        {
            // Quit the app.
            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
       
        }


        public void FileOpen_Click(object sender, RoutedEventArgs e)
        {
            OnFileOpen();
        }

        public void FileOpenShortcut(object sender, ExecutedRoutedEventArgs e)
        {
            OnFileOpen();
        }

        public void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            OnFileOpen();

        }
        private void OnFileOpen()
        {
            // Use an OPEN dialog to open one or more source files, if any.
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                foreach(String filename in dialog.FileNames){
                    Console.WriteLine("File Selected = " + filename);
                    openFile(filename);
                }
            }
        }

        public void removeConversion(ConversionItem c)
        {
            // When the last item is removed, the start panel replaces the empty list.
            listBox.Items.Remove(c);

            if (listBox.Items.Count == 0)
            {
                listBox.Visibility = System.Windows.Visibility.Hidden;
                panelStart.Visibility = System.Windows.Visibility.Visible;
            }
            updateButtons();
        }
        /// <summary>
        /// Adds one file to the manual list. The list is shown before the first item is added,
        /// because HasItems is tested before the add.
        /// </summary>
        void openFile(string filename)
        {
            if (!listBox.HasItems)
            {
                listBox.Visibility = System.Windows.Visibility.Visible;
                panelStart.Visibility = System.Windows.Visibility.Hidden;
            }
            listBox.Items.Add(new ConversionItem(filename));
            updateButtons();
        }
        /// <summary>
        /// Sets the buttons for three states: processing shows only Cancel; an empty list shows a
        /// disabled Convert; otherwise Convert shows when any item is ready or opening, and Clear
        /// shows when none is. Convert is enabled only when a destination code is selected.
        /// Activate is always enabled, and Deactivate only when registered.
        /// </summary>
        void updateButtons()
        {
            if (bProcessing)
            {
                btnConvert.IsEnabled = false;
                btnConvert.Visibility = System.Windows.Visibility.Hidden;
                btnCancel.Visibility = System.Windows.Visibility.Visible;
                btnClear.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (listBox.Items.Count == 0)
            {
                btnConvert.IsEnabled = false;
                btnConvert.Visibility = System.Windows.Visibility.Visible;
                btnCancel.Visibility = System.Windows.Visibility.Hidden;
                btnClear.Visibility = System.Windows.Visibility.Hidden;
            }
            else {
                bool bHasReady = false;
                foreach (ConversionItem item in listBox.Items)
                {
                    if (item.getState() == ConversionState.STATE_READY || item.getState() == ConversionState.STATE_OPENING)
                    {
                        bHasReady = true;
                        break;
                    }
                }
                btnCancel.Visibility = System.Windows.Visibility.Hidden;

                if (bHasReady)
                {
                    btnConvert.Visibility = System.Windows.Visibility.Visible;
                    btnConvert.IsEnabled = (destButtons.getDestinationCode() != null);
                    btnClear.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    btnConvert.Visibility = System.Windows.Visibility.Hidden;
                    btnClear.Visibility = System.Windows.Visibility.Visible;
                }

            }
            ToolsActivate.IsEnabled = true;
            ToolsDeactivate.IsEnabled = isRegistered;
        }

        private void setProcessing(bool b)
        {
            // Returns early when the flag is unchanged, so repeated calls do not refresh the
            // buttons again.
            if (bProcessing == b)
            {
                return;
            }
            bProcessing = b;
            
            updateButtons();
        }

        /// <summary>
        /// Starts c, or skips forward when it is not ready. With items [X, Y, Z], where X and Z are
        /// not ready and Y is, startConversion(X) finds index 0, moves to 1 and starts Y. When Y
        /// completes, onConversionCompleted calls startConversion(Z), which moves to 3, at or past
        /// Count, and ends the batch. The recursion goes at most one level per list item.
        /// </summary>
        void startConversion(ConversionItem c)
        {
            if (!c.readyToConvert())
            {
                int i = 0;
                for (i = 0; i < listBox.Items.Count; i++)
                {
                    if (c == listBox.Items[i])
                    {
                        break;
                    }
                }
                // If c is not in the list, i is already Count here, so the next step ends
                // processing.
                i += 1; // nxt item

                if (i >= listBox.Items.Count )
                {
                    setProcessing(false);
                    return;
                }
                else
                {
                    startConversion((ConversionItem) listBox.Items[i]);
                }
                return;
            }
            c.startConversion();
                
            // The list scrolls so the running item is visible.
            listBox.ScrollIntoView(c);

        }

        private void startAutoConversion(ConversionItem c)
        {
            IsAutoProcessing = true;
            if (monitor == null)
            {
                monitor = FolderMonitor.GlobalFolderMonitor;
            }
            // The file is recorded as processed before the conversion starts, not when it
            // finishes.
            monitor.MarkFileAsProcessed(c.FullFileName, c.AutoFolderID);
            // AutoView shows the running automatic item, since that item is not in listBox.
            AutoView.Conversion = c;
            AutoView.Visibility = Visibility.Visible;
            c.startConversion();

        }

 
        /// <summary>
        /// Called when an item finishes. Automatic items go to onAutoConversionCompleted. For
        /// manual items, sound_alert 1 plays after each item and 0 plays once at the end of the
        /// batch. The next item is found by position: with 3 items, finishing index 1 starts index
        /// 2, and finishing index 2 meets i &gt;= Count - 1 and ends the batch.
        /// </summary>
        public void onConversionCompleted(ConversionItem c, bool bCancelled, string error)
        {

            ConversionItem item = c;
            if (item.IsAutomatic)
            {
                onAutoConversionCompleted(item);
                return;
            }

            if (Properties.Settings.Default.sound_alert == 1)
            {
                soundAlert();
            }

            // The original file is sent to the trash only after success and only when the setting
            // is on.
            if (item.getState() == ConversionState.STATE_SUCCESS && Properties.Settings.Default.sendOriginalToTrash)
            {
                item.trashOriginal();
            }

            int i = 0;
            for (i = 0; i < listBox.Items.Count; i++)
            {
                if (item == listBox.Items[i])
                {
                    break;
                }
            }

            // An item missing from the list leaves i equal to Count, which also meets this test
            // and ends the batch.
            if (i >= (listBox.Items.Count - 1))
            {
                setProcessing(false);
                if (Properties.Settings.Default.sound_alert == 0) { 
                    soundAlert();
                }
                return;
            }
            // After a cancel, the batch stops here instead of starting the next item.
            if (!bCancelAll)
            {
                startConversion((ConversionItem)listBox.Items[i + 1]);
                return;
            }
            else
            {
                setProcessing(false);
            }
            
        }

        /**
         * handle the specific behaviours for files that are automatically dealt with.
         */
        private void onAutoConversionCompleted(ConversionItem item)
        {
            // Uses the same success and trash rule as manual items, but plays no sound.
            if (item.getState() == ConversionState.STATE_SUCCESS && Properties.Settings.Default.sendOriginalToTrash)
            {
                item.trashOriginal();
            }
            // move on to the reast.
            autoConversionItems.Remove(item);
            // The flag is cleared before the next start below, and startAutoConversion sets it
            // again.
            IsAutoProcessing = false;
            AutoView.Visibility = Visibility.Hidden;
            monitor.MakeANoteInTheLog(item);

            // A manual batch is left alone; the next queued automatic item starts straight away
            // instead of waiting for the next timer tick.
            if (autoConversionItems.Count > 0)
            {
                startAutoConversion(autoConversionItems[0]);
            }

        }

        private void soundAlert()
        {
            System.Media.SystemSounds.Exclamation.Play();
        }

        /// <summary>
        /// Starts a manual batch from index 0; startConversion skips items that are not ready.
        /// Panels are collapsed only when no batch is running, and the second check stops a double
        /// start.
        /// </summary>
        private void onConvert()
        {
            if (!bProcessing)
            {
                // collapse all of the items!
                foreach (ConversionItem item in listBox.Items)
                {
                    item.panel.CollapsePanel();
                }
            }
            if (bProcessing || listBox.Items.Count == 0)
            {
                return;
            }
            
            bCancelAll = false;
            setProcessing(true);
            startConversion((ConversionItem)listBox.Items[0]);
        }

        internal ConversionDestination getSelectedDestination()
        {
            return destButtons.getDestination();
        }

        internal ConversionDestination getDestinationForCode(string code)
        {
            return destButtons.GetDestinationForCode(code);
        }

        private void setLocation(string path)
        {
            // The chosen folder is saved at once, so it is kept across restarts.
            Properties.Settings.Default.output_folder = path;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Falls back from the saved folder to My Videos and then to the desktop, whenever the
        /// saved path is null or no longer exists.
        /// </summary>
        internal string getLocation()
        {
            string path = Properties.Settings.Default.output_folder;
            if (path == null || !Directory.Exists(path))
            {
                // default path
                path = System.Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);

                if (!Directory.Exists(path))
                {
                    path = System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                }
                Properties.Settings.Default.Save();
            }
            return path;
        }

        internal string getBaseName(string filename)
        {
            return System.IO.Path.GetFileName(filename);
        }
        public delegate void ChangeDelegate(ConversionItem item);
        internal void notifyChangeMain(ConversionItem item)
        {
            listBox.InvalidateVisual();
        }

        /// <summary>
        /// Invoke runs the redraw on the UI thread synchronously, so it can be called from other
        /// threads and returns after listBox is invalidated.
        /// </summary>
        internal void notifyChange(ConversionItem item)
        {
            Application.Current.Dispatcher.Invoke(new ChangeDelegate(notifyChangeMain), new object[] { item });
        }

        private void btnConvert_Click(object sender, RoutedEventArgs e)
        {
            onConvert();
        }

        /// <summary>
        /// Sets the cancel flag first, so the completion of a cancelled item does not chain to the
        /// next one. Only items that are converting or sending are cancelled; the batch then ends
        /// through onConversionCompleted.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            bCancelAll = true;
            foreach (ConversionItem item in listBox.Items)
            {
                if (item.getState() == ConversionState.STATE_CONVERTING ||
                    item.getState() == ConversionState.STATE_SENDING)
                {
                    item.cancelConversion();
                }
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // The list is cleared only when no batch is running; otherwise only the buttons are
            // refreshed.
            if (!bProcessing)
            {
                listBox.Items.Clear();
                listBox.Visibility = System.Windows.Visibility.Hidden;
                panelStart.Visibility = System.Windows.Visibility.Visible;
                listBox.Visibility = System.Windows.Visibility.Hidden;
            }
            updateButtons();
        }
        /// <summary>
        /// Called when the destination choice changes. Each manual item re-evaluates its match, and
        /// then the label and the Convert button are updated.
        /// </summary>
        public void destChanged() {
            // trigger all items to re-evaluate suitibility 
            foreach (ConversionItem item in listBox.Items)
            {
                item.triggerMatch();
            }
            updateTriggerText();
            updateButtons();
        }
        void updateTriggerText()
        {
            // With no destination, a prompt is shown; otherwise the destination's name goes into
            // the label.
            if (destButtons.getDestination() == null)
            {
                txtSelection.Content = "Select a conversion type";
            }
            else {
                txtSelection.Content = String.Format("Convert for {0}", destButtons.getDestination().name);
            }
        }

        private void btnDestination_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult result = dialog.ShowDialog();
            // The folder is saved and the label re-read through getLocation, which applies the
            // same fallback rules.
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // Folder selected!
                setLocation(dialog.SelectedPath);
                destLabel.Content = getLocation();
            }
        }
        /// <summary>
        /// Returns false for an empty or null file name, and also when building or running the
        /// regex throws.
        /// </summary>
        private Boolean badCharsInFileName(string aPath)
        {
            string filename = System.IO.Path.GetFileNameWithoutExtension(aPath);
            if (String.IsNullOrEmpty(filename))
            {
                return false;
            }
            try
            {

                string pattern = @"""<>|:*?/\\";
                Regex r = new Regex(pattern);
                if (r.IsMatch(filename))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // ignore
            }
            return false;
        }

        /// <summary>
        /// Handles only file drop lists. A file that passes the name check and whose extension
        /// AllowedFiles accepts goes to the manual list. A disallowed extension is skipped
        /// silently. A failed name check shows a message once for each such file.
        /// </summary>
        private void Window_Drop(object sender, DragEventArgs e)
        {
            if (e.Data is DataObject && ((DataObject)e.Data).ContainsFileDropList())
            {
                foreach (string file in ((DataObject)e.Data).GetFileDropList())
                {
                    if (!badCharsInFileName(file)) {
                        if (AllowedFiles.CheckExtension(System.IO.Path.GetExtension(file)))
                        {
                            openFile(file);
                        }
                    }
                    else
                    {
                        MessageBox.Show("The file you've added contains one or more characters that aren't allowed in Windows - \" < > | : * ? /\\. Remove any of those characters and try adding the file again.", "Illegal Character In File name");
                    }
                }
            }
        }
        private void Window_DragEnter(Object sender, DragEventArgs e)
        {
            Console.WriteLine("Window Drag Enter");
        }
        private void Window_PreviewDrop(object sender, DragEventArgs e)
        {
            Console.WriteLine("Window Preview Drop");
        }
        private void Window_PreviewDragEnter(object sender, DragEventArgs e)
        {
        }
        private void Window_PreviewDragOver(object sender, DragEventArgs e)
        {
        }

        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Setting e.Cancel keeps the window open while a manual batch runs. The updater
            // cleanup runs only when the close goes ahead.
            if (bProcessing)
            {
                MessageBox.Show("You have a conversion in progress. Please cancel it before quitting", "Conversion in Progress", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                e.Cancel = true;
                return;
            }
            WinSparkle.win_sparkle_cleanup();
        }



        /// <summary>
        /// showRegistration already re-verifies after the dialog; the buttons are then refreshed so
        /// the Deactivate state follows the result.
        /// </summary>
        private void ToolsActivate_Click(object sender, RoutedEventArgs e)
        {
            showRegistration();
            verifyRegistration();
            updateButtons();

        }

        /// <summary>
        /// Deactivation asks the server first and changes local state only when the reply is
        /// exactly "Success". A server-contact error or an exception returns early with a message.
        /// The finally block restores the cursor on every path, but those early returns skip the
        /// updateButtons call at the end.
        /// </summary>
        private void ToolsDeactivate_Click(object sender, RoutedEventArgs e)
        {
            ResourceManager rm = new ResourceManager("SmartConverterPro.Resources.Language", Assembly.GetExecutingAssembly());
            if (!isRegistered)
            {
                MessageBox.Show(rm.GetString("deactivateNotActivated.Text"), rm.GetString("deactivateTitle.Text"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            else
            {
                MessageBoxResult result = MessageBox.Show(rm.GetString("deactivateCheck.Text"), rm.GetString("deactivateTitle.Text"), MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    Registration reg = Registration.getInstance();
                    string ret;
                    try
                    {
                        reg.log("Creating deactivation service");
                        Cursor = Cursors.Wait;
                        reg.log("Calling deactivation service");
                        Daldebex.Common.WebServiceUtil ws = new Daldebex.Common.WebServiceUtil();
                        ret = ws.deactivate(reg.activationProductId(), reg.Customer.EmailAddress, reg.activationDetails());
                        
                        if (ws.getErrorContactingServer())
                        {
                            reg.log(ret);
                            MessageBox.Show(ret);
                            return;
                        }
                        reg.log("Deactivation service returned");

                    }
                    catch (Exception ex)
                    {
                        reg.log("Error With Deactivation", ex);
                        MessageBox.Show(rm.GetString("unableToContactActivationServer.Text"));
                        return;
                    }
                    finally
                    {
                        Cursor = Cursors.Arrow;
                    }

                    // A null or other reply leaves the local activation unchanged and shows the
                    // reply text.
                    if (ret == null || !ret.Equals("Success"))
                    {
                        MessageBox.Show(this, rm.GetString("deactivationFailed.Text") + ": " + ret);
                    }
                    else
                    {
                        // Local deactivation is tried only after the server agrees, and the flags
                        // are refreshed only when it succeeds.
                        if (reg.deactivateProduct())
                        {
                            MessageBox.Show(this, rm.GetString("deactivationCompleted.Text"));
                            verifyRegistration();
                        }
                        else
                        {
                            MessageBox.Show(this, rm.GetString("deactivationFailed.Text") + ": " + reg.getErrorMessage());
                        }

                    }
                }
            }
            updateButtons();
        }

        private void ToolsRevealLog_Click(object sender, RoutedEventArgs e)
        {
            Process fileopener = new Process();
            fileopener.StartInfo.FileName = "explorer.exe";
            // explorer's /select switch opens the log's folder with the file highlighted; the path
            // is quoted to allow spaces.
            fileopener.StartInfo.Arguments = "/select,\"" + logfile + "\"";
            fileopener.Start();
        }

        private void ToolsOptions_Click(object sender, RoutedEventArgs e)
        {
            SettingsWindow settings = new SettingsWindow();
            settings.ShowDialog();
        }
        void rematchConversionItems()
        {
            foreach (ConversionItem item in listBox.Items)
            {
                item.triggerMatch();
            }
        }

        /// <summary>
        /// Another window can set the static itemsNeedRefresh flag; the re-match runs the next time
        /// this window gains focus, and once per setting of the flag.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            if (itemsNeedRefresh)
            {
                rematchConversionItems();
                itemsNeedRefresh = false;
            }
        }

        private void checkUpdate(object sender, RoutedEventArgs e)
        {
            WinSparkle.win_sparkle_check_update_with_ui();
        }

        void updateSettings()
        {
            // Upgrade runs only while the updateSettings flag is set; clearing and saving the flag
            // keeps it from running on later starts.
            if (Properties.Settings.Default.updateSettings)
            {
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.updateSettings = false;
                Properties.Settings.Default.Save();
                Console.WriteLine("Updated settings");
            }
        }
        /// <summary>
        /// Loads poster choices from the default_posters setting, one "key:value" entry each;
        /// "abc:2" gives key "abc" and value "2". Only the first two parts are used. An entry with
        /// no colon or a repeated key throws, because of the index and Add.
        /// </summary>
        void initPosters()
        {
            StringCollection saved = Properties.Settings.Default.default_posters;
            defaultPosters = new Dictionary<string, string>();
            if (saved == null)
            {
                return;
            }
            foreach (String posterData in saved)
            {
                String[] parts = posterData.Split(':');
                defaultPosters.Add(parts[0], parts[1]);
            }
        }
        void saveDefaultPosters()
        {
            // The whole collection is rebuilt from the dictionary and saved, so the stored list
            // always matches defaultPosters.
            StringCollection saved = new StringCollection();
            foreach (KeyValuePair<string, string> kp in defaultPosters)
            {
                saved.Add(kp.Key + ":" + kp.Value);
            }
            Properties.Settings.Default.default_posters = saved;
            Properties.Settings.Default.Save();
        }
        public Dictionary<string, string> getDefaultPosters()
        {
            return defaultPosters;
        }
        /// <summary>
        /// Overwrites any earlier choice for the id and saves at once; setDefaultPoster("abc", 3)
        /// stores "abc:3".
        /// </summary>
        public void setDefaultPoster(string metaID, int index)
        {
            defaultPosters[metaID] = index.ToString();
            saveDefaultPosters();
        }

        private void FMSetup_Click(object sender, RoutedEventArgs e)
        {
            FolderMonitoringSetupWindow monitoringSetupWindow = new FolderMonitoringSetupWindow();
            monitoringSetupWindow.ShowDialog();

        }

        private void FMHistory_Click(object sender, RoutedEventArgs e)
        {
            FolderMonitoringHistoryWindow monitoringHistoryWindow = new FolderMonitoringHistoryWindow();
            monitoringHistoryWindow.ShowDialog();
        }

        private void OnDestinationDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Opens the destination folder through the shell, using the path shown in destLabel.
            Process.Start(destLabel.Content as string);
        }
    }

}
