/*
 * Exposes a read-only PmxObject value, one of the PMX element kinds.
 */
namespace PMDEditor
{
    /// <summary>
    /// オブジェクト管理用キーの取得
    /// </summary>
    public interface IPmxObjectKey
    {
        PmxObject ObjectKey { get; }
    }
}
