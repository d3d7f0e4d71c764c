namespace PEPlugin
{
    /// <summary>
    /// The host's builders, for plugin code that has no IPEPluginHost at hand. The host sets them
    /// before it creates any plugin.
    /// </summary>
    public static class PEStaticBuilder
    {
        public static IPEBuilder Builder { get; set; }

        public static IPEShortBuilder ShortBuilder { get; set; }

        public static IPXPmxBuilder Pmx { get; set; }
    }
}
