/*
 * Keeps a shared record of which kind of item was copied and which indices, and mirrors the
 * indices to the system clipboard as comma-separated text. Copy stores its own copy of the array
 * in State, and IsCopy and GetIndices read it back. PmxIndexData holds the kind and the array, and
 * cloning duplicates the array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace PMDEditor
{
    /// <summary>
    /// インデックスのコピー状態を管理
    /// </summary>
    public static class PmxIndexCopy
    {
        public static PmxIndexData State { get; set; }

        //============================================================

        static PmxIndexCopy()
        {
            State = new PmxIndexData();
        }

        //============================================================

        public static void Copy(PmxIndexKind kind, int[] ix)
        {
            State.Kind = kind;
            State.SetIndices(ix);

            // Clipboard failures are ignored, so State is updated even when the text copy fails.
            try
            {
                Clipboard.SetText(IxToStr(ix));
            }
            catch
            {
            }
        }
        public static void Copy(PmxIndexKind kind, ListBox lstCtrl)
        {
            int[] ix = new int[lstCtrl.SelectedIndices.Count];
            // The list box's selected indices become the copied indices; for example, selecting
            // items 2 and 5 gives the clipboard text "2,5".
            lstCtrl.SelectedIndices.CopyTo(ix, 0);
            Copy(kind, ix);
        }
        public static string IxToStr(int[] ix)
        {
            return string.Join(",", ix);
        }

        //============================================================

        public static bool IsCopy(PmxIndexKind kind, bool c0 = true)
        {
            bool flag = State.Kind == kind;
            // With c0 true, the default, a matching kind also needs at least one stored index;
            // with c0 false only the kind is compared.
            if (c0) if (flag) flag = State.GetIndices().Length > 0;
            return flag;
        }

        public static int[] GetIndices()
        {
            return State.GetIndices();
        }
    }

    /// <summary>
    /// コピーされたインデックスとその種類
    /// </summary>
    public class PmxIndexData : ICloneable
    {
        public int[] m_ix;
        public PmxIndexKind Kind { get; set; }

        //============================================================

        public PmxIndexData()
        {
            m_ix = new int[0];
        }
        public PmxIndexData(PmxIndexData d)
        {
            Kind = d.Kind;
            SetIndices(d.GetIndices());
        }
        public PmxIndexData(PmxIndexKind kind, int[] ix)
        {
            Kind = kind;
            // Unlike SetIndices, this constructor keeps the caller's array itself, so later
            // changes to that array show through.
            m_ix = ix;
        }

        //============================================================

        public int[] GetIndices()
        {
            if (m_ix == null) return new int[0];
            return m_ix;
        }

        public void SetIndices(int[] ix)
        {
            m_ix = new int[ix.Length];
            Array.Copy(ix, m_ix, ix.Length);
        }

        //============================================================

        object ICloneable.Clone() { return new PmxIndexData(this); }
        public PmxIndexData Clone() { return new PmxIndexData(this); }
    }
}
