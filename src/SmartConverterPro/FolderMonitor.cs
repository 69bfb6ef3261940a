using Newtonsoft.Json;
using SmartConverterPro.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace SmartConverterPro
{
    public class FolderMonitor
    {
        /// <summary>
        /// Created lazily on first access to GlobalFolderMonitor, without locking; the first access
        /// must happen on one thread.
        /// </summary>
        private static FolderMonitor singletonMonitor = null;

        public EventHandler<FolderMonitoringEventArgs> FolderMonitoringAutoConvert;
        public EventHandler<EventArgs> FolderMonitoringDisabled;
        public EventHandler<EventArgs> FolderMonitoringEnabled;

        /// <summary>
        /// Source of truth for folder records; every change is written to Settings.monitor_folders
        /// and then read back, so this reference is replaced each time and callers holding
        /// FolderList keep the old list.
        /// </summary>
        private List<Dictionary<string, string>> monitorList;
        private List<Dictionary<string, string>> historyLog;
        /// <summary>
        /// Per folderID, the full paths already converted or deliberately skipped; a path here is
        /// never sent for conversion again for that folder.
        /// </summary>
        private Dictionary<string, List<string>> handledFiles;
        /// <summary>
        /// Never reused: always one more than the highest folderID loaded, e.g. saved IDs 0, 3 give
        /// 4, so a removed folder's handled list cannot be inherited.
        /// </summary>
        private int nextFolderID;

        private List<FileSystemWatcher> watcherList;
        /// <summary>
        /// Both maps are kept together and in step with watcherList; add and remove must touch all
        /// three.
        /// </summary>
        private Dictionary<FileSystemWatcher, string> watcherDictionary;                    // maps the watcher object to the folderID
        private Dictionary<string, FileSystemWatcher> reverseWatcherDictionary;             // maps the folderID to the watcher object

         // Property.
        public static FolderMonitor GlobalFolderMonitor
        {
            get
            {
                if (singletonMonitor == null)
                {
                    singletonMonitor = new FolderMonitor();
                }
                return singletonMonitor;
            }
        }

        public List<Dictionary<string, string>> FolderList
        {
            get { return this.monitorList; }
        }


        private FolderMonitor()
        {
            System.Console.WriteLine("************** FolderMonitor init");
            // load all items from the settings property
            monitorList = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(Settings.Default.monitor_folders);
            handledFiles = JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(Settings.Default.monitor_handled);
            historyLog = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(Settings.Default.monitor_history);

            // if null, create new empty list group and set up empty collections.
            if (monitorList == null)
            {
                monitorList = new List<Dictionary<string, string>>();
                nextFolderID = 0;
            }
            if (handledFiles == null) { handledFiles = new Dictionary<string, List<string>>(); }
            if (historyLog == null) { historyLog = new List<Dictionary<string, string>>(); }

            // set up watchers dictionaries to hold information about the currently monitored folders
            watcherList = new List<FileSystemWatcher>();
            watcherDictionary = new Dictionary<FileSystemWatcher, string>();
            reverseWatcherDictionary = new Dictionary<string, FileSystemWatcher>();
            
            // determine highest index from the list
            foreach (Dictionary<string, string> D in monitorList)
            {
                // Throws if a saved record has a missing or non-numeric folderID.
                nextFolderID = Math.Max(nextFolderID, int.Parse(D["folderID"]) + 1);    // get highest number and add 1 to it to get next ID available
            }
            System.Console.WriteLine(">>>>>>>>>>>>>>>>>>> Next FolderID is: " + nextFolderID);
        }


        void bgChecker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            System.Console.WriteLine("*** Check folders finished ***");
        }

        /// <summary>
        /// Runs on a worker thread, so conversion events raised from the startup scan arrive off
        /// the UI thread.
        /// </summary>
        void bgChecker_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Console.WriteLine("*** Check Folders Start ***");

            // check all the folders for missing items
            this.CheckAllFolders();
        }


        // add a folder, give it a watcher object, add its index to both dictionaries
        public void AddFolder(string path, string destPath, string conversionType, string threshold, bool convertExisting)
        {
            // create dictionary with folder information
            Dictionary<string, string> folderRecord = new Dictionary<string, string>() { {"path", path}, {"destination", destPath}, {"folderID", (nextFolderID++).ToString()}, {"threshold", threshold}, {"conversion", conversionType}  };
            // The ID is post-incremented here, so it is taken before the record is saved.
            monitorList.Add(folderRecord);

            // MARK FOLDERS FIRST.
            Settings.Default.monitor_folders = JsonConvert.SerializeObject(monitorList, Newtonsoft.Json.Formatting.None );
            Settings.Default.Save();
            monitorList = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(Settings.Default.monitor_folders);

            // Check all existing files now before enabling the monitor. Check existing synchronously on main thread
            this.CheckFolderForNewFile(path, folderRecord["folderID"], 0, convertExisting);   // Check the whole directory file list.

            // set up file system monitor
            FileSystemWatcher newFolderWatcher = this.makeFileSystemWatcher(path);

            // save
            watcherList.Add(newFolderWatcher);
            watcherDictionary[newFolderWatcher] = folderRecord["folderID"];                 // map watcher object -> folderID
            reverseWatcherDictionary[folderRecord["folderID"]] = newFolderWatcher;          // map folderID -> watcher object
        }


        // removes the folder from the watcher list. but first, get rid of the watcher for that folder.
        public void RemoveFolderWithID(string folderID)
        {
            // If no record matches, this empty dictionary makes Remove a no-op rather than
            // throwing.
            Dictionary<string, string> folderRecord = new Dictionary<string, string>();
            foreach (Dictionary<string, string> D in monitorList)
            {
                if (folderID.Equals(D["folderID"])) { folderRecord = D; }
            }

            monitorList.Remove(folderRecord);

            Settings.Default.monitor_folders = JsonConvert.SerializeObject(monitorList, Newtonsoft.Json.Formatting.None );
            Settings.Default.Save();
            monitorList = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(Settings.Default.monitor_folders);

            // remove the watcher for that folder; a saved folder has none until monitoring is first enabled
            FileSystemWatcher watcher;
            if (reverseWatcherDictionary.TryGetValue(folderID, out watcher))
            {
                watcherList.Remove(watcher);
                watcherDictionary.Remove(watcher);
                reverseWatcherDictionary.Remove(folderID);
                watcher.EnableRaisingEvents = false;
                watcher.Dispose();
                watcher = null;
            }

            // remove the list of handled files for the monitor
            handledFiles.Remove(folderID);

            Settings.Default.monitor_handled = JsonConvert.SerializeObject(handledFiles, Newtonsoft.Json.Formatting.None );
            Settings.Default.Save();
            handledFiles = JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(Settings.Default.monitor_handled);
            // Null check because serializing an empty dictionary and reading it back is handled
            // the same way as in the constructor.
            if (handledFiles == null) { handledFiles = new Dictionary<string, List<string>>(); }
        }


        // called to indicate that a specific file has been converted already
        public void MarkFileAsProcessed(string path, string aFolderID)
        {
            System.Console.WriteLine("FM:: Marking file: (" + aFolderID + ") " + path + " as processed");
            if ( handledFiles.ContainsKey(aFolderID) )
            {
                handledFiles[aFolderID].Add(path);
            }
            else
            {
                // The first handled file for a folder creates its list.
                handledFiles[aFolderID] = new List<string>() {path};
            }

            Settings.Default.monitor_handled = JsonConvert.SerializeObject(handledFiles, Newtonsoft.Json.Formatting.None );
            Settings.Default.Save();
            // Read back so the in-memory copy matches exactly what was saved.
            handledFiles = JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(Settings.Default.monitor_handled);
        }



        public void MakeANoteInTheLog(ConversionItem c)
        {
            Dictionary<string, string> newItem = new Dictionary<string, string>();

            newItem["file"] = c.FullFileName;
            newItem["displayName"] = c.GetDisplayName();
            newItem["finalFile"] = c.FinalFile;
            newItem["conversionCode"] = c.AutoCode;
            newItem["duration"] = "" + c.MovieDuration;
            // Uses the current culture's AM/PM marker, so the stored text depends on the machine's
            // locale.
            newItem["date"] = DateTime.Now.ToString("dd/MM/yy h:mm:ss tt");

            string successString = "unknown";
            // States other than success and the two error states are logged as unknown.
            if (c.getState() == ConversionState.STATE_SUCCESS) { successString = "Success"; }
            if (c.getState() == ConversionState.STATE_ERROR) { successString = "Error"; }
            if (c.getState() == ConversionState.STATE_OPENERROR) { successString = "Error"; }
            newItem["state"] = successString;

            // keep log manageable
            while (historyLog.Count >= 20)
            {
                historyLog.RemoveAt(historyLog.Count - 1);
            }

            // add the item to the history
            this.historyLog.Insert(0, newItem);

            Settings.Default.monitor_history = JsonConvert.SerializeObject(historyLog, Newtonsoft.Json.Formatting.None );
            Settings.Default.Save();
            historyLog = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(Settings.Default.monitor_history);
        }



        public void EnableMonitoring()
        {
            // go through all the monitors in the folder and enable the FileSystemWatchers       ***Re-Enable Existing Watchers***
            if ( this.watcherList.Count > 0 )
            {
                // Re-enables watchers kept from an earlier enable or made by AddFolder.
                foreach (FileSystemWatcher W in watcherList) { W.EnableRaisingEvents = true; }
            }

            // First time start? create the FSWatchers for the saved folders; folders added since the start already have one.              ***Create New Watchers***
            if ( (this.monitorList.Count > 0 ) && (this.watcherList.Count < this.monitorList.Count) )
            {
                foreach (Dictionary<string, string> D in monitorList)
                {
                    // A folder not there now, as on a drive not attached, gets its watcher at a later enable.
                    if (reverseWatcherDictionary.ContainsKey(D["folderID"]) || !Directory.Exists(D["path"])) { continue; }

                    // set up file system monitor
                    FileSystemWatcher newFolderWatcher = this.makeFileSystemWatcher(D["path"]);

                    // save
                    watcherList.Add(newFolderWatcher);
                    watcherDictionary[newFolderWatcher] = D["folderID"];                 // map watcher object -> folderID
                    reverseWatcherDictionary[D["folderID"]] = newFolderWatcher;          // map folderID -> watcher object
                }

                // set up a background worker so that the list can be started after the monitor window is shown.
                BackgroundWorker bgChecker = new BackgroundWorker();
                bgChecker.DoWork += new DoWorkEventHandler(bgChecker_DoWork);
                bgChecker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgChecker_RunWorkerCompleted);
                bgChecker.RunWorkerAsync();
            }

            // send a message to any UI listeners.
            EventHandler<EventArgs> handler = this.FolderMonitoringEnabled;
            if (null != handler) { handler(this, new EventArgs() ); }
        }

        public void DisableMonitoring()
        {
            // go through all the monitors in the folder and disable the FileSystemWatchers
            if ( this.watcherList.Count > 0 )
            {
                foreach (FileSystemWatcher W in watcherList)
                {
                    W.EnableRaisingEvents = false;
                }
            }

            // send a message to any UI listeners.
            EventHandler<EventArgs> handler = this.FolderMonitoringDisabled;
            if (null != handler) { handler(this, new EventArgs() ); }
        }




        public void CheckAllFolders()
        {
            foreach (Dictionary<string, string> D in monitorList)
            {
                if (!Directory.Exists(D["path"])) { continue; }
                this.CheckFolderForNewFile(D["path"], D["folderID"], 0, true);
            }
        }


        // two possible uses. On startup we want to look for files that were created while the app wasn't running
        // if that's the case they will be processed, rather than marked as unprocessed
        // also, when the folder is added, the directory is check and any items there will be processed right away.
        public void CheckFolderForNewFile(string folderPath, string aFolderID, int depth, bool shouldConvert)
        {
            System.Console.WriteLine("check folder:\n" + folderPath + "\nID is: " + aFolderID + "\nat depth: " + depth);

            int maxDepth = 5;
            // Recursion stops at depth 5, so files more than four levels below the monitored
            // folder are never scanned; the watcher itself still sees them.
            if ( depth == maxDepth) { System.Console.WriteLine("at max depth. will stop"); return; }

            // get list of existing files from processed files storage
            List<string> filelist = null;
            // The same list object is used for the whole tree; MarkFileAsProcessed replaces
            // handledFiles, so later additions are not seen through filelist.
            if (handledFiles.ContainsKey(aFolderID)) {  filelist = handledFiles[aFolderID]; }
            if (filelist == null) { filelist = new List<string>(); }

            // get list of all files in directory
            IEnumerable<string> dirfiles        = Directory.EnumerateFiles(folderPath);

            // get list of subfolders
            IEnumerable<string> subfolders      = Directory.EnumerateDirectories(folderPath);

            // if there are no files, and no subfolders, return
            if ( !dirfiles.Any() && !subfolders.Any() ) { System.Console.WriteLine("No files or folders. return"); return; }
            

            // check to see if there are any allowed files left that we haven't converted
            if (dirfiles.Any())
            {
                System.Console.WriteLine("Checking Files in directory: " + folderPath);

                foreach (string fullPathFile in dirfiles)
                {
                    if ( (!filelist.Contains(fullPathFile)) && (AllowedFiles.CheckExtension(Path.GetExtension(fullPathFile))) )
                    {
                        System.Console.WriteLine(fullPathFile + " is NOT in handled list *******************************<<<<<<<<<<<<<<<<<<<<<<");

                            // Converting raises FolderMonitoringAutoConvert; it does not mark the
                            // file handled, which is left to whoever handles the event.
                            if (shouldConvert)
                            {
                                FolderMonitoringEventArgs args = new FolderMonitoringEventArgs();
                                args.File = fullPathFile;
                                args.FolderID = aFolderID;
                                this.OnFolderMonitorConvert(args);
                            }
                            else
                            {
                                MarkFileAsProcessed(fullPathFile, aFolderID);   // mark this file so it doesn't get converted later
                            }
                    }
                }
            }

            // look in subfolders for more files
            if (subfolders.Any())
            {
                foreach (string subfolderPath in subfolders)
                {
                    this.CheckFolderForNewFile(subfolderPath, aFolderID, depth+1, shouldConvert);
                }
            }
        }

        // returns the codes used for conversion for the selected folder
        public string CodeForFolder( string folderID )
        {
            // Each lookup returns an empty string when no folder has that ID.
            string code = "";
            foreach (Dictionary<string, string> D in monitorList)
            {
                if ( D["folderID"].Equals( folderID ))
                {
                    code = D["conversion"];
                    break;
                }
            }
            return code;
        }

        // returns the output folder for the folderID.
        public string OutputLocationForFolder( string folderID )
        {
            string output = "";
            foreach (Dictionary<string, string> D in monitorList)
            {
                if ( D["folderID"].Equals( folderID ))
                {
                    output = D["destination"];
                    break;
                }
            }
            return output;
        }

        public string ThresholdForFolder( string folderID )
        {
            string threshold = "";
            foreach (Dictionary<string, string> D in monitorList)
            {
                if ( D["folderID"].Equals( folderID ))
                {
                    threshold = D["threshold"];
                    break;
                }
            }
            return threshold;
        }


        // check to see if it's in the list of already processed items.
        public bool IsFileProcessedInFolder(string path, string aFolderID)
        {
            bool isHandled = false;
            // Null and empty checks avoid a lookup on a missing list.
            if (handledFiles == null) { return isHandled; }       // nothing in the list = not handled
            if ( handledFiles.Count == 0 ) { return isHandled;  }       // nothing in the list = not handled

            if (handledFiles.ContainsKey(aFolderID))
            {
                isHandled = handledFiles[aFolderID].Contains(path);
            }
            return isHandled;
        }




        private FileSystemWatcher makeFileSystemWatcher(string monitorPath)
        {
            System.Console.WriteLine("Adding watcher for path: " + monitorPath);
            FileSystemWatcher folderWatcher = new FileSystemWatcher(monitorPath);

            // set up folder watcher
            folderWatcher.EnableRaisingEvents       = true;
            // Subfolders are watched at any depth, unlike the five-level scan.
            folderWatcher.IncludeSubdirectories     = true;
            folderWatcher.Changed                  += new System.IO.FileSystemEventHandler(watcher_Changed);
            folderWatcher.Created                  += new System.IO.FileSystemEventHandler(watcher_Created);
            folderWatcher.Deleted                  += new System.IO.FileSystemEventHandler(watcher_Deleted);
            folderWatcher.Disposed                 += new EventHandler(watcher_Disposed);

            return folderWatcher;
        }


        void watcher_Disposed(object sender, EventArgs e)
        {
            System.Console.WriteLine("\nDisposed Event");
        }

        void watcher_Deleted(object sender, System.IO.FileSystemEventArgs e)
        {
            System.Console.WriteLine("\nDeleted Event");
            System.Console.WriteLine("fullpath: " + e.FullPath);
        }

        void watcher_Created(object sender, System.IO.FileSystemEventArgs e)
        {
            System.Console.WriteLine("\nCreated Event");
            // The watcher is resolved to its folderID through watcherDictionary, which throws if
            // it was removed meanwhile.
            System.Console.WriteLine("Folder (" + watcherDictionary[sender as FileSystemWatcher] + "): " + e.FullPath);
            System.Console.WriteLine("sender: " + sender);

            // ignore any files we don't need to watch out for.
            if ( !( AllowedFiles.CheckExtension( Path.GetExtension(e.FullPath) ) ) ) { System.Console.WriteLine("File not on allowed list so lets ignore it."); return; }

            // shouldn't happen, but what the heck. check for a file in existance.
            if ( !( File.Exists(e.FullPath) ) ) { System.Console.WriteLine("File is no longer there!"); return; }


            FileAttributes attr = File.GetAttributes(e.FullPath);
            if ( (attr & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory)
            {
                System.Console.WriteLine("Event is Directory, ignoring.");
                return;
            }

            // show what happened.
            System.Console.WriteLine("fullpath: " + e.FullPath);
            System.Console.WriteLine("extension: " + Path.GetExtension(e.FullPath));
            

            // check to see if this file has already been handled
            if (this.IsFileProcessedInFolder(e.FullPath, watcherDictionary[sender as FileSystemWatcher])) { System.Console.WriteLine("FM:: File with that name already been processed: " + e.FullPath); return; }

            // check to see if we can open the file. might be new and incomplete. this is the best I can do
            System.Console.WriteLine(IsFileLocked(e.FullPath) ? "File is locked. Downloading?" : "File is NOT locked");
            // A locked file is skipped here; a later Changed event for the same file is what
            // retries it.
            if ( this.IsFileLocked(e.FullPath) )
            {
                System.Console.WriteLine("File is locked. won't try to convert");
                return;
            }

            // and signal to the master to convert it.
            FolderMonitoringEventArgs args = new FolderMonitoringEventArgs();
            args.File = e.FullPath;
            args.FolderID = watcherDictionary[sender as FileSystemWatcher];

            this.OnFolderMonitorConvert(args);
        }

        void watcher_Changed(object sender, System.IO.FileSystemEventArgs e)
        {
            ///////////////////////////////
            // this event triggers when a file is in the process of being written to. not much more to it than that.
            ///////////////////////////////
            
            System.Console.WriteLine("\nChanged Event");

            System.Console.WriteLine("sender: " + sender);
            System.Console.WriteLine("fullpath: " + e.FullPath);

            // ignore any files we don't need to watch out for.
            if ( !( AllowedFiles.CheckExtension( Path.GetExtension(e.FullPath) ) ) ) { System.Console.WriteLine("File not on allowed list so lets ignore it."); return; }

            // a temporary file may already be deleted or renamed.
            if ( !( File.Exists(e.FullPath) ) ) { System.Console.WriteLine("File is no longer there!"); return; }

            FileAttributes attr = File.GetAttributes(e.FullPath);
            if ( (attr & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory)
            {
                System.Console.WriteLine("Event comes from directory");
                return;
            }


            // can't process a file that's already been written
            if (IsFileProcessedInFolder(e.FullPath, watcherDictionary[sender as FileSystemWatcher])) { System.Console.WriteLine("FM:: File with that name already been processed: " + e.FullPath); return; }

            // check to see if we can open the file. might be new and incomplete. this is the best I can do
            if (IsFileLocked( e.FullPath) ) { System.Console.WriteLine("File is locked. won't try to convert"); return; }


            // and signal to the master to convert it.
            FolderMonitoringEventArgs args = new FolderMonitoringEventArgs();
            args.File = e.FullPath;
            args.FolderID = watcherDictionary[sender as FileSystemWatcher];

            this.OnFolderMonitorConvert(args);
        }


        protected virtual void OnFolderMonitorConvert(FolderMonitoringEventArgs e)
        {
            EventHandler<FolderMonitoringEventArgs> handler = this.FolderMonitoringAutoConvert;
            // Raised on the watcher's or worker's thread; handlers touching the UI must dispatch.
            if (null != handler) { handler(this, e ); }
        }



        bool IsFileLocked(string path) 
        { 
            FileStream stream = null; 
            try 
            { 
                // Opens for reading, shared with nobody, so a file still being written counts as locked.
                stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None); 
            } 
            catch (Exception) 
            {
                //  the file is not accessible by this user or is locked 
                return true;
            } 
            finally 
            { 
                if (stream != null)   stream.Close(); 
            } 
            return false; 
        } 



    }

    public class FolderMonitoringEventArgs : EventArgs
    {
        public string File { get; set; }
        public string FolderID { get; set; }
    }
}
