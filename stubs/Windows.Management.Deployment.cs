// Stand-in for Windows' package deployment (Windows.Management.Deployment). A package is a zip
// (.appx) holding AppxManifest.xml; it is installed for the current user into
// %LOCALAPPDATA%\Packages\<FamilyName>, with empty LocalState and Settings folders, so that one
// run sees what an earlier one installed.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.ApplicationModel;
using Windows.Foundation;

namespace Windows.Management.Deployment
{
    public enum DeploymentOptions
    {
        ForceApplicationShutdown = 1
    }

    public struct DeploymentProgress
    {
    }

    public sealed class DeploymentResult
    {
        internal DeploymentResult(string errorText)
        {
            ErrorText = errorText;
        }

        public string ErrorText { get; }
    }

    public sealed class PackageManager
    {
        private static string PackagesFolder
        {
            get { return Path.Combine(Environment.GetEnvironmentVariable("LOCALAPPDATA"), "Packages"); }
        }

        /// <summary>An empty id means the current user; every package here is the current user's.</summary>
        public IEnumerable<Package> FindPackagesForUser(string userSecurityId)
        {
            if (!Directory.Exists(PackagesFolder)) return Enumerable.Empty<Package>();
            return Directory.GetDirectories(PackagesFolder)
                .Where(folder => File.Exists(Path.Combine(folder, Package.ManifestName)))
                .Select(folder => new Package(folder, XDocument.Load(Path.Combine(folder, Package.ManifestName))))
                .ToList();
        }

        /// <summary>
        /// deploymentOptions is ignored here, whereas Windows with ForceApplicationShutdown closes
        /// running processes of the package before installing.
        /// </summary>
        public IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> AddPackageAsync(Uri packageUri, IEnumerable<Uri> dependencyPackageUris, DeploymentOptions deploymentOptions)
        {
            return new DeploymentOperation(() =>
            {
                foreach (Uri dependency in dependencyPackageUris ?? Enumerable.Empty<Uri>())
                {
                    Install(dependency.LocalPath);
                }
                Install(packageUri.LocalPath);
            });
        }

        public IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> RemovePackageAsync(string packageFullName)
        {
            return new DeploymentOperation(() =>
            {
                Package package = FindPackagesForUser("").FirstOrDefault(p => p.Id.FullName == packageFullName);
                if (package == null) throw new ArgumentException("The package " + packageFullName + " is not installed.");
                Directory.Delete(package.InstalledLocation.Path, true);
            });
        }

        /// <summary>A package installed already is left as it is.</summary>
        private static void Install(string packageFile)
        {
            using (ZipArchive archive = ZipFile.OpenRead(packageFile))
            {
                ZipArchiveEntry manifest = archive.GetEntry(Package.ManifestName);
                if (manifest == null) throw new InvalidDataException(packageFile + " holds no " + Package.ManifestName + ".");
                PackageId id;
                using (Stream stream = manifest.Open())
                {
                    id = new PackageId(XDocument.Load(stream));
                }
                string folder = Path.Combine(PackagesFolder, id.FamilyName);
                if (Directory.Exists(folder)) return;
                // No signature is checked, unlike Windows, which refuses an unsigned package.
                archive.ExtractToDirectory(folder);
                Directory.CreateDirectory(Path.Combine(folder, "LocalState"));
                Directory.CreateDirectory(Path.Combine(folder, "Settings"));
            }
        }
    }

    /// <summary>A deployment running on the thread pool; it fails with the exception of its work.</summary>
    internal sealed class DeploymentOperation : IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress>
    {
        private readonly Task task;
        private AsyncOperationWithProgressCompletedHandler<DeploymentResult, DeploymentProgress> completed;

        internal DeploymentOperation(Action work)
        {
            task = Task.Run(work);
        }

        public AsyncOperationWithProgressCompletedHandler<DeploymentResult, DeploymentProgress> Completed
        {
            get { return completed; }
            set
            {
                // Each assignment adds one more continuation, so a handler set earlier still runs;
                // the Windows Runtime lets Completed be assigned only once.
                completed = value;
                task.ContinueWith(t => value(this, Status));
            }
        }

        public AsyncStatus Status
        {
            get { return !task.IsCompleted ? AsyncStatus.Started : task.IsFaulted ? AsyncStatus.Error : AsyncStatus.Completed; }
        }

        /// <summary>The failure's HRESULT, as Windows reports it; ErrorText says why.</summary>
        public Exception ErrorCode
        {
            get { return task.IsFaulted ? new Exception(string.Format("Exception from HRESULT: 0x{0:X8}", task.Exception.InnerException.HResult)) : null; }
        }

        public DeploymentResult GetResults()
        {
            return new DeploymentResult(task.IsFaulted ? task.Exception.InnerException.Message : "");
        }
    }
}
