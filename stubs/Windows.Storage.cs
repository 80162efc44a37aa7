// Stand-in for the Windows Runtime's Windows.Storage (ApplicationData, StorageFolder, StorageFile):
// plain folders and files of this machine; the app's local folder is LocalState under the
// current directory.
using System.IO;
using System.Threading.Tasks;

namespace Windows.Storage
{
    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        public StorageFolder LocalFolder
        {
            get { return new StorageFolder(System.IO.Path.Combine(Directory.GetCurrentDirectory(), "LocalState")); }
        }
    }

    public sealed class StorageFolder
    {
        public StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// A backslash in the name separates folders. Completes asynchronously, as the Windows
        /// Runtime does; a missing file throws FileNotFoundException.
        /// </summary>
        public async Task<StorageFile> GetFileAsync(string name)
        {
            await Task.Yield();
            string path = System.IO.Path.Combine(Path, name.Replace('\\', System.IO.Path.DirectorySeparatorChar));
            if (!File.Exists(path)) throw new FileNotFoundException("File not found", path);
            return new StorageFile(path);
        }
    }

    public sealed class StorageFile
    {
        internal StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
