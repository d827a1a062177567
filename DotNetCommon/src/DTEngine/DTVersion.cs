namespace DTEngine {
    /// <summary>
    /// Every member is a const, so other assemblies that read these values copy them in when they
    /// compile; rebuild those callers after any change here.
    /// </summary>
    public static class DTVersion {
        public const string COMPANY_NAME = "Example Software Ltd";
        public const string PRODUCT_NAME = "DAEMON Tools Lite";
        public const string PRODUCT_NAME_DRIVER = "DAEMON Tools";
        public const string PRODUCT_ID = "DTLite";
        public const int VERSION_MAJOR = 10;
        public const int VERSION_MINOR = 4;
        public const int VERSION_RELEASE = 0;
        public const int VERSION_BUILD = 195;
        /// <summary>
        /// This is a hand-written literal, not built from the four numbers above: 10, 4, 0 and 195
        /// appear as "10.4.0.0195", with the build padded to four digits, so keep them in step.
        /// </summary>
        public const string VERSION_STRING = "10.4.0.0195";
        public const int VERSION_RELEASE_DRIVER = 0;
        public const int VERSION_DSBUSSERVICE        = 1;
        public const string TOOLBAR_VERSION_STRING   = "1.1.9";
        public const int DTLITE = 1;
        public const string STR_COPYRIGHT            = "© 2009-2016 Example Software Ltd.";
    }
}
