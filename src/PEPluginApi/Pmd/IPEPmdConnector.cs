namespace PEPlugin.Pmd
{
    /// <summary>
    /// The host's current model in PMD form, and the way back into the host.
    /// </summary>
    public interface IPEPmdConnector
    {
        /// <summary>A copy of the host's current model in PMD form.</summary>
        IPEPmd GetCurrentPmd();

        /// <summary>
        /// Writes the given part of pmd back into the host's model: the items whose indices are
        /// in ix, or all of them when ix is { -1 } (as PEPmd.UpdatePmx).
        /// </summary>
        void UpdatePmd(IPEPmd pmd, UpdateObject update, int[] ix);
    }
}
