/*
 * Tests FolderMonitor against a temporary folder tree. Each test writes files under a fresh root
 * with a sub folder, and it records every FolderMonitoringAutoConvert event raised. Most tests use
 * the shared GlobalFolderMonitor. Others build a private instance through the non-public
 * constructor, after writing a saved folder list into settings, to see how saved folders behave
 * when monitoring starts. The constructor subscribes the handler. Dispose unsubscribes it, removes
 * the folders this test added that are still listed, restores and saves the three monitor
 * settings, then deletes the root. The "Settings" collection keeps these tests from running in
 * parallel with other classes that change the same settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using SmartConverterPro.Properties;
using Xunit;

namespace SmartConverterPro.Tests
{
    [Collection("Settings")]
    public class FolderMonitorTests : IDisposable
    {
        private readonly FolderMonitor monitor = FolderMonitor.GlobalFolderMonitor;
        /// <summary>
        /// Captured at construction so Dispose can put back whatever a test wrote into the monitor
        /// settings.
        /// </summary>
        private readonly string folders = Settings.Default.monitor_folders;
        private readonly string handled = Settings.Default.monitor_handled;
        private readonly string history = Settings.Default.monitor_history;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own root and never sees
        /// another test's files.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "monitor-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// IDs this test gave to folders on the shared monitor; Dispose removes the ones still
        /// listed.
        /// </summary>
        private readonly List<string> added = new List<string>();
        private readonly List<FolderMonitoringEventArgs> events = new List<FolderMonitoringEventArgs>();
        /// <summary>
        /// Events may arrive on watcher threads, so the events list is locked, and this signal lets
        /// a test block until the first event arrives.
        /// </summary>
        private readonly AutoResetEvent raised = new AutoResetEvent(false);

        public FolderMonitorTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            monitor.FolderMonitoringAutoConvert += onConvert;
        }

        public void Dispose()
        {
            monitor.FolderMonitoringAutoConvert -= onConvert;
            // Filtered against FolderList because a test may already have removed its folder
            // itself, as RemovedFolderIsForgottenAndNoLongerWatched does.
            foreach (string id in added.Where(id => monitor.FolderList.Any(d => d["folderID"] == id)))
            {
                monitor.RemoveFolderWithID(id);
            }
            Settings.Default.monitor_folders = folders;
            Settings.Default.monitor_handled = handled;
            Settings.Default.monitor_history = history;
            Settings.Default.Save();
            Directory.Delete(root, true);
        }

        /// <summary>
        /// This can run on the watcher's thread, so the add is locked, and Set wakes the one test
        /// waiting on the AutoResetEvent.
        /// </summary>
        private void onConvert(object sender, FolderMonitoringEventArgs e)
        {
            lock (events)
            {
                events.Add(e);
            }
            raised.Set();
        }

        private string addFolder(bool convertExisting)
        {
            // Watches root with output "/out", conversion IPAD and threshold "30"; convertExisting
            // decides whether files already there raise events or are only marked processed.
            monitor.AddFolder(root, "/out", "IPAD", "30", convertExisting);
            // The new folder is taken to be the last one listed, and its ID is kept for cleanup.
            string id = monitor.FolderList.Last()["folderID"];
            added.Add(id);
            return id;
        }

        private string[] writeFiles()
        {
            // Two allowed videos, one with an upper-case extension in root and one in sub, plus a
            // text file that must be passed over.
            string[] files = { Path.Combine(root, "a.MKV"), Path.Combine(root, "sub", "b.mp4"), Path.Combine(root, "notes.txt") };
            foreach (string file in files)
            {
                File.WriteAllText(file, "x");
            }
            return files;
        }

        [Fact]
        public void AddFolderConvertsTheAllowedFilesAlreadyThere()
        {
            string[] files = writeFiles();
            string id = addFolder(true);
            // This is checked without waiting, so the events must be raised inside AddFolder.
            // Sorting by length orders root/a.MKV before root/sub/b.mp4, and notes.txt must be
            // absent.
            Assert.Equal(new[] { files[0], files[1] }, events.Select(e => e.File).OrderBy(f => f.Length));
            Assert.All(events, e => Assert.Equal(id, e.FolderID));
        }

        [Fact]
        public void AddFolderWithoutConvertingMarksThemProcessed()
        {
            string[] files = writeFiles();
            string id = addFolder(false);
            Assert.Empty(events);
            // The file in sub is marked too, so the scan goes into subfolders; notes.txt is not
            // marked, and the handled path reaches the monitor_handled setting.
            Assert.True(monitor.IsFileProcessedInFolder(files[0], id));
            Assert.True(monitor.IsFileProcessedInFolder(files[1], id));
            Assert.False(monitor.IsFileProcessedInFolder(files[2], id));
            Assert.Contains(files[1], Settings.Default.monitor_handled);
        }

        [Fact]
        public void NewFileInWatchedFolderIsConverted()
        {
            string id = addFolder(false);
            string file = Path.Combine(root, "sub", "new.mkv");
            File.WriteAllText(file, "x");
            // A file created later in a subfolder must reach the watcher; up to five seconds is
            // allowed for the event.
            Assert.True(raised.WaitOne(TimeSpan.FromSeconds(5)));
            lock (events)
            {
                Assert.Equal(file, events[0].File);
                Assert.Equal(id, events[0].FolderID);
            }
        }

        [Fact]
        public void ChangeOfAFileAlreadyGoneIsIgnored()
        {
            // The watcher's Changed handler, as the watcher calls it for a temporary file deleted at once.
            MethodInfo changed = typeof(FolderMonitor).GetMethod("watcher_Changed", BindingFlags.NonPublic | BindingFlags.Instance);
            // The handler is invoked with a null sender for temp.mp4, which was never written; it
            // must neither raise an event nor throw, because Invoke would pass on the exception.
            changed.Invoke(monitor, new object[] { null, new FileSystemEventArgs(WatcherChangeTypes.Changed, root, "temp.mp4") });
            Assert.Empty(events);
        }

        // A folder as the program finds it saved at start: recorded, with no watcher yet. A path
        // given is saved before it as folder "1".
        private FolderMonitor startWithSavedFolder(string before = null)
        {
            // Folder "0" is root, with the same destination, conversion and threshold that the
            // shared-monitor tests use.
            List<Dictionary<string, string>> saved = new List<Dictionary<string, string>> { new Dictionary<string, string> { { "path", root }, { "destination", "/out" }, { "folderID", "0" }, { "threshold", "30" }, { "conversion", "IPAD" } } };
            if (before != null)
                saved.Insert(0, new Dictionary<string, string>(saved[0]) { ["path"] = before, ["folderID"] = "1" });
            Settings.Default.monitor_folders = JsonConvert.SerializeObject(saved);
            // The non-public constructor builds this instance after the JSON is written, leaving
            // GlobalFolderMonitor untouched.
            FolderMonitor started = (FolderMonitor)Activator.CreateInstance(typeof(FolderMonitor), true);
            started.FolderMonitoringAutoConvert += onConvert;
            return started;
        }

        [Fact]
        public void SavedFolderIsScannedAndWatchedWhenMonitoringStartsAfterAnAdd()
        {
            string[] files = writeFiles();
            FolderMonitor started = startWithSavedFolder();
            try
            {
                // A folder is added before EnableMonitoring; the saved folder "0" must still be
                // scanned, giving two events for a.MKV and sub/b.mp4.
                started.AddFolder(Path.Combine(root, "sub"), "/out", "IPAD", "30", false);
                started.EnableMonitoring();
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count(e => e.FolderID == "0") == 2; }, TimeSpan.FromSeconds(5)));
                string file = Path.Combine(root, "later.mkv");
                // A file written after start shows that folder "0" also got a watcher.
                File.WriteAllText(file, "x");
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Any(e => e.File == file && e.FolderID == "0"); }, TimeSpan.FromSeconds(5)));
            }
            finally
            {
                // The test takes the added folder to have ID "1", so both IDs are removed.
                started.RemoveFolderWithID("1");
                started.RemoveFolderWithID("0");
            }
        }

        [Fact]
        public void MissingSavedFolderIsPassedOverWhenMonitoringStarts()
        {
            // A saved folder on a drive that is not attached now.
            writeFiles();
            // Folder "1" points at root/gone, which is never created; although it is listed first,
            // it must not keep root from being scanned.
            FolderMonitor started = startWithSavedFolder(Path.Combine(root, "gone"));
            try
            {
                started.EnableMonitoring();
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count(e => e.FolderID == "0") == 2; }, TimeSpan.FromSeconds(5)));
            }
            finally
            {
                started.RemoveFolderWithID("1");
                started.RemoveFolderWithID("0");
            }
        }

        [Fact]
        public void SavedFolderIsRemovedBeforeMonitoringStarts()
        {
            FolderMonitor started = startWithSavedFolder();
            // Removing a saved folder before any watcher exists must still empty the list.
            started.RemoveFolderWithID("0");
            Assert.Empty(started.FolderList);
        }

        [Fact]
        public void FolderLookupsFindTheSavedRecord()
        {
            string id = addFolder(false);
            Assert.Equal("IPAD", monitor.CodeForFolder(id));
            Assert.Equal("/out", monitor.OutputLocationForFolder(id));
            Assert.Equal("30", monitor.ThresholdForFolder(id));
            Assert.Contains(root, Settings.Default.monitor_folders);
            // An unknown ID gives an empty string, not null or an exception.
            Assert.Equal("", monitor.CodeForFolder("no such id"));
        }

        [Fact]
        public void RemovedFolderIsForgottenAndNoLongerWatched()
        {
            string[] files = writeFiles();
            string id = addFolder(false);
            monitor.RemoveFolderWithID(id);
            Assert.DoesNotContain(monitor.FolderList, d => d["folderID"] == id);
            // Removal takes the folder out of the saved settings and drops its processed marks.
            Assert.DoesNotContain(root, Settings.Default.monitor_folders);
            Assert.False(monitor.IsFileProcessedInFolder(files[0], id));
            File.WriteAllText(Path.Combine(root, "later.mkv"), "x");
            // A new file in the old folder must raise no event within two seconds.
            Assert.False(raised.WaitOne(TimeSpan.FromSeconds(2)));
        }
    }
}
