using PEPlugin.Pmd;
using PEPlugin.Pmx;

namespace PEPlugin
{
    /// <summary>
    /// What the host hands a plugin: its builders and connectors.
    /// </summary>
    public interface IPEPluginHost
    {
        IPEBuilder Builder { get; }

        IPEConnector Connector { get; }
    }

    /// <summary>
    /// The arguments of IPEPlugin.Run.
    /// </summary>
    public interface IPERunArgs
    {
        IPEPluginHost Host { get; }
    }

    /// <summary>
    /// The host's connectors to its model, forms, view and system.
    /// </summary>
    public interface IPEConnector
    {
        IPXPmxConnector Pmx { get; }

        IPEPmdConnector Pmd { get; }
    }

    /// <summary>
    /// Paths and versions of the host and of this assembly.
    /// </summary>
    public interface IPESystemConnector
    {
    }
}
