using PEPlugin.Pmx;

namespace PEPlugin
{
    /// <summary>
    /// Creates the plugin objects.
    /// </summary>
    public interface IPEBuilder
    {
        /// <summary>The builder with short names.</summary>
        IPEShortBuilder SC { get; }

        /// <summary>The builder of PMX objects.</summary>
        IPXPmxBuilder Pmx { get; }
    }

    /// <summary>
    /// Creates the plugin objects, under short names.
    /// </summary>
    public interface IPEShortBuilder
    {
    }

    /// <summary>
    /// Creates PMX objects.
    /// </summary>
    public interface IPXPmxBuilder
    {
        IPXVertex Vertex();
    }
}
