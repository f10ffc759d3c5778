// Small working replacement for XNA's Storage namespace, which MonoGame does not have: the storage
// device is a folder on disk (SavedGames/<program> in the user's home), a container a folder in it.
using System;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private readonly string rootPath;

        private StorageDevice(string rootPath)
        {
            this.rootPath = rootPath;
        }

        /// <summary>
        /// There is one device, so the selector picks it at once.
        /// </summary>
        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            IAsyncResult result = new CompletedResult(state);
            if (callback != null)
                callback(result);
            return result;
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            string programName = Path.GetFileNameWithoutExtension(Environment.ProcessPath);
            return new StorageDevice(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "SavedGames", programName));
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            IAsyncResult result = new CompletedResult(displayName);
            if (callback != null)
                callback(result);
            return result;
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return new StorageContainer(Path.Combine(rootPath, (string)result.AsyncState));
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string path;

        internal StorageContainer(string path)
        {
            this.path = path;
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// The folder the program runs from.
        /// </summary>
        public static string TitleLocation { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(path, file));
        }

        public Stream CreateFile(string file)
        {
            return File.Create(Path.Combine(path, file));
        }

        public Stream OpenFile(string file, FileMode mode, FileAccess access, FileShare share)
        {
            return File.Open(Path.Combine(path, file), mode, access, share);
        }

        public void Dispose()
        {
        }
    }
}
