/*
 * Unlike the other edit kinds, it has no None member, so Add is zero.
 */
namespace PMDEditor
{
    /// <summary>
    /// 剛体の編集種別
    /// </summary>
    public enum BodyEditType
    {
        Add,
        Remove,
        MoveUp,
        MoveDown,
    }
}
