namespace PEPlugin.Pmx
{
    /// <summary>
    /// The host's current model in PMX form, and the way back into the host.
    /// </summary>
    public interface IPXPmxConnector
    {
        /// <summary>A copy of the host's current model.</summary>
        IPXPmx GetCurrentPmx();

        /// <summary>
        /// Writes the given part of pmx back into the host's model: the items whose indices are
        /// in ix, or all of them when ix is { -1 } (as PXPmx.ConvertToBase).
        /// </summary>
        void UpdatePmx(IPXPmx pmx, PmxUpdateObject update, int[] ix);
    }
}
