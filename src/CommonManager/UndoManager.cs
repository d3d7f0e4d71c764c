/*
 * Keeps undo and redo histories as two stacks of buffers and raises events whenever either count
 * changes. SetUndo records a new action and empties the redo stack; Undo pops an entry, asks it
 * for its opposite buffer and pushes that onto the redo stack; Redo does the reverse through
 * PushUndo, so the redo stack is left intact. Entries pushed with the group flag are chained
 * through Next and always move between the stacks as one unit. When MaxUndoSize is non-negative,
 * the oldest entries are trimmed before a new ungrouped entry is pushed.
 */
using System;
using System.Collections.Generic;
using CommonManager;

namespace CommonManager
{
    public class UndoManager<T> where T : IUndoBuffer
    {
		/// <summary>
		/// Null checks guard against a subclass replacing the protected stacks; the constructor
		/// always creates both.
		/// </summary>
		public int UndoCount { get { if (m_undo == null) return 0; return m_undo.Count; } }
		public int RedoCount { get { if (m_redo == null) return 0; return m_redo.Count; } }

		public event EventHandler UndoCountChanged;
		public event EventHandler RedoCountChanged;
		public event EventHandler BeforUndo;
		public event EventHandler<UndoEventArgs> AfterUndo;
		public event EventHandler<UndoEventArgs> AfterRedo;
		public event EventHandler CutDownResized;

		/// <summary>アンドゥの最大数</summary>
		public int MaxUndoSize { get; set; }
		/// <summary>MaxUndoSizeを超えたときに切り出すときの大きさ(1以上かつMaxUndoSize以下の整数で指定、マイナスの場合、MaxUndoSizeの半分で切る) </summary>
		public int CutDownSize { get; set; }


		protected Stack<T> m_undo;
		protected Stack<T> m_redo;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public UndoManager()
		{
			m_undo = new Stack<T>();
			m_redo = new Stack<T>();
			// A value of -1 turns off trimming in AdjustUndoSize, so the history grows without
			// bound by default.
			MaxUndoSize = -1;
			CutDownSize = -1;
		}

		/// <summary>
		/// アンドゥバッファのクリア
		/// </summary>
		public void Clear()
		{
			m_undo.Clear();
			m_redo.Clear();

			if(UndoCountChanged != null)
				UndoCountChanged(this, System.EventArgs.Empty);

			if (RedoCountChanged != null)
				RedoCountChanged(this, System.EventArgs.Empty);

		}


		/// <summary>
		/// Undo設定(アンドゥバッファに受け取ったオブジェクトを登録し、リドゥバッファをクリアする)
		/// </summary>
		/// <param name="buf"></param>
		public virtual void SetUndo(T buf, bool group=false)
		{
			// Recording a new action makes the redo history meaningless, which is why it is
			// emptied after the push.
			PushUndo(buf, group);
			m_redo.Clear();

			if (RedoCountChanged != null)
				RedoCountChanged(this, System.EventArgs.Empty);
		}

		/// <summary>
		/// アンドゥバッファに追加
		/// </summary>
		/// <param name="buf"></param>
		/// <param name="group">連結する</param>
		public void PushUndo(T buf, bool group=false)
		{
			if (group && m_undo.Count > 0)
			{// groupで、ひとつ前のアンドゥにくっつける
				// Grouped entries form a chain with the newest first: pushing A, then B and C
				// grouped, leaves C→B→A as a single stack entry.
				T pop = m_undo.Pop();
				buf.Next = pop;
				m_undo.Push(buf);
			}
			else
			{// 新規アンドゥ
				// Trimming happens only on this branch, because a grouped push does not raise the
				// stack count.
				AdjustUndoSize();	// MaxUndo以上になってしまう場合は、古いのから切り落とす
				m_undo.Push(buf);
			}

			if (UndoCountChanged != null)
				UndoCountChanged(this, System.EventArgs.Empty);
		}

