/*
 * Raises Changed when a single file path is changed, created, deleted or renamed away, or when its
 * parent directory is renamed while the file is present. Start builds two FileSystemWatchers
 * rooted at the grandparent directory, one filtered to the file name and one seeing only renames.
 * Both feed the OnFileSystemChanged overloads, which check full paths before calling OnChanged,
 * and Stop tears the watchers down under the shared _sync lock.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Plugins.CustomTitle
{
    public class CustomTitleFileWatcher
    {
        private readonly object _sync = new object();
        private event EventHandler _Changed;
        private FileSystemWatcher _watcherForFile;
        private FileSystemWatcher _watcherForDirectory;
        private readonly string _filePath;
        private readonly string _fileName;
        private readonly string _parentDirectory;
        private readonly string _grandparentDirectory;

        public event EventHandler Changed
        {
            add
            {
                // Lock-free add: swap in the combined delegate and retry if another thread
                // replaced _Changed in between, so concurrent subscriptions are not lost.
                EventHandler nextEventHandler;
                EventHandler lastEventHandler = _Changed;
                do
                {
                    nextEventHandler = lastEventHandler;
                    lastEventHandler = System.Threading.Interlocked.CompareExchange(ref _Changed, (EventHandler)System.Delegate.Combine(lastEventHandler, value), lastEventHandler);
                } while (nextEventHandler != lastEventHandler);
            }
            remove
            {
                // Same compare-and-swap retry, removing the handler instead.
                EventHandler nextEventHandler;
                EventHandler lastEventHandler = _Changed;
                do
                {
                    nextEventHandler = lastEventHandler;
                    lastEventHandler = System.Threading.Interlocked.CompareExchange(ref _Changed, (EventHandler)System.Delegate.Remove(lastEventHandler, value), lastEventHandler);
                } while (nextEventHandler != lastEventHandler);
            }
        }

        public CustomTitleFileWatcher(string path)
        {
            // An empty starting handler lets OnChanged invoke _Changed without a null check.
            _Changed = (sender, _) => { };
            _filePath = path;
            _fileName = Path.GetFileName(path);
            // For C:\data\app\title.txt this gives parent C:\data\app and grandparent C:\data; the
            // file must sit below a subdirectory of a root, or GetParent returns null here.
            _parentDirectory = Directory.GetParent(path).FullName;
            _grandparentDirectory = Directory.GetParent(_parentDirectory).FullName;
        }

        public void Start()
        {
            lock (_sync)
            {
                try
                {
                    // Disposes watchers from an earlier Start so repeated calls leave one pair;
                    // the lock is reentrant.
                    Stop();
                    // Rooting at the grandparent lets watching outlive a rename or recreation of
                    // the parent, while the name filter also matches same-named files elsewhere.
                    _watcherForFile = new FileSystemWatcher(_grandparentDirectory, _fileName);
                    _watcherForFile.Deleted += OnFileSystemChanged;
                    _watcherForFile.Changed += OnFileSystemChanged;
                    _watcherForFile.Created += OnFileSystemChanged;
                    _watcherForFile.Renamed += OnFileSystemChanged;
                    _watcherForFile.IncludeSubdirectories = true;
                    _watcherForFile.EnableRaisingEvents = true;

                    // No filter, so a rename of the parent directory itself reaches the rename
                    // handler.
                    _watcherForDirectory = new FileSystemWatcher(_grandparentDirectory);
                    _watcherForDirectory.Renamed += OnFileSystemChanged;
                    _watcherForDirectory.IncludeSubdirectories = true;
                    _watcherForDirectory.EnableRaisingEvents = true;
                }
                catch (Exception e)
                {
                    // Failures are logged, not thrown; if the second watcher fails, the first
                    // keeps running.
                    ExceptionLogger.LogException(e);
                }
            }
        }
        public void Stop()
        {
            lock (_sync)
            {
                if (_watcherForFile != null)
                {
                    _watcherForFile.EnableRaisingEvents = false;
                    _watcherForFile.Deleted -= OnFileSystemChanged;
                    _watcherForFile.Changed -= OnFileSystemChanged;
                    _watcherForFile.Created -= OnFileSystemChanged;
                    _watcherForFile.Renamed -= OnFileSystemChanged;
                    _watcherForFile.Dispose();
                    _watcherForFile = null;
                }
                if (_watcherForDirectory != null)
                {
                    _watcherForDirectory.EnableRaisingEvents = false;
                    _watcherForDirectory.Renamed -= OnFileSystemChanged;
                    _watcherForDirectory.Dispose();
                    _watcherForDirectory = null;
                }
            }
        }

        private void OnFileSystemChanged(object sender, FileSystemEventArgs e)
        {
            lock (_sync)
            {
                // Drops events still queued from watchers that Stop has torn down.
                if (_watcherForFile == null)
                    return;

                // With the filter spanning every subdirectory, only this exact path counts.
                if (string.Equals(e.FullPath, _filePath, StringComparison.OrdinalIgnoreCase))
                {
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Rename events bind to this more specific overload: it fires when the parent is renamed
        /// away or into place with the file present, or the file is renamed away.
        /// </summary>
        private void OnFileSystemChanged(object sender, RenamedEventArgs e)
        {
            if ((string.Equals(e.OldFullPath, _parentDirectory, StringComparison.OrdinalIgnoreCase) &&
                 File.Exists(Path.Combine(e.FullPath, _fileName))) ||
                (string.Equals(e.FullPath, _parentDirectory, StringComparison.OrdinalIgnoreCase) &&
                 File.Exists(Path.Combine(e.FullPath, _fileName))) ||
                string.Equals(e.OldFullPath, _filePath, StringComparison.OrdinalIgnoreCase))
            {
                OnChanged();
            }
        }

        private void OnChanged()
        {
            // Handlers run on the watcher's callback thread, and under _sync when called from the
            // path handler.
            _Changed(this, EventArgs.Empty);
        }
    }
}
