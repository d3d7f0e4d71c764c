namespace PEPlugin
{
    /// <summary>
    /// What the host hands a plugin: its builders and connectors.
    /// </summary>
    public interface IPEPluginHost
    {
    }

    /// <summary>
    /// The arguments of IPEPlugin.Run.
    /// </summary>
    public interface IPERunArgs
    {
    }

    /// <summary>
    /// The host's connectors to its model, forms, view and system.
    /// </summary>
    public interface IPEConnector
    {
    }

    /// <summary>
    /// Paths and versions of the host and of this assembly.
    /// </summary>
    public interface IPESystemConnector
    {
    }
}
