namespace PMDEditor
{
    /// <summary>
    /// 名称の取得
    /// </summary>
    public interface INXName : INXBase
    {
        /// <summary>
        /// The name this element exposes through the INXBase family.
        /// </summary>
        string NXName { get; set; }
    }
}