		/// <summary>
		/// MaxUndo以上になってしまう場合は、古いのから切り落とす
		/// </summary>
		public void AdjustUndoSize()
		{
			if (MaxUndoSize < 0)
				return;

			int undoCount = m_undo.Count;
			// The check runs before the push, so with MaxUndoSize 10 trimming starts once 10
			// entries already exist.
			if (undoCount < MaxUndoSize)
				return;

			// ToArray returns the newest entry first, so copying from index 0 keeps the most
			// recent entries.
			T[] oldItems = m_undo.ToArray();

			// 新しいアンドゥバッファ
			int newSize = CutDownSize >= 0 ? CutDownSize : (MaxUndoSize / 2);
			T[] newItems = new T[newSize];

			// Example: with MaxUndoSize 10 and CutDownSize -1, newSize is 5 and the 5 newest of
			// the 10 entries are kept; after the push there are 6.
			Array.Copy(oldItems, 0, newItems, 0, Math.Min(oldItems.Length, newSize));
			// The Stack constructor pushes items in array order, so the array is reversed to put
			// the oldest first and leave the newest on top.
			Array.Reverse(newItems);

			m_undo = new Stack<T>(newItems);

			if (CutDownResized != null)
				CutDownResized(this, System.EventArgs.Empty);
		}


		/// <summary>
		/// アンドゥ
		/// </summary>
		/// <returns></returns>
		public void Undo()
		{
			if (m_undo.Count <= 0)
				return;

			if (BeforUndo != null) BeforUndo(this, System.EventArgs.Empty);

			// アンドゥバッファからポップ
			T undo = m_undo.Pop();

			if (UndoCountChanged != null)
				UndoCountChanged(this, System.EventArgs.Empty);

			// リドゥバッファを作る
			T redo = GetRedoBuffer_Group(undo);

			// リドゥバッファにプッシュ
			PushRedo(redo);

			// アンドゥイベント
			if (AfterUndo != null)
			{
				UndoEventArgs e = new UndoEventArgs(undo, redo);
				AfterUndo(this, e);
			}
		}

		public T GetRedoBuffer_Group(T buf)
		{
			// A single entry needs no chain handling and simply returns its own opposite buffer.
			if (buf.Next == null) return (T)(buf.GetRedoBuffer());

			// Stops at a repeated node so a circular chain cannot loop forever; every node,
			// including the last one, is added.
			Dictionary<T, int> counter = new Dictionary<T, int>();

			T next = buf;
			int i = 0;
			while (next != null)
			{
				if (counter.ContainsKey(next))
				{
					break;
				}

				counter.Add(next, i);
				next = (T)(next.Next);
				i++;
			}

			// A single key means the chain loops on its head, so only the head's redo buffer is built.
			if (counter.Keys.Count <= 1) return (T)(buf.GetRedoBuffer()); ;

			// For a chain C→B→A, org is [C,B,A] and the loop below fills redo with [A',B',C'], so
			// the opposite chain runs in the reverse order.
			T[] org = new T[counter.Keys.Count];
			counter.Keys.CopyTo(org, 0);

			T[] redo = new T[counter.Keys.Count];
			for (int j = 0; j < org.Length;j++ )
				redo[org.Length - j - 1] = (T)(org[j].GetRedoBuffer());

			for (int j = 0; j < org.Length - 1; j++)
				redo[j].Next = redo[j + 1];

			// Clearing the tail's Next stops the new chain from keeping a link that a reused
			// buffer may still carry.
			redo[org.Length - 1].Next = null;

			return redo[0];
		}


		/// <summary>
		/// リドゥバッファに追加
		/// </summary>
		/// <param name="buf"></param>
		public void PushRedo(T buf)
		{
			m_redo.Push(buf);

			if (RedoCountChanged != null)
				RedoCountChanged(this, System.EventArgs.Empty);
		}

		/// <summary>
		/// Redo
		/// </summary>
		/// <returns></returns>
		public void Redo()
		{
			if (m_redo.Count <= 0)
				return;

			T redo = m_redo.Pop();
			if (RedoCountChanged != null)
				RedoCountChanged(this, System.EventArgs.Empty);

			T undo = GetRedoBuffer_Group(redo);

			// PushUndo is used here instead of SetUndo so that the remaining redo entries stay
			// available.
			PushUndo(undo);
			if (AfterRedo != null)
			{
				// CallUndo is false so that AfterRedo handlers can tell a redo from an undo.
				UndoEventArgs e = new UndoEventArgs(undo, redo, false);
				AfterRedo(this, e);
			}
		}


		public class UndoEventArgs : EventArgs
		{
			public IUndoBuffer Undo { get; set; }
			public IUndoBuffer Redo { get; set; }
			public bool CallUndo { get; set; }

			public UndoEventArgs() 
			{
			}
			public UndoEventArgs(IUndoBuffer undo, IUndoBuffer redo, bool callUndo=true)
			{
				Undo = undo;
				Redo = redo;
				CallUndo = callUndo;
			}
		}
	}
}
