namespace PMDEditor
{
    /// <summary>
    /// PMX値の種別
    /// </summary>
    public enum PmxValueKind
    {
        /// <summary>1-4</summary>
        Int,
        /// <summary>4</summary>
        Float,
        /// <summary>4 * 2</summary>
        Vector2,
        /// <summary>4 * 3</summary>
        Vector3,
        /// <summary>4 * 4</summary>
        Vector4
    }
}
