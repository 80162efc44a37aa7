// Stand-in for the shell's ApplicationActivationManager COM class (there is no COM here): starts an
// application of a package that the PackageManager stand-in installed.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Windows.Management.Deployment;

namespace Windows.ApplicationModel
{
    public enum ActivateOptions
    {
        None = 0
    }

    public sealed class ApplicationActivationManager
    {
        /// <summary>
        /// The id is "FamilyName!ApplicationId": starts the Executable that the package's manifest
        /// names for that application, from the installed folder. An id that names no installed
        /// application throws.
        /// </summary>
        public void ActivateApplication(string appUserModelId, string arguments, ActivateOptions options, out uint processId)
        {
            string[] id = appUserModelId.Split('!');
            Package package = new PackageManager().FindPackagesForUser("").FirstOrDefault(p => p.Id.FamilyName == id[0]);
            string folder = package == null ? null : package.InstalledLocation.Path;
            XElement application = folder == null || id.Length != 2 ? null : Package.Element(XDocument.Load(Path.Combine(folder, Package.ManifestName)), "Application", id[1]);
            if (application == null) throw new ArgumentException("No installed application has the id " + appUserModelId + ".");

            string executable = Path.Combine(folder, ((string)application.Attribute("Executable")).Replace('\\', Path.DirectorySeparatorChar));
            Process process = Process.Start(new ProcessStartInfo(executable, arguments ?? "") { WorkingDirectory = folder, UseShellExecute = false });
            processId = (uint)process.Id;
        }
    }
}
