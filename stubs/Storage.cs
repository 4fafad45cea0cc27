// A small stand-in for XNA 4's Microsoft.Xna.Framework.Storage, which MonoGame 3.8 lacks, written
// from this game's callers. Each container is a folder under the user's local data folder
// ($XDG_DATA_HOME on Linux), and every operation completes at once on the calling thread.
using System;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage {
    /// <summary>
    /// An operation that has already finished when it is handed out.
    /// </summary>
    class CompletedResult : IAsyncResult {
        public object Value;

        public CompletedResult(object value, object state) {
            Value = value;
            AsyncState = state;
        }

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }

        public static IAsyncResult Complete(object value, AsyncCallback callback, object state) {
            CompletedResult result = new CompletedResult(value, state);
            if (callback != null) callback(result);
            return result;
        }
    }

    public class StorageDevice {
        // The local disk is always there.
        public bool IsConnected { get { return true; } }

        /// <summary>
        /// No selector is shown: the callback gets the local disk before this returns.
        /// </summary>
        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state) {
            return CompletedResult.Complete(new StorageDevice(), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result) {
            return (StorageDevice) ((CompletedResult) result).Value;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state) {
            string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            string folder = Path.Combine(root, displayName);
            Directory.CreateDirectory(folder);
            return CompletedResult.Complete(new StorageContainer(folder), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result) {
            return (StorageContainer) ((CompletedResult) result).Value;
        }
    }

    public class StorageContainer : IDisposable {
        private string folder;

        public StorageContainer(string folder) {
            this.folder = folder;
        }

        public bool FileExists(string file) {
            return File.Exists(Path.Combine(folder, file));
        }

        // Opened for reading and writing, as the callers do both through it.
        public Stream OpenFile(string file, FileMode mode) {
            return File.Open(Path.Combine(folder, file), mode, FileAccess.ReadWrite);
        }

        public Stream CreateFile(string file) {
            return File.Create(Path.Combine(folder, file));
        }

        public void DeleteFile(string file) {
            File.Delete(Path.Combine(folder, file));
        }

        // Nothing stays open between calls.
        public void Dispose() {
        }
    }
}
