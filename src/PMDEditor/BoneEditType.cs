/*
 * None is zero, so a default-initialised value holds None.
 */
namespace PMDEditor
{
    /// <summary>
    /// ボーンの編集種別
    /// </summary>
    public enum BoneEditType
    {
        None,
        Add,
        Remove,
        MoveUp,
        MoveDown,
    }
}
