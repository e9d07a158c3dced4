namespace SyveTo
{
    public static class PluginInfo
    {
        /// <summary>
        /// The BepInPlugin attribute and the Harmony id use these values; the version in the log texts must be kept in step.
        /// </summary>
        public const string PLUGIN_GUID    = "com.garriren.syveto";
        public const string PLUGIN_NAME    = "SyveTo";
        public const string PLUGIN_VERSION = "1.0.1";
    }
}
