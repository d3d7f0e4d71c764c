namespace PEPlugin.Vme
{
    public enum PEVmeTransformType
    {
        /// <summary>
        /// Self leaves the data as is; Transform goes through the transform path.
        /// </summary>
        Self,
        Transform,
        /// <summary>
        /// The name the value classes test for "no transform": Self.
        /// </summary>
        None = Self,
    }
}
