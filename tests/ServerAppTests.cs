/*
 * Drives ServerApp.exe from the outside. The constructor gives each test a fresh folder, points
 * the per-user folders and the Mono registry into it, and compiles Tool.exe, which appends
 * "working directory|arguments" to started.txt. Tests either launch ServerApp with a daipp URL or
 * workload path and then read started.txt, the package folders under local\Packages and the
 * registry's values.xml files, or they build MainForm by reflection in this process and read its
 * text box. Dispose deletes the folder, so no state carries from one test to the next.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.CSharp;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ServerApp.exe runs as a child process with its own LOCALAPPDATA, TEMP and registry; where the
    /// result is only a message in the window, the form runs in this process.
    /// </summary>
    public class ServerAppTests : IDisposable
    {
        private static readonly string ServerApp = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerApp.exe");
        /// <summary>
        /// A random name per test instance keeps installed packages, registry keys and started.txt
        /// of one test out of another.
        /// </summary>
        private readonly string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string tool;

        public ServerAppTests()
        {
            Directory.CreateDirectory(Path.Combine(home, "temp"));
            // Environment variables set here are inherited by ServerApp, which is started without
            // the shell, and in turn by the programs it launches, so all of them use the test
            // folder.
            Environment.SetEnvironmentVariable("LOCALAPPDATA", Path.Combine(home, "local"));
            Environment.SetEnvironmentVariable("TEMP", Path.Combine(home, "temp"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(home, "registry"));
            // Tool.exe reads STARTED to know which file to append to.
            Environment.SetEnvironmentVariable("STARTED", Path.Combine(home, "started.txt"));
            Environment.SetEnvironmentVariable("PROCESSOR_ARCHITECTURE", "AMD64"); // as 64-bit Windows sets it

            // A tiny program that notes where it ran and with which arguments.
            tool = Path.Combine(home, "Tool.exe");
            // Tool writes one line per run; run from the test folder with "one --two=2" it appends
            // "<home>|one --two=2".
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = tool },
                "class Tool { static void Main(string[] a) { System.IO.File.AppendAllText(System.Environment.GetEnvironmentVariable(\"STARTED\"), System.Environment.CurrentDirectory + \"|\" + string.Join(\" \", a) + \"\\n\"); } }");
            Assert.False(results.Errors.HasErrors);
        }

        public void Dispose()
        {
            Directory.Delete(home, true);
        }

        private string[] Started
        {
            // A missing file means nothing has been started yet, so this gives an empty array
            // rather than throwing.
            get { return File.Exists(Path.Combine(home, "started.txt")) ? File.ReadAllLines(Path.Combine(home, "started.txt")) : new string[0]; }
        }

        private string Installed(string name)
        {
            // An installed package's folder is its family name, Name + "_" + publisher id. Single
            // fails the test when the package is not installed, or when more than one folder
            // matches.
            return Directory.GetDirectories(Path.Combine(home, "local", "Packages"), name + "_*").Single();
        }

        /// <summary>Writes an .appx: a manifest and Tool.exe as the application App.</summary>
        private string Package(string folder, string name, string version)
        {
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, name + ".appx");
            // ZipArchiveMode.Create cannot open an existing file, so removing the old .appx lets a
            // test rebuild the same package with another version.
            File.Delete(file);
            using (ZipArchive archive = ZipFile.Open(file, ZipArchiveMode.Create))
            {
                using (StreamWriter manifest = new StreamWriter(archive.CreateEntry("AppxManifest.xml").Open()))
                {
                    manifest.Write("<Package xmlns='http://schemas.microsoft.com/appx/2010/manifest'><Identity Name='" + name + "' Version='" + version
                        + "' Publisher='CN=Acme' ProcessorArchitecture='neutral'/><Applications><Application Id='App' Executable='Tool.exe'/></Applications></Package>");
                }
                // Executable='Tool.exe' in the manifest names this entry, so activating the
                // application runs Tool from the installed folder.
                archive.CreateEntryFromFile(tool, "Tool.exe");
            }
            return file;
        }

        private string InternalApp(string name)
        {
            return "daipp://InternalWin8App?identityName=" + name + "?appID=App?PackagePath=" + Path.Combine(home, "pkg") + "\\" + name + ".appx";
        }

        private Process Start(string workload)
        {
            ProcessStartInfo start = new ProcessStartInfo(ServerApp, Uri.EscapeDataString(workload)) { UseShellExecute = false, WorkingDirectory = home };
            return Process.Start(start);
        }

        /// <summary>Starts ServerApp with the workload, URL-encoded as a browser hands it over; true when its window closed.</summary>
        private bool Closes(string workload)
        {
            using (Process serverApp = Start(workload))
            {
                // The wait is bounded at 30 seconds; a ServerApp still open then is killed so the
                // test cannot hang, and the false result fails its assertion.
                bool exited = serverApp.WaitForExit(30000);
                if (!exited) serverApp.Kill();
                Thread.Sleep(500); // the started program notes its start
                return exited;
            }
        }

        /// <summary>Runs a workload with the form in this process and returns the window's text.</summary>
        private static string Show(string workload)
        {
            // The form is created but never shown, so only what the workload writes into its
            // controls can be checked.
            using (Form form = (Form)Activator.CreateInstance(Type.GetType("ServerApp.MainForm, ServerApp")))
            {
                // Reading Handle creates the window without displaying it, which the form needs
                // before messages can be sent or posted to it.
                IntPtr handle = form.Handle;
                // The choice goes by prefix: daipp URLs go to the protocol handler, and anything
                // else is treated as a workload file path.
                string method = workload.StartsWith("daipp") ? "ExecuteProtocol" : "ExecuteWorkload";
                form.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { workload });
                // Ten rounds of message pumping, about half a second, let work that reports back
                // through the message loop reach the text box before it is read.
                for (int i = 0; i < 10; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
                // The control is looked up by its name, so renaming tbWorkload in the form breaks
                // every test that uses Show.
                return form.Controls["tbWorkload"].Text;
            }
        }

        [Fact]
        public void WithoutWorkloadTheWindowOpensAndRegistersProtocolAndFileType()
        {
            string classes = Path.Combine(home, "registry", "ClassesRoot");
            // values.xml stores the quotes as XML entities, so the expected command is the quoted
            // exe path followed by %1.
            string command = "&quot;" + ServerApp + "&quot; %1";
            using (Process serverApp = Start(""))
            {
                // This polls up to 300 times at 100 ms, about 30 seconds, for the last key the
                // test checks, then gives 500 ms more for the writes to finish.
                for (int i = 0; i < 300 && !File.Exists(Path.Combine(classes, "daipp", "shell", "open", "command", "values.xml")); i++) Thread.Sleep(100);
                Thread.Sleep(500);
                // With no workload ServerApp has to stay open; it is killed here because nothing
                // else would close it.
                Assert.False(serverApp.HasExited);
                serverApp.Kill();
            }

            Assert.Contains("URL:Desktop Application Inter-Process Protocol", File.ReadAllText(Path.Combine(classes, "daipp", "values.xml")));
            Assert.Contains(command, File.ReadAllText(Path.Combine(classes, "daipp", "shell", "open", "command", "values.xml")));
            // The file extension key must name the class key, which in turn carries the
            // description and the open command.
            Assert.Contains(">ServerApp.StoreAppWorkload-Acme<", File.ReadAllText(Path.Combine(classes, ".storeappworkload-acme", "values.xml")));
            Assert.Contains(">StoreApp Request Workload<", File.ReadAllText(Path.Combine(classes, "serverapp.storeappworkload-acme", "values.xml")));
            Assert.Contains(command, File.ReadAllText(Path.Combine(classes, "serverapp.storeappworkload-acme", "shell", "open", "command", "values.xml")));
        }

        [Fact]
        public void AWorkloadFileShowsItsText()
        {
            File.WriteAllText(Path.Combine(home, "job.StoreAppWorkload-Acme"), "<workload>1</workload>");

            Assert.Equal("<workload>1</workload>", Show(Path.Combine(home, "job.StoreAppWorkload-Acme")));
            // A path to no file leaves the text box empty instead of showing an error.
            Assert.Equal("", Show(Path.Combine(home, "missing.StoreAppWorkload-Acme")));
        }

        [Fact]
        public void WindowsLegacyAppStartsTheProgramWithItsArguments()
        {
            Assert.True(Closes("daipp://WindowsLegacyApp?exePath=" + home + "\\Tool.exe one --two=2"));
            // Exactly one run is recorded: Tool worked in the test folder and received everything
            // after the exe path as its arguments.
            Assert.Equal(new[] { home + "|one --two=2" }, Started);
        }

        [Fact]
        public void DebugFlagIsRemovedWhateverItsCaseAndTheWorkloadRuns()
        {
            // "?Debug=TRUE" vanishes from the arguments even in upper case, and the program is
            // still started.
            Assert.True(Closes("daipp://WindowsLegacyApp?exePath=" + home + "\\Tool.exe Mixed Case?Debug=TRUE"));
            Assert.Equal(new[] { home + "|Mixed Case" }, Started);
        }

        [Fact]
        public void InternalWin8AppInstallsThePackageWithItsDependenciesAndActivatesIt()
        {
            // The dependency goes into Dependencies\x64 beside the main package, the place this
            // test expects ServerApp to look for it.
            Package(Path.Combine(home, "pkg", "Dependencies", "x64"), "Acme.Dependency", "1.0.0.0");
            Package(Path.Combine(home, "pkg"), "Acme.Tool", "1.0.0.0");

            Assert.True(Closes(InternalApp("Acme.Tool")));

            string installed = Installed("Acme.Tool");
            Assert.True(Directory.Exists(Path.Combine(installed, "LocalState")) && Directory.Exists(Path.Combine(installed, "Settings")));
            Assert.True(File.Exists(Path.Combine(Installed("Acme.Dependency"), "AppxManifest.xml")));
            // Only the main application is activated: one run, in its installed folder, with no
            // arguments.
            Assert.Equal(new[] { installed + "|" }, Started);
        }

        [Fact]
        public void InternalWin8AppUpdatesToANewerVersionOnlyAndKeepsTheAppData()
        {
            Package(Path.Combine(home, "pkg"), "Acme.Tool", "1.0.0.0");
            Assert.True(Closes(InternalApp("Acme.Tool")));
            string installed = Installed("Acme.Tool");
            File.WriteAllText(Path.Combine(installed, "LocalState", "data.txt"), "kept");
            File.WriteAllText(Path.Combine(installed, "Settings", "settings.dat"), "kept");

            Package(Path.Combine(home, "pkg"), "Acme.Tool", "1.0.1.0");
            // version.txt beside the package gives the version ServerApp compares with the
            // installed one; here it is higher, so the update happens.
            File.WriteAllText(Path.Combine(home, "pkg", "version.txt"), "1.0.1.0");
            Assert.True(Closes(InternalApp("Acme.Tool")));
            Assert.Contains("Version='1.0.1.0'", File.ReadAllText(Path.Combine(installed, "AppxManifest.xml")));
            // The files written after the first install survive the update in both LocalState and
            // Settings.
            Assert.Equal("kept", File.ReadAllText(Path.Combine(installed, "LocalState", "data.txt")));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(installed, "Settings", "settings.dat")));

            // The same version again: the installed one is activated as it is.
            Package(Path.Combine(home, "pkg"), "Acme.Tool", "1.0.2.0");
            File.WriteAllText(Path.Combine(home, "pkg", "version.txt"), "1.0.1.0");
            Assert.True(Closes(InternalApp("Acme.Tool")));
            Assert.Contains("Version='1.0.1.0'", File.ReadAllText(Path.Combine(installed, "AppxManifest.xml")));
            // Three activations in total: the first install, the update and the unchanged run.
            Assert.Equal(3, Started.Length);
        }

        [Fact]
        public void WindowsStoreWin8AppActivatesAnInstalledApp()
        {
            Package(Path.Combine(home, "pkg"), "Acme.Tool", "1.0.0.0");
            Assert.True(Closes(InternalApp("Acme.Tool")));

            // This URL uses '&' between parameters, unlike the InternalWin8App form above. It
            // activates the package installed just before, without any package path.
            Assert.True(Closes("daipp://WindowsStoreWin8App?identityName=Acme.Tool&appID=App&storeID=Acme.Tool_x"));
            Assert.Equal(2, Started.Length);
        }

        [Fact]
        public void ProtocolErrorsShowTheirMessage()
        {
            Assert.Contains("Unknown action.", Show("daipp://Nothing?a=b"));
            Assert.Contains("Protocol syntax error.", Show("daipp://WindowsLegacyApp"));
            // The same action written with '?' separators is refused with the syntax message.
            Assert.Contains("Protocol syntax error. It should be something like daipp://windowsStoreWin8app", Show("daipp://WindowsStoreWin8App?identityName=a?appID=b"));
            Assert.Contains("Attention the file " + home + "\\None.exe does not exist", Show("daipp://WindowsLegacyApp?exePath=" + home + "\\None.exe"));
            Assert.Contains("Protocol syntax error. It should be something like daipp://WindowsLegacyApp", Show("daipp://WindowsLegacyApp?exePath=" + home + "\\Tool"));

            // The content is not a zip, so installing the package fails.
            File.WriteAllText(Path.Combine(home, "Broken.appx"), "not a zip");
            string shown = Show("daipp://InternalWin8App?identityName=Broken?appID=App?PackagePath=" + home + "\\Broken.appx");
            // The failure's code and its text are both shown, and the window still ends with the
            // "installed." line.
            Assert.Contains("Error code: ", shown);
            Assert.Contains("\nError text: ", shown);
            Assert.Contains("\nUnable to launch the application", shown);
            Assert.Contains("\nBroken installed.", shown); // the progress ends
        }

        [Fact]
        public void AMalformedVersionFileShowsItsMessage()
        {
            Package(Path.Combine(home, "pkg"), "Acme.Tool", "1.0.0.0");
            Assert.True(Closes(InternalApp("Acme.Tool")));
            // "1.1" has two parts where four are expected, so ServerApp reports the format instead
            // of comparing versions.
            File.WriteAllText(Path.Combine(home, "pkg", "version.txt"), "1.1");

            Assert.Contains("Application version should be written like this 1.0.0.12", Show(InternalApp("Acme.Tool")));
        }
    }
}
