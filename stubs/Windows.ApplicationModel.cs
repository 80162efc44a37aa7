// Stand-in for the Windows Runtime's Windows.ApplicationModel.Package: the package of the running
// program is the folder it was loaded from.
using System;
using Windows.Storage;

namespace Windows.ApplicationModel
{
    public sealed class Package
    {
        internal Package(string folder)
        {
            InstalledLocation = new StorageFolder(folder);
        }

        public static Package Current
        {
            get { return new Package(AppDomain.CurrentDomain.BaseDirectory); }
        }

        public StorageFolder InstalledLocation { get; }
    }
}
