/*
 * Undo entries chain through Next, and each can produce a matching redo entry.
 */
namespace CommonManager
{
    public interface IUndoBuffer
    {
        object Item { get; set; }

        IUndoBuffer Next { get; set; }
        /// <summary>
        /// 操作後の内容を取得
        /// </summary>
        /// <returns>値</returns>
        IUndoBuffer GetRedoBuffer();
    }
}
