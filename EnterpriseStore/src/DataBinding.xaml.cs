/*
 * Acts as the WPF application object that holds shared state for the main window. At startup it
 * asks for the current user's installed packages, wraps each one as an AppPackage and keeps those
 * with at least one app. It then opens MainWindow, passing itself in so the window can read and
 * write the selection properties and the configuration object. A private method can serialize the
 * configuration object to an XML file with DataContractSerializer.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Principal;
using System.Collections.Generic;
using System.Collections;
using Windows.Management.Deployment;
using System.Xml;
using Microsoft.Win32;

using Windows.ApplicationModel;

namespace Enterprise_Store
{
    public partial class DataBinding : Application
    {
        List<AppPackage> installedApps;
        xmlConfFile w8csConf;
        AppPackage currentApp, installedSelectedItem, w8csSelectedItem;  // this is selected item in the XML Options List

        private void AppStartup(object sender, StartupEventArgs args)
        {
            // The installed list is filled before the window is built, so InstalledApps is already
            // populated when MainWindow receives this instance.
            LoadInstalledApps();

            MainWindow window = new MainWindow(this);
            
            window.Show();
                        
            // The configuration object is created only after Show, so anything that reads W8CSConf
            // while MainWindow is being constructed gets null.
            w8csConf = new xmlConfFile();
        }
        public AppPackage CurrentApp
        {                                    // this is selected item in the App Options list
            get { return currentApp; }
            set { currentApp = value; }
        }
        public AppPackage InstalledSelectedItem
        {                                    // this is selected item in the App Options list
            get { return installedSelectedItem; }
            set { installedSelectedItem = value; }
        }
        public AppPackage W8CSSelectedItem
        {                                    // this is selected item in the App Options list
            get { return w8csSelectedItem; }
            set { w8csSelectedItem = value; }
        }
        public xmlConfFile W8CSConf
        {
            get { return w8csConf; }
            set { w8csConf = value; }
        }

        public List<AppPackage> InstalledApps {                        // complete list of all applications installed
            get { return installedApps; }
            set { installedApps = value; }
        }

        private void LoadInstalledApps()
        {
            // Get a list of all of the packages installed for the current user.
            PackageManager PackageMgr = new PackageManager();

            // The query uses the current Windows user's SID string, so packages installed only for
            // other users are not listed.
            IEnumerable<Package> Pkgs = PackageMgr.FindPackagesForUser(System.Security.Principal.WindowsIdentity.GetCurrent().User.Value);

            installedApps = new List<AppPackage>();
            AppPackage node = null;

            foreach (Package Pkg in Pkgs)
            {
                node = new AppPackage(Pkg);

                // A package whose AppList is empty is dropped and never reaches InstalledApps.
                if (node.AppList.Count != 0)
                {
                    installedApps.Add(node);
                }
            }
        }

        private void writeW8CSConfFile()
        {
            // FileMode.Create replaces any existing file at this fixed path, and the folder must
            // already exist or the constructor throws.
            FileStream outfile = new FileStream("c:\\temp\\testapp.xml", FileMode.Create);

            XmlDictionaryWriter writer = XmlDictionaryWriter.CreateTextWriter(outfile);
            DataContractSerializer ser = new DataContractSerializer(typeof(xmlConfFile));
            ser.WriteObject(writer, this.w8csConf);

            Console.WriteLine("Finished writing object.");
            // The writer is closed before the stream so its buffered XML is written into the file
            // first.
            writer.Close();
            outfile.Close();

        }
    }
}
