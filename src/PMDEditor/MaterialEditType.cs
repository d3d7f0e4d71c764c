/*
 * None comes first and is zero, ahead of the four list edits.
 */
namespace PMDEditor
{
    /// <summary>
    /// 材質の編集種別
    /// </summary>
    public enum MaterialEditType
    {
        None,
        Add,
        Remove,
        MoveUp,
        MoveDown,
    }
}
