namespace PEPlugin.Vme
{
    public enum PEVmeTransformType
    {
        /// <summary>
        /// Self leaves the data as is; Transform goes through the transform path.
        /// </summary>
        Self,
        Transform
    }
}
