// Stand-in for the Windows Runtime's Windows.ApplicationModel.Package. The package of the running
// program is the folder it was loaded from; an installed package is a folder that the
// PackageManager stand-in made, read from its AppxManifest.xml.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Windows.Storage;

namespace Windows.ApplicationModel
{
    public sealed class Package
    {
        internal const string ManifestName = "AppxManifest.xml";

        internal Package(string folder)
        {
            InstalledLocation = new StorageFolder(folder);
        }

        internal Package(string folder, XDocument manifest) : this(folder)
        {
            Id = new PackageId(manifest);
        }

        public static Package Current
        {
            get { return new Package(AppDomain.CurrentDomain.BaseDirectory); }
        }

        public PackageId Id { get; }

        public StorageFolder InstalledLocation { get; }

        /// <summary>The first element of the manifest with that name, whatever its namespace.</summary>
        internal static XElement Element(XDocument manifest, string name, string id = null)
        {
            return manifest.Descendants().FirstOrDefault(e => e.Name.LocalName == name && (id == null || (string)e.Attribute("Id") == id));
        }
    }

    public sealed class PackageId
    {
        internal PackageId(XDocument manifest)
        {
            XElement identity = Package.Element(manifest, "Identity");
            Name = (string)identity.Attribute("Name");
            ushort[] parts = ((string)identity.Attribute("Version")).Split('.').Select(ushort.Parse).ToArray();
            Version = new PackageVersion { Major = parts[0], Minor = parts[1], Build = parts[2], Revision = parts[3] };

            // A short id of the publisher: the first 8 bytes of its SHA-256, in hexadecimal.
            byte[] hash = SHA256.Create().ComputeHash(Encoding.Unicode.GetBytes((string)identity.Attribute("Publisher")));
            string publisherId = BitConverter.ToString(hash, 0, 8).Replace("-", "").ToLowerInvariant();

            FamilyName = Name + "_" + publisherId;
            FullName = Name + "_" + string.Join(".", parts) + "_" + ((string)identity.Attribute("ProcessorArchitecture") ?? "neutral") + "__" + publisherId;
        }

        public string Name { get; }
        public string FullName { get; }
        public string FamilyName { get; }
        public PackageVersion Version { get; }
    }

    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }
}
