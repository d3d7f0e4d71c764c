/*
 * Same members and order as the bone and material edit kinds.
 */
namespace PMDEditor
{
    /// <summary>
    /// モーフの編集種別
    /// </summary>
    public enum MorphEditType
    {
        None,
        Add,
        Remove,
        MoveUp,
        MoveDown,
    }
}
