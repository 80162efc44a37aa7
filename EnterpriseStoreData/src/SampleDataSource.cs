/*
 * Builds an in-memory list of application groups and their items from an XML store-structure file,
 * and reads app settings and a company name from the same file. A single static instance is
 * created during type initialization, and its constructor starts an async load that adds groups to
 * AllGroups in the background, so the static lookups can see an empty or partly filled collection
 * until that load ends. The chosen StorageFile is cached in a static field shared by loadData,
 * loadSettings and getCompanyName. Whichever of them runs first picks the local-state
 * configuration file if present, else the packaged asset, and later calls reuse that choice. Read
 * failures set a static error string that getError returns once and clears.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Data.Xml.Dom;

namespace Enterprise_Store.Data
{
    /// <summary>
    /// Loads the store data from an XML file.
    /// The user's configuration file in the local state is used first; if it doesn't exist, Assets\\StoreStructure.xml packaged with the app is used.
    /// </summary>

    public sealed class SampleDataSource
    {
        /// <summary>
        /// The one instance behind every static lookup; creating it starts loadData, so reading
        /// AllGroups through GetGroups, GetGroup or GetItem never needs an explicit load call.
        /// </summary>
        private static SampleDataSource _sampleDataSource = new SampleDataSource();
        /// <summary>
        /// Cached configuration file, null until one of the three loaders finds a file. Nothing in
        /// this class sets it back to null, so once chosen, the same file is used for the app's
        /// lifetime unless other code in the assembly resets it.
        /// </summary>
        internal static StorageFile file = null;

        /// <summary>
        /// Set when the XML or its settings cannot be read and cleared by getError, so each error
        /// is reported once.
        /// </summary>
        private static string _error = null;

        /// <summary>
        /// An ObservableCollection raises change notifications, so anything bound to it sees each
        /// group as loadData adds it, after the constructor has already returned.
        /// </summary>
        private ObservableCollection<SampleDataGroup> _allGroups = new ObservableCollection<SampleDataGroup>();
        public ObservableCollection<SampleDataGroup> AllGroups
        {
            get { return this._allGroups; }
        }

        public static IEnumerable<SampleDataGroup> GetGroups(string uniqueId)
        {
            // Any other id throws, and a null id throws NullReferenceException from the Equals
            // call before the check can report anything.
            if (!uniqueId.Equals("AllGroups")) throw new ArgumentException("Only 'AllGroups' is supported as a collection of groups");

            return _sampleDataSource.AllGroups;
        }

        public static SampleDataGroup GetGroup(string uniqueId)
        {
            // Simple linear search is acceptable for small data sets
            var matches = _sampleDataSource.AllGroups.Where((group) => group.UniqueId.Equals(uniqueId));
            if (matches.Count() == 1) return matches.First();
            return null;
        }

        public static SampleDataItem GetItem(string uniqueId)
        {
            // Simple linear search is acceptable for small data sets
            var matches = _sampleDataSource.AllGroups.SelectMany(group => group.Items).Where((item) => item.UniqueId.Equals(uniqueId));
            // Searches items across every group. The same item name in two groups counts as two
            // matches and gives null.
            if (matches.Count() == 1) return matches.First();
            return null;
        }

        public SampleDataSource()
        {
            // loadData is async void, so this call returns at its first await that doesn't finish
            // at once; the rest of the load runs later and cannot be awaited by callers.
            loadData();
        }

        /// <summary>
        /// Resolves the file, parses it, and turns each ApplicationGroup element into a
        /// SampleDataGroup with one SampleDataItem per named child element. It returns with no
        /// groups when no file exists or the XML fails to parse.
        /// </summary>
        private async void loadData()
        {
            XmlDocument xmlDoc = null;
            XmlNodeList xmlApplicationGroup = null;
            int xmlApplicationGroupCount = 0;
            int xmlItemCount = 0;

            //
            // Gets the user Structure file first. If doesn't exist, then will gets the App's Store Strucutre that needs to be packaged with the app
            
            if (file == null)
            {
                try 
                {
                    // GetFileAsync throws FileNotFoundException for a missing file; swallowing it
                    // leaves file null so the packaged fallback below is tried.
                    file = await ApplicationData.Current.LocalFolder.GetFileAsync(App.ConfigurationFile);
                } 
                catch (FileNotFoundException) 
                {
                }
            }

            if (file == null)
            {
                try
                {
                    file = await Windows.ApplicationModel.Package.Current.InstalledLocation.GetFileAsync("Assets\\StoreStructure.xml");
                }
                catch (FileNotFoundException)
                {
                }
            }
            
            if (file != null) 
            { 
                try
                { 
                    xmlDoc = await Windows.Data.Xml.Dom.XmlDocument.LoadFromFileAsync(file);
                }
                catch (Exception)
                {
                    _error = App.errorXMLEncoding;
                }
                if (xmlDoc != null)
                {
                    // The path selects ApplicationGroup elements that are direct children of any
                    // element named xml, at any depth.
                    xmlApplicationGroup = xmlDoc.SelectNodes("//xml/ApplicationGroup");
                    xmlApplicationGroupCount = xmlApplicationGroup.Count();
                }
            }
            else
            {
                // No file was found in either place; this returns without setting _error, so
                // getError reports nothing for this case.
                return;
            }

            if (xmlApplicationGroup == null)
            {
                return;
            }

            string ApplicationGroupName = "";
            string ApplicationGroupDescription = "";
            string ApplicationGroupLogo = "";

            for (int i = 0; i < xmlApplicationGroupCount; i++)
            {
                // Get Application Group Attibutes of attributes: Name, Descrption, Image. 
                // If none exist, then build a name for the standard around the var i
                if (xmlApplicationGroup.ElementAt(i).Attributes.GetNamedItem("name") != null)
                {
                    ApplicationGroupName = xmlApplicationGroup.ElementAt(i).Attributes.GetNamedItem("name").InnerText;
                }
                else
                {
                    // The index is zero-based, so the third unnamed group becomes "Application
                    // Group 2".
                    ApplicationGroupName = "Application Group " + i.ToString();
                }

                // Get application Group  description, if none, then set to Empty String
                if (xmlApplicationGroup.ElementAt(i).Attributes.GetNamedItem("description") != null)
                {
                    ApplicationGroupDescription = xmlApplicationGroup.ElementAt(i).Attributes.GetNamedItem("description").InnerText;
                }
                else
                {
                    ApplicationGroupDescription = "";
                }

                // Get Application Group Image and does logic about which URL
                if (xmlApplicationGroup.ElementAt(i).Attributes.GetNamedItem("image") != null)
                {
                    ApplicationGroupLogo = xmlApplicationGroup.ElementAt(i).Attributes.GetNamedItem("image").InnerText;
                    // Resolution order for the image value: an absolute URI is kept as is;
                    // "WindowsStore" in any letter case maps to the packaged WindowsStore.png; a
                    // value containing "local\" points into the app's local folder; anything else
                    // is treated as a file in Assets. For example "local\banner.png" becomes the
                    // LocalFolder path plus "\banner.png", and "banner.png" becomes
                    // "Assets/banner.png".
                    if (!Uri.IsWellFormedUriString(ApplicationGroupLogo, UriKind.Absolute))
                    {
                        if (ApplicationGroupLogo.ToUpper() == "WINDOWSSTORE")
                        {
                            ApplicationGroupLogo = "Assets/WindowsStore.png";
                        }
                        else
                        {
                            if (ApplicationGroupLogo.Contains("local" + "\\")) 
                            {
                                // Keeps only the text after the first backslash and appends it to
                                // the local folder path. The "local\" test is case-sensitive, so
                                // "Local\x.png" falls through to the Assets branch.
                                ApplicationGroupLogo = ApplicationData.Current.LocalFolder.Path + "\\" + ApplicationGroupLogo.Substring(ApplicationGroupLogo.IndexOf("\\") + 1);
                            }
                            else
                            {
                                ApplicationGroupLogo = "Assets/" + ApplicationGroupLogo;
                            }
                        }
                    }
                    else
                    {
                        // Re-reads the same attribute text, so an absolute URI reaches the group
                        // unchanged.
                        ApplicationGroupLogo = xmlApplicationGroup.ElementAt(i).Attributes.GetNamedItem("image").InnerText;
                    }
                }
                else
                {
                    ApplicationGroupLogo = "";
                }
                SampleDataGroup groupX = new SampleDataGroup(ApplicationGroupName, ApplicationGroupName, "", ApplicationGroupLogo, ApplicationGroupDescription);

                // Get all the child nodes of the ApplicationGroup i
                XmlNodeList list_Nodes = xmlApplicationGroup.ElementAt(i).ChildNodes;
                // ChildNodes also includes text and comment nodes such as the whitespace between
                // elements, so the count here can exceed the number of items.
                xmlItemCount = list_Nodes.Count();


                for (uint j = 0; j < xmlItemCount; j++)
                {
                    // Compares the runtime type name as a string so that only element children
                    // become items; text and comment nodes are skipped.
                    if (list_Nodes.Item(j).GetType().ToString() == "Windows.Data.Xml.Dom.XmlElement")
                    {
                        string AppName = "";
                        string AppLogo = "";
                        string AppShortDescription = "";
                        string AppHyperLink = "";
                        string AppStoreID = "";

                        // Get the Name which will both be the Title, and the UniqueID
                        if (list_Nodes.Item(j).SelectSingleNode("Name") != null && list_Nodes.Item(j).SelectSingleNode("Name").InnerText != "")
                        {
                            // Children without a Name element, or with an empty one, never reach
                            // this branch and are left out of the group.
                            AppName = list_Nodes.Item(j).SelectSingleNode("Name").InnerText;

                            if (list_Nodes.Item(j).SelectSingleNode("Logo") != null)
                            {
                                if (list_Nodes.Item(j).SelectSingleNode("Logo").InnerText == "")
                                {
                                    AppLogo = "Assets/LightBlue.png";
                                }
                                else
                                {
                                    AppLogo = list_Nodes.Item(j).SelectSingleNode("Logo").InnerText.Replace("??", "&");
                                    if (!Uri.IsWellFormedUriString(AppLogo, UriKind.Absolute))
                                    {
                                        // Known short names map to packaged files with their
                                        // extensions; the match is case-sensitive, and "lync15"
                                        // maps to a file spelled "Lync15.png". Any other relative
                                        // value follows the same local-folder or Assets rule as
                                        // group images, without the WindowsStore case.
                                        switch (AppLogo)
                                        {
                                            case "skype-logo-graduated":
                                                AppLogo = "Assets/skype-logo-graduated.jpg";
                                                break;
                                            case "Logo150x150":
                                                AppLogo = "Assets/Logo150x150.png";
                                                break;
                                            case "MediumGreen":
                                                AppLogo = "Assets/MediumGreen.png";
                                                break;
                                            case "LightPurple":
                                                AppLogo = "Assets/LightPurple.png";
                                                break;
                                            case "LightBlue":
                                                AppLogo = "Assets/LightBlue.png";
                                                break;
                                            case "lync15":
                                                AppLogo = "Assets/Lync15.png";
                                                break;
                                            default:
                                                if (AppLogo.Contains("local" + "\\")) 
                                                {
                                                    AppLogo = ApplicationData.Current.LocalFolder.Path + "\\" + AppLogo.Substring(AppLogo.IndexOf("\\") + 1);
                                                }
                                                else
                                                {
                                                    AppLogo = "Assets/" + AppLogo;                                               
                                                }
                                                break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // No Logo element at all gives the LightBlue default.
                                AppLogo = "Assets/LightBlue.png";
                            }

                            // Get the Descripton
                            if (list_Nodes.Item(j).SelectSingleNode("ShortDescription") != null)
                            {
                                AppShortDescription = list_Nodes.Item(j).SelectSingleNode("ShortDescription").InnerText;
                            }
                            else
                            {
                                AppShortDescription = "";
                            }

                            // Get the HyperLink
                            if (list_Nodes.Item(j).SelectSingleNode("HyperLink") != null)
                            {
                                // Uses the same "??" to "&" substitution as logos, so query
                                // strings in links can carry several parameters.
                                AppHyperLink = list_Nodes.Item(j).SelectSingleNode("HyperLink").InnerText.Replace("??", "&");
                            }
                            else
                            {
                                AppHyperLink = "";
                            }

                            // Get the AppStoreID
                            if (list_Nodes.Item(j).SelectSingleNode("MSStoreID") != null)
                            {
                                // A missing MSStoreID element leaves the id as an empty string
                                // rather than null.
                                AppStoreID = list_Nodes.Item(j).SelectSingleNode("MSStoreID").InnerText;
                            }
                            else
                            {
                                AppStoreID = "";
                            }

                            // Create New Sample Data Application Item
                            groupX.Items.Add(new SampleDataItem(
                                AppName, AppName, AppShortDescription, AppLogo, AppHyperLink, AppStoreID, groupX));
                        }
                    }
                }
                // Add the Application Group to the full list of Application Groups returned in Windows MetroInterface Format
                this.AllGroups.Add(groupX);
            }
        }


        /// <summary>
        /// Reads the Settings section into static App fields. It returns a Task, unlike loadData,
        /// so callers can await it. A parse error or a throw partway through records
        /// errorXMLEncoding and leaves the rest of the settings unread.
        /// </summary>
        internal static async Task loadSettings()
        {

            XmlDocument xmlDoc = null;

            if (file == null)
            {
                try
                {
                    file = await ApplicationData.Current.LocalFolder.GetFileAsync(App.ConfigurationFile);
                }
                catch (FileNotFoundException)
                {
                }
            }

            if (file == null)
            {
                try
                {
                    file = await Windows.ApplicationModel.Package.Current.InstalledLocation.GetFileAsync("Assets\\StoreStructure.xml");
                }
                catch  (FileNotFoundException)
                {
                }
            }

            if (file != null)
            {
                try
                {
                    xmlDoc = await Windows.Data.Xml.Dom.XmlDocument.LoadFromFileAsync(file);
                    if (xmlDoc != null)
                    {
                        XmlNodeList xmlErrorMessages =  xmlDoc.SelectNodes("//xml/Settings/ErrorMessages/Error");
                        if (xmlErrorMessages != null)
                        {
                            int xmlErrorMessagesCount = xmlErrorMessages.Count();
                            for (uint i = 0; i < xmlErrorMessagesCount; i++)
                            {
                                // Every Error element must carry a name attribute; one without it
                                // throws here, and the outer catch skips all remaining settings
                                // and records the error for getError.
                                if (xmlErrorMessages.Item(i).Attributes.GetNamedItem("name").InnerText=="URIFormatException")
                                {
                                    // Only an Error named "URIFormatException" is used; if several
                                    // have that name, the last one in document order wins.
                                    App.errorURIMessage = xmlErrorMessages.Item(i).InnerText;
                                }
                            }
                        }

                        IXmlNode DisplayPrivacyPolicy = xmlDoc.SelectSingleNode("//xml/Settings/DisplayPrivacyPolicy");
                        if (DisplayPrivacyPolicy != null)
                        {
                            // Only the text "NO" after trimming, in any letter case, turns the
                            // policy off. For example " no " gives false, while "false" or an
                            // empty element gives true.
                            App.displayPrivacyPolicy = DisplayPrivacyPolicy.InnerText.Trim().ToUpper().CompareTo("NO") == 0 ? false : true;
                        }

                        // The margin is read under two element names. The correctly spelled one is
                        // read second, so when both exist its value wins.
                        IXmlNode gridMargin = xmlDoc.SelectSingleNode("//xml/Settings/StoryBoardLayout_GridMaring");
                        if (gridMargin != null)
                        {
                            App.itemGridViewMargin = gridMargin.InnerText.Trim();
                        }

                        gridMargin = xmlDoc.SelectSingleNode("//xml/Settings/StoryBoardLayout_GridMargin");
                        if (gridMargin != null)
                        {
                            App.itemGridViewMargin = gridMargin.InnerText.Trim();
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception, including the missing name attribute described above, lands
                    // here; settings assigned before the throw keep their new values.
                    _error = App.errorXMLEncoding;
                }
            }

        }

        /// <summary>
        /// Reloads and parses the file on every call rather than reusing loadData's document.
        /// Returns the companyName attribute of the first xml element, or an empty string when
        /// there is no file, no attribute or a read error.
        /// </summary>
        public static async Task<string> getCompanyName()
        {

            XmlDocument xmlDoc = null;

            if (file == null)
            {
                try
                {
                    file = await ApplicationData.Current.LocalFolder.GetFileAsync(App.ConfigurationFile);
                }
                catch (FileNotFoundException)
                {
                }
            }

            if (file == null)
            {
                try
                {
                    file = await Windows.ApplicationModel.Package.Current.InstalledLocation.GetFileAsync("Assets\\StoreStructure.xml");
                }
                catch (FileNotFoundException)
                {
                }
            }

            if (file != null)
            {
                try
                {
                    xmlDoc = await Windows.Data.Xml.Dom.XmlDocument.LoadFromFileAsync(file);
                    if (xmlDoc != null)
                    {
                        // When the document has no xml element, SelectSingleNode returns null and
                        // reading Attributes throws NullReferenceException, which the catch below
                        // turns into errorXMLEncoding.
                        if (xmlDoc.SelectSingleNode("//xml").Attributes.GetNamedItem("companyName") != null)
                        {
                            return xmlDoc.SelectSingleNode("//xml").Attributes.GetNamedItem("companyName").InnerText;

                        }
                    }
                }
                catch (Exception)
                {
                    _error = App.errorXMLEncoding;
                }
            }
            // Reached when there is no file, no companyName attribute, or a caught exception;
            // callers cannot tell these cases apart without calling getError.
            return "";
        }

        /// <summary>
        /// Returns the last recorded error, or null when there is none, and clears it so the next
        /// call returns null. The three loaders share one slot, so a later error overwrites an
        /// unreported earlier one.
        /// </summary>
        public static string getError()
        {
            string errorToShow = _error;
            _error = null;
            return errorToShow;
        }
    }

}
