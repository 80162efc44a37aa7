using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Windows.ApplicationModel;

namespace Enterprise_Store
{
    /// <summary>
    /// An installed package with its applications, read from the AppxManifest.xml of its installed
    /// location.
    /// </summary>
    public class AppPackage
    {
        public AppPackage(Package package)
        {
            Name = package.Id.Name;
            XDocument manifest = XDocument.Load(Path.Combine(package.InstalledLocation.Path, "AppxManifest.xml"));
            AppList = manifest.Descendants().Where(e => e.Name.LocalName == "Application").Select(e => (string)e.Attribute("Id")).ToList();
        }

        public string Name { get; }

        /// <summary>The ids of the package's applications.</summary>
        public List<string> AppList { get; }
    }
}
