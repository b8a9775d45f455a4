namespace DorreTor.Module
{
    /// <summary>
    /// The client's version and service ids, as App holds them.
    /// </summary>
    public static class AssemblyInfomation
    {
        /// <summary>
        /// The version name, e.g. "2.1.5".
        /// </summary>
        public const string Version = App.version;

        public static class Config
        {
            public static class api
            {
                /// <summary>
                /// The version number the service compares for updates.
                /// </summary>
                public const int version_code = App.versionCode;

                /// <summary>
                /// The client id sent with requests.
                /// </summary>
                public const string client_id = App.clientId;
            }
        }
    }
}
