using System;

namespace PEPlugin
{
    /// <summary>
    /// A plugin: a public, non-abstract class in a DLL under the plugin folder. The host reads
    /// Name and Option, calls Run at start-up or from its menu item, and Dispose at the end.
    /// </summary>
    public interface IPEPlugin : IDisposable
    {
        string Name { get; }

        IPEPluginOption Option { get; }

        void Run(IPERunArgs args);
    }

    /// <summary>
    /// How the host starts a plugin: at start-up, and/or from a menu item whose text is
    /// RegisterMenuText (the plugin's Name when empty).
    /// </summary>
    public interface IPEPluginOption
    {
        bool Bootup { get; }

        bool RegisterMenu { get; }

        string RegisterMenuText { get; }
    }
}
