/*
 * Makes sure the custom file extension and the URI protocol both open this executable, then
 * decodes the process command line and runs the workload found after the program name. A workload
 * that starts with the protocol name is parsed on a background thread into one of three actions:
 * start a desktop executable, open or activate a store app, or install or update a package from a
 * local folder and launch it. Any other workload is read as a file and its text is shown. Worker
 * code talks to the form only through display, which posts UpdateUI to the UI thread with an
 * element code: 0 and 1 set the volatile installing flag that startProgress polls, 2 advances the
 * bar and 3 appends a line.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.ComponentModel;
using System.Collections.Generic;
using System.Reflection;
using Windows.ApplicationModel;
using Windows.Management.Deployment;
using Windows.Foundation;
using Windows.Storage;
using System.Text.RegularExpressions;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;

namespace ServerApp
{
    public partial class MainForm : Form
    {
        #region Private Definitions

        /// <summary>
        /// Has the same shape as UpdateUI, so display can hand it to BeginInvoke with an element
        /// code and its payload.
        /// </summary>
        private delegate void UpdateUIDelegate(int element, object data);
        private const string APP_ID = "CompanyStore.ClientToast";
        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read in a loop by the startProgress thread and written by UpdateUI on the UI thread. It
        /// is volatile so the loop sees the false written for element 0 instead of a cached value.
        /// </summary>
        private volatile bool installing = false;
        /// <summary>
        /// Set in MainForm_Load when the decoded command line carries the debug flag, which also
        /// reveals tbCommandLine.
        /// </summary>
        private bool debug = false;

        private const string WSA_FILE_EXTENSION = @"wsaparam";
        private const string WSA_FILE_EXTENSION_WITH_DOT = @".wsaparam";
        private const string REG_DESKTOP_FILE_EXTENSION = @"StoreAppWorkload-Acme";
        /// <summary>
        /// The extension key's default value names REG_DESKTOP_DOCUMENT_NAME as its file type, and
        /// that type key holds the shell\open\command that runs this executable.
        /// </summary>
        private const string REG_DESKTOP_FILE_EXTENSION_WITH_DOT = @".StoreAppWorkload-Acme";
        private const string REG_DESKTOP_DOCUMENT_NAME = @"ServerApp.StoreAppWorkload-Acme";
        private const string REG_DESKTOP_DOCUMENT_DEFAULT_TEXT = @"StoreApp Request Workload";

        private const string REG_DESKTOP_PROTOCOL = @"daipp";
        private const string REG_DESKTOP_PROTOCOL_URL = @"daipp://";
        private const string REG_DESKTOP_PROTOCOL_FRIENDLY_NAME = @"Desktop Application Inter-Process Protocol";

        #endregion

        #region Form Event Handlers

        /// <summary>
        /// Registers the associations, extracts the workload from the raw command line and hands it
        /// to ExecuteWorkload. Because it runs during Load, the window handle already exists when
        /// worker threads later call display.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // Widens the form beyond the designer's 784-pixel client width.
            this.Width = 1024;

            // Location is the exe path that the registry command must match exactly as "\"path\"
            // %1" for CheckFileAssociation to report AlreadyExist.
            Assembly currentAssem = Assembly.GetEntryAssembly();
            string filePath = currentAssem.Location;
            string workload;

            // The file association is rewritten for every status other than AlreadyExist,
            // including WrongRegistration, DoesNotExist and SecurityFailure. The protocol is
            // registered again on every start. Both results are ignored, so a user without write
            // access to HKCR still gets the rest of startup.
            if (AssociationRegistrationHelper.CheckFileAssociation(REG_DESKTOP_FILE_EXTENSION_WITH_DOT, REG_DESKTOP_DOCUMENT_NAME, filePath) != AssociationRegistrationStatus.AlreadyExist)
                AssociationRegistrationHelper.RegisterFileAssociation(REG_DESKTOP_FILE_EXTENSION_WITH_DOT, REG_DESKTOP_DOCUMENT_NAME, filePath, REG_DESKTOP_DOCUMENT_DEFAULT_TEXT);
            AssociationRegistrationHelper.RegisterProtocolAssociation(REG_DESKTOP_PROTOCOL, filePath, REG_DESKTOP_PROTOCOL_FRIENDLY_NAME);

            //Werte sind in maskiert z.b. %2F %3A %3F

            string cmdLineArgs = Environment.CommandLine;//Escape Maskierung rausnehmen
            string decodedChar = "";
            string decodedCmdLineArgs = "";
            for (int maskIndex = 0; maskIndex < cmdLineArgs.Length; maskIndex++)
            {
                // A '%' in the last two positions has no room for two hex digits and is copied as
                // is.
                if (cmdLineArgs[maskIndex] == '%' && maskIndex + 2 < cmdLineArgs.Length)
                {
                    char char1 = cmdLineArgs[maskIndex + 1];
                    char char2 = cmdLineArgs[maskIndex + 2];

                    string hex = string.Concat(char1, char2);

                    decodedChar = char.ConvertFromUtf32(Convert.ToInt32(hex, 16));
                    // Steps past the two hex digits; the loop's own increment then moves to the
                    // next character.
                    maskIndex = maskIndex + 2;
                    decodedCmdLineArgs = decodedCmdLineArgs + decodedChar.Replace("\\\\", "\\");
                }
                else
                {
                    decodedCmdLineArgs = string.Concat(decodedCmdLineArgs, cmdLineArgs[maskIndex]);
                }
            }

            // The test ignores case, and the Regex removal also uses IgnoreCase, so "?debug=true"
            // in any casing is removed before the workload is cut out.
            if (decodedCmdLineArgs.ToUpper().Contains("?DEBUG=TRUE"))
            {
                decodedCmdLineArgs = Regex.Replace(decodedCmdLineArgs, @"\?DEBUG=TRUE", "", RegexOptions.IgnoreCase);
                debug = true;
                this.tbCommandLine.Visible = true;
            }

            // the workload follows the program name, its closing quote if it has one, and a blank
            int pos = decodedCmdLineArgs.LastIndexOf("ServerApp.exe") + 13;
            pos += decodedCmdLineArgs.Substring(pos).StartsWith("\"") ? 2 : 1;
            // When the program name is the last text on the line, pos reaches or passes the end
            // and the workload stays empty.
            workload = pos < decodedCmdLineArgs.Length ? decodedCmdLineArgs.Substring(pos) : "";

            if (!String.IsNullOrEmpty(workload))
            {
                tbCommandLine.Text = workload;
                ExecuteWorkload(workload);
            }
            else
            {
                tbCommandLine.Text = "<no workload>";
            }
        }

        /// <summary>
        /// Scans the current user's packages in order and returns the first one whose Id.Name
        /// equals identityName under string.CompareTo, which is case-sensitive. Returns null when
        /// none matches, and callers read null as "not installed".
        /// </summary>
        private Windows.ApplicationModel.Package GetInstallationId(string identityName)
        {
            PackageManager pm = new PackageManager();

            IEnumerable<Windows.ApplicationModel.Package> packages = pm.FindPackagesForUser(""); // an empty id is the current user

            foreach (Windows.ApplicationModel.Package p in packages)
            {
                if (identityName.CompareTo(p.Id.Name) == 0)
                {
                    return p;
                }
            }
            return null;
        }

        private bool UninstallPackage(Windows.ApplicationModel.Package app)
        {
            return true;
        }

        private void ExecuteProtocol(object queryString)
        {
            string query = (string) queryString;

            string[] arrayContent = query.Split('?');

            if (arrayContent.Length >= 2) //parameters are always optional.
            {
                if (arrayContent[0].EndsWith("/")) arrayContent[0] = arrayContent[0].Substring(0, arrayContent[0].Length - 1); //delete the ending '/' if there is one.

                string action = arrayContent[0].Substring(arrayContent[0].LastIndexOf('/') + 1); //get the action name

                string[] args;

                // With several '?' segments, each segment after the first is one argument.
                // WindowsLegacyApp always keeps its text whole, so an '&' in the executable's
                // arguments survives. A single segment for any other action is split on '&', so
                // "a=1&b=2&c=3" also gives three arguments.
                if ((arrayContent.Length > 2) || (action.ToUpper() == "WINDOWSLEGACYAPP")) //parameters are a sequence of params and therefore supports '?' otherwise split it bye '&'
                {
                    args = new string[arrayContent.Length - 1];

                    for (int i = 1; i < arrayContent.Length; i++)
                    {
                        args[i - 1] = arrayContent[i];
                    }
                }
                else
                {
                    args = arrayContent[1].Split('&');
                }
                    
                
                // Actions are matched after ToUpper, so the URL may use any casing.
                switch (action.ToUpper())
                {
                    case "WINDOWSLEGACYAPP":
                        {
                            // Needs exactly one argument and a ".exe" at or after the first '='
                            // plus one. The path runs from after '=' through the last ".exe", and
                            // the rest is passed as arguments. For example,
                            // "exePath=C:\\T\\run.exe -x" gives "C:\\T\\run.exe" and " -x". An
                            // argument with neither '=' nor ".exe" compares -1 with 0 and is
                            // rejected.
                            if (args.Length == 1 && args[0].ToUpper().LastIndexOf(".EXE") >= args[0].IndexOf("=") + 1) 
                            {
                                int iParamValStartPos = args[0].IndexOf("=") + 1;
                                int iParamValEndPos = args[0].ToUpper().LastIndexOf(".EXE");
                                string exePath = args[0].Substring(iParamValStartPos, iParamValEndPos - iParamValStartPos + 4);
                                string argsPath = args[0].Substring(iParamValEndPos + 4);

                                if (!File.Exists(exePath))
                                {

                                    display(3, @"Attention the file " + exePath + " does not exist");
                                }
                                else
                                {
                                    Process p = new Process();                                    
                                    p.StartInfo.FileName = exePath;
                                    if (argsPath.Trim().Length > 0)
                                        p.StartInfo.Arguments = argsPath;
                                    p.Start();
                                    // The form closes once the target process has started; the
                                    // error branch keeps it open so the message stays visible.
                                    Application.Exit();
                                }

                            }
                            else
                            {
                                display(3, @"Protocol syntax error. It should be something like daipp://WindowsLegacyApp?exePath=Path To Exe");
                            }
                            break;
                        }
                    case "WINDOWSSTOREWIN8APP":
                        {
                            // Arguments are positional: identity, app id, then package family
                            // name. Each value is the text between its first and second '='. An
                            // argument with no '=' throws IndexOutOfRangeException, which the
                            // catch below reports as an unknown error.
                            if (args.Length == 3)
                            {
                                try
                                {
                                    string identityName = args[0].Split('=')[1];
                                    string packageName = args[2].Split('=')[1];
                                    string appId = args[1].Split('=')[1];

                                    Windows.ApplicationModel.Package package = GetInstallationId(identityName);

                                    // When no package matches, the store's product page for the
                                    // package family name is opened through the ms-windows-store
                                    // URI scheme.
                                    if (package == null) //The application is not installed
                                    {

                                        string uriActionArgument = "ms-windows-store:PDP?PFN=" + packageName;
                                        Process.Start(uriActionArgument);
                                        Application.Exit();
                                    }
                                    else
                                    {
                                        UInt32 pid = 0;

                                        // Takes the last field of the full name. In the standard
                                        // Name_Version_Architecture_ResourceId_PublisherId layout
                                        // this is the publisher id, so aumid becomes
                                        // identity_publisherId!appId, the family-name!app form
                                        // ActivateApplication takes.
                                        int positionOfUnderscore = package.Id.FullName.LastIndexOf("_");
                                        string realVersion = package.Id.FullName.Substring(positionOfUnderscore + 1);


                                        string aumid = string.Format("{0}_{1}!{2}", identityName, realVersion, appId);

                                        ApplicationActivationManager appManager = new ApplicationActivationManager();
                                        appManager.ActivateApplication(aumid, null, ActivateOptions.None, out pid);

                                        // A pid of 0 means no process was reported, so the form
                                        // stays open with the message; otherwise it exits.
                                        if (pid == 0)
                                        {
                                            display(3, @"unknown error");
                                        }
                                        else
                                        {
                                            Application.Exit();
                                        }
                                    }
                                }
                                catch(Exception)
                                {
                                    display(3, @"unknown error");
                                    break;
                                }
                                
                            }
                            else
                            {
                                display(3, @"Protocol syntax error. It should be something like daipp://windowsStoreWin8app?identityName=Identity?appID=ApplicationID?storeID=StoreID");
                            }
                            break;
                        }
                    case "INTERNALWIN8APP":
                        {
                            // Arguments are identity, app id and package path. The package path's
                            // folder also supplies version.txt, certificates and the Dependencies
                            // folder.
                            if (args.Length == 3)
                            {
                                string identityName = args[0].Split('=')[1];
                                string appId = args[1].Split('=')[1];
                                string inputPackageUri = args[2].Split('=')[1];
                                bool needRestoreData = false;
                                Windows.ApplicationModel.Package package = GetInstallationId(identityName);

                                // Only an installed package is checked for an update. If it is
                                // already current, package stays set and the installed app is
                                // launched below.
                                if (package != null)
                                {
                                    display(3, @"Validating access to the application package...");

                                    // we check if the application is already installed
                                    //we need to check if there is a new version before uninstalling.
                                    display(3, @"Checking the version of the application package onlie");

                                    // The folder is the text before the last backslash of the
                                    // package path.
                                    string local_path = inputPackageUri.Substring(0, inputPackageUri.LastIndexOf("\\"));

                                    // The first line of version.txt must hold four dot-separated
                                    // integers. A non-numeric part makes int.Parse throw on this
                                    // thread.
                                    string[] versionFile = Directory.GetFiles(local_path + "\\", "version.txt");
                                    if (versionFile != null && versionFile.Length > 0)
                                    {
                                        StreamReader sr = new StreamReader(versionFile[0]);
                                        if (null != sr)
                                        {
                                            string versionLine = sr.ReadLine();
                                            sr.Close();
                                            string[] versionArray = versionLine.Split('.');
                                            if (versionArray.Length!=4)
                                            {
                                                display(3,"Application version should be written like this 1.0.0.12 (major.minor.build.revision)");
                                            }
                                            else
                                            {
                                                int[] targetVersionParts = { int.Parse(versionArray[0]), int.Parse(versionArray[1]), int.Parse(versionArray[2]), int.Parse(versionArray[3]) };
                                                int[] installedVersionParts = { package.Id.Version.Major, package.Id.Version.Minor, package.Id.Version.Build, package.Id.Version.Revision };
                                                int versionComparison = 0;
                                                for (int part = 0; part < 4 && versionComparison == 0; part++)
                                                {
                                                    versionComparison = targetVersionParts[part].CompareTo(installedVersionParts[part]);
                                                }

                                                // we only update the package if the target version is bigger than installed one
                                                if (versionComparison > 0)
                                                {

                                                    display(3, "Backuping application data and settings");
                                                    // Removing the package deletes its LocalState and
                                                    // Settings folders under
                                                    // LOCALAPPDATA\Packages\<family>. Both are first
                                                    // moved to TEMP\CompanyStore, after old copies there
                                                    // are deleted, because Directory.Move fails when the
                                                    // target already exists.
                                                    string pathLocalState = System.Environment.GetEnvironmentVariable("LOCALAPPDATA") + "\\Packages\\" + package.Id.FamilyName + "\\LocalState";
                                                    string pathBackup = System.Environment.GetEnvironmentVariable("TEMP") + "\\CompanyStore";
                                                    string pathSettings = System.Environment.GetEnvironmentVariable("LOCALAPPDATA") + "\\Packages\\" + package.Id.FamilyName + "\\Settings";
                                                    if (!Directory.Exists(pathBackup))
                                                        Directory.CreateDirectory(pathBackup);
                                                    // cleanup the backup directory
                                                    if (Directory.Exists(pathBackup + "\\LocalState"))
                                                        Directory.Delete(pathBackup + "\\LocalState", true);
                                                    if (Directory.Exists(pathBackup + "\\Settings"))
                                                        Directory.Delete(pathBackup + "\\Settings", true);
                                                    // move the package data in the backup directory
                                                    Directory.Move(pathLocalState, pathBackup + "\\LocalState");
                                                    Directory.Move(pathSettings, pathBackup + "\\Settings");

                                                    // Tells the install branch below to move the saved
                                                    // folders back into the new package.
                                                    needRestoreData = true;

                                                    PackageManager pm = new PackageManager();
                                                    // The Completed handler only signals the event. This
                                                    // thread blocks on WaitOne until removal ends, then
                                                    // reads the final Status.
                                                    IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> deploymentOperation = pm.RemovePackageAsync(package.Id.FullName);

                                                    ManualResetEvent opCompletedEvent = new ManualResetEvent(false);

                                                    display(3, @"Uninstalling " + identityName);
                                                    deploymentOperation.Completed = delegate (IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> depProgress, AsyncStatus status)
                                                    {
                                                        opCompletedEvent.Set();
                                                    };

                                                    opCompletedEvent.WaitOne();
                                                    opCompletedEvent.Close();
                                                    display(0, null);
                                                    Thread.Sleep(100);

                                                    // Completed and unknown statuses clear package so
                                                    // the install branch runs. Error and Canceled keep
                                                    // it, and the backup is moved straight back.
                                                    if (deploymentOperation.Status == AsyncStatus.Error)
                                                    {
                                                        var deploymentResult = deploymentOperation.GetResults();
                                                        display(3, @"Error code: " + deploymentOperation.ErrorCode + "\nError text: " + deploymentResult.ErrorText);
                                                    }
                                                    else if (deploymentOperation.Status == AsyncStatus.Canceled)
                                                    {
                                                        display(3, @"Uninstallation canceled");
                                                    }
                                                    else if (deploymentOperation.Status == AsyncStatus.Completed)
                                                    {
                                                        display(3, "Uninstallation succeeded");
                                                        package = null;
                                                    }
                                                    else
                                                    {
                                                        display(3, "Uninstallation status unknown");
                                                        package = null;
                                                    }	
                                                    if (package != null) // the package stays: its data goes back
                                                    {
                                                        Directory.Move(pathBackup + "\\LocalState", pathLocalState);
                                                        Directory.Move(pathBackup + "\\Settings", pathSettings);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                                // Reached when the package was never installed or was just
                                // removed.
                                if (package == null)
                                {
                                    IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> deploymentOperation = installApplicationPackage(identityName, inputPackageUri);
                                    Thread.Sleep(100);
                                    if (deploymentOperation.Status == AsyncStatus.Error)
                                    {
                                        var deploymentResult = deploymentOperation.GetResults();
                                        display(3, @"Error code: " + deploymentOperation.ErrorCode + "\nError text: " + deploymentResult.ErrorText);
                                    }
                                    else if (deploymentOperation.Status == AsyncStatus.Canceled)
                                    {
                                        display(3, @"Installation canceled");
                                    }
                                    else if (deploymentOperation.Status == AsyncStatus.Completed)
                                    {
                                        display(3, @"Installation succeeded");
                                        package = GetInstallationId(identityName);
                                    }
                                    else
                                    {
                                        display(3, @"Installation status unknown");

                                        package = GetInstallationId(identityName);
                                    }
                                    // The new install creates fresh LocalState and Settings
                                    // folders. They are deleted first so the saved copies can be
                                    // moved into their place.
                                    if (needRestoreData && package != null)
                                    {
                                        display(3, "Restoring application data and settings");
                                        string pathLocalState = System.Environment.GetEnvironmentVariable("LOCALAPPDATA") + "\\Packages\\" + package.Id.FamilyName + "\\LocalState";
                                        string pathBackup = System.Environment.GetEnvironmentVariable("TEMP") + "\\CompanyStore";
                                        string pathSettings = System.Environment.GetEnvironmentVariable("LOCALAPPDATA") + "\\Packages\\" + package.Id.FamilyName + "\\Settings";
                                        Directory.Delete(pathLocalState, true);
                                        Directory.Move(pathBackup + "\\LocalState", pathLocalState);
                                        Directory.Delete(pathSettings, true);
                                        Directory.Move(pathBackup + "\\Settings", pathSettings);
                                    }
                                }


                                // Launches whichever package is present, newly installed or
                                // untouched, then closes the form.
                                if (package != null)
                                {
                                    RunApplication(identityName, appId, package);
                                    Application.Exit();
                                }
                                else
                                {
                                    display(3, @"Unable to launch the application");
                                }
                            }
                            else
                            {
                                display(3, @"Protocol syntax error. It should be something like daipp://InternalWin8App?identityName=Identity?appID=ApplicationID?PackagePath=Path to the appx");
                            }
                            break;
                        }
                    default:
                        {
                            display(3, @"Unknown action.");
                            break;
                        }
                }
            }
            else
            {
                display(3, @"Protocol syntax error.");
            }
        }

        /// <summary>
        /// Runs testCertInstall on each .cer and then each .pfx in the package folder and gathers
        /// dependency .appx files. It then blocks until AddPackageAsync finishes, with the progress
        /// thread running meanwhile. The operation it returns has already ended, so callers read
        /// its Status directly.
        /// </summary>
        private Windows.Foundation.IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> installApplicationPackage(string identityName, string inputPackageUri)
        {

            bool dependenciesVerificationOK = true;
            display(3, @"Validating access to the application package...");
            display(3, @"Installing the certificate if needed");
            // Construct a Uri to the file selected by the user.
            string local_path = inputPackageUri.Substring(0, inputPackageUri.LastIndexOf("\\"));
            string[] files = Directory.GetFiles(local_path + "\\", "*.cer");
            foreach (string file in files)
            {
                // Check whether the signer's certificate is installed in the set of trusted roots.
                testCertInstall(file);
            }
            files = Directory.GetFiles(local_path + "\\", "*.pfx");
            foreach (string file in files)
            {
                // Check whether the signer's certificate is installed in the set of trusted roots.
                dependenciesVerificationOK = dependenciesVerificationOK && testCertInstall(file);
            }


            Uri fileUri = new Uri(inputPackageUri);

            // Add a dependency Uri for each dependency in the Dependencies folder option (deploy optional packages).
            // These should be built for the same platform architecture as the main package. 
            List<Uri> dependencyPackageFileUri = null;
            // Top-level .appx files are collected first. If an architecture subfolder exists, its
            // files replace that list.
            if (Directory.Exists(local_path + "\\Dependencies"))
            {
                display(3, @"Installing dependencies...");
                dependencyPackageFileUri = new List<Uri>();
                files = Directory.GetFiles(local_path + "\\Dependencies", "*.appx");
                foreach (string file in files)
                {
                    dependencyPackageFileUri.Add(new Uri(file));
                }

                // we force the x64 dependencies
                string LocalArchitecture = string.Empty;
                // AMD64 and x86 both map to "x64". For any other value LocalArchitecture stays
                // empty, and the second lookup reads the same Dependencies folder again.
                switch (System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE"))
                {
                    case @"AMD64":
                        LocalArchitecture = "x64";
                        break;
                    case @"x86":
                        {
                            LocalArchitecture = "x64";
                            break;
                        }
                }
                if (Directory.Exists(local_path + "\\Dependencies\\" + LocalArchitecture + "\\"))
                {
                    dependencyPackageFileUri = new List<Uri>();
                    files = Directory.GetFiles(local_path + "\\Dependencies\\" + LocalArchitecture + "\\", "*.appx");
                    foreach (string file in files)
                    {
                        dependencyPackageFileUri.Add(new Uri(file));
                    }
                }
            }


            // Get the current package manager.
            PackageManager packageManager = new PackageManager();

            // dependencyPackageFileUri stays null when no Dependencies folder exists.
            // ForceApplicationShutdown lets the deployment close running instances of the app.
            IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> deploymentOperation = packageManager.AddPackageAsync(fileUri, dependencyPackageFileUri, DeploymentOptions.ForceApplicationShutdown);

            ManualResetEvent opCompletedEvent = new ManualResetEvent(false);

            // Wait for the process itself not just the web framework call !
            display(1, identityName);

            deploymentOperation.Completed = delegate (IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> depProgress, AsyncStatus status)
            {
                opCompletedEvent.Set();
            };
            opCompletedEvent.WaitOne();
            opCompletedEvent.Close();
            display(0, null);

            return deploymentOperation;
        }

        /// <summary>
        /// Reports whether the current process token is in the built-in Administrators role.
        /// </summary>
        private bool IsAnAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Verify builds a chain for the certificate. If that fails, an administrator adds it to
        /// the machine's trusted root store directly, and anyone else is sent to install_cert.exe
        /// from this program's folder. That helper is started without waiting, so the final Verify
        /// may run before it has done anything.
        /// </summary>
        private bool testCertInstall(string certificateFile)
        {
            // Check whether the signer's certificate is installed in the set of trusted roots.
            var testCert = new X509Certificate2(certificateFile);
            if (!testCert.Verify())
            {
                if (!IsAnAdministrator())
                {
                    MessageBox.Show("You need administrative rights to install the certificate for this application." + Environment.NewLine + "If you don't have admin rigths please contact your administrator else please accept next prompt from application install_cert.exe");

                    display(3, "certificate path is " + certificateFile);


                    Process p = new Process();
                    // The helper is expected in the same folder as this executable. A missing file
                    // raises Win32Exception, which is shown in a message box.
                    p.StartInfo.FileName = Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf('\\')) + "\\install_cert.exe";
                    p.StartInfo.Arguments = "\"" + certificateFile + "\"";
                    try
                    {
                        p.Start();
                    }
                    catch (Win32Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(testCert);
                    store.Close();
                }
            }
            return testCert.Verify();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs on the UI thread through display. Element 3 appends a line, 2 advances the bar, 0
        /// stops the progress loop and 1 starts it on a new thread named by data. Other codes do
        /// nothing.
        /// </summary>
        private void UpdateUI(int element, object data)
        {
            switch (element)
            {
                case 3:
                    tbWorkload.AppendText(Environment.NewLine);
                    tbWorkload.AppendText(data.ToString());
                    break;
                case 2:
                    progress();
                    break;
                case 0:
                    installing = false;
                    break;
                case 1:
                    installing = true;
                    Thread backgroundThread = new Thread(new ParameterizedThreadStart(startProgress));
                    backgroundThread.Start(data);
                    break;
            }
        }

        /// <summary>
        /// BeginInvoke posts the call and returns at once, so worker threads never wait on the UI
        /// thread. Any exception, such as one raised after the form is gone, is swallowed and the
        /// update is dropped.
        /// </summary>
        internal void display(int element, object data)
        {
            try
            {
                this.BeginInvoke(new UpdateUIDelegate(UpdateUI), element, data);

            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Ticks the bar every 100 ms while installing is true, then reports the name as installed.
        /// Its last message comes after element 0 is processed.
        /// </summary>
        private void startProgress(object appName)
        {
            display(3, appName + "...");

            while (installing)
            {
                display(2, null);
                Thread.Sleep(100);
            }
            display(3, appName + " installed.");
        }

        /// <summary>
        /// Moves the bar in steps of 8 and wraps when the next step would pass Maximum. With the
        /// default Maximum of 100 the values run 0, 8, ..., 96, then back to 0.
        /// </summary>
        private void progress()
        {
            if (actionInProgress.Value + 8 > actionInProgress.Maximum)
            {
                actionInProgress.Value = 0;
            }
            else
            {
                actionInProgress.Value = actionInProgress.Value + 8;
            }
        }

        /// <summary>
        /// Builds the same identity_lastField!appId string as the store branch and asks
        /// ApplicationActivationManager to start it. The returned pid is not acted on.
        /// </summary>
        private void RunApplication(string identityName, string appId, Windows.ApplicationModel.Package package)
        {
            UInt32 pid = 0;

            int positionOfUnderscore = package.Id.FullName.LastIndexOf("_");
            string realVersion = package.Id.FullName.Substring(positionOfUnderscore + 1);


            string aumid = string.Format("{0}_{1}!{2}", identityName, realVersion, appId);

            ApplicationActivationManager appManager = new ApplicationActivationManager();
            appManager.ActivateApplication(aumid, null, ActivateOptions.None, out pid);

            if (pid == 0)
            {
            }
        }

        /// <summary>
        /// Replaces the workload box with the whole file text. IOExceptions are only written to the
        /// debug output; other exceptions go back to MainForm_Load.
        /// </summary>
        private void ShowParametersFromFile(string filename)
        {
            try
            {
                using (StreamReader sr = new StreamReader(filename))
                {
                    string xml = sr.ReadToEnd();
                    tbWorkload.Text = xml;
                }
            }
            catch (IOException ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// The prefix test is case-sensitive. Protocol work goes to a background thread so Load can
        /// return while installs block. Any other workload is treated as a file path and read on
        /// the UI thread.
        /// </summary>
        private void ExecuteWorkload(string workload)
        {
            System.Diagnostics.Debug.WriteLine(workload);
            if (workload.StartsWith(REG_DESKTOP_PROTOCOL))
            {
                Thread backgroundThread = new Thread(new ParameterizedThreadStart(ExecuteProtocol));
                backgroundThread.Start(workload);
                return;
            }

            ShowParametersFromFile(workload);
        }


        #endregion
    }
}
