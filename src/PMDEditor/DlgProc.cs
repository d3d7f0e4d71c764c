/*
 * Shows a Yes/No question message box and reports whether Yes was clicked; the one-argument
 * overload uses a fixed caption.
 */
using System.Windows.Forms;

namespace PMDEditor
{
    public static class DlgProc
    {
        public static bool AskYN(string msg, string caption)
        {
            return (MessageBox.Show(msg, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes);
        }
        public static bool AskYN(string msg)
        {
            return (MessageBox.Show(msg, "確認", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes);
        }
    }
}
