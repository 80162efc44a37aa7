namespace Enterprise_Store
{
    /// <summary>
    /// The app's settings that SampleDataSource reads and sets.
    /// </summary>
    public sealed class App
    {
        /// <summary>Name of the user's configuration file in the app's local folder.</summary>
        public static string ConfigurationFile = "StoreStructure.xml";
        public static string errorXMLEncoding = "The store configuration file could not be read: it is not well-formed XML.";
        public static string errorURIMessage = "The address of this application is not valid.";
        public static bool displayPrivacyPolicy = true;
        public static string itemGridViewMargin = "116,0,116,46";
    }
}
