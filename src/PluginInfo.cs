namespace SyveTo
{
    public static class PluginInfo
    {
        /// <summary>
        /// These values repeat the literals in the BepInPlugin attribute and must be kept in step.
        /// </summary>
        public const string PLUGIN_GUID    = "com.garriren.syveto";
        public const string PLUGIN_NAME    = "SyveTo";
        public const string PLUGIN_VERSION = "1.0.1";
    }
}
