/*
 * Shares one ValueCopyContextMenu instance across the application through static wrappers. Each
 * call forwards directly to that instance.
 */
using System.Windows.Forms;

namespace PMDEditor
{
  /// <summary>
  /// ContextMenuのstaticのclass
  /// </summary>
  public static class ValueCopyContextMenuS
  {
    /// <summary>
    /// Created once by the static constructor. Every wrapper and CMenu_ValueCopy reach this same
    /// instance, so control registrations are shared by all callers.
    /// </summary>
    public static ValueCopyContextMenu m_cmenu;
    public static ContextMenuStrip CMenu_ValueCopy
    {
      get { return m_cmenu.CMenu_ValueCopy; }
    }
    static ValueCopyContextMenuS()
    {
      m_cmenu = new ValueCopyContextMenu();
    }

    public static void AddCtrlTable(Control ctrl, TextBox[] txtCtrl)
    {
      m_cmenu.AddCtrlTable(ctrl, txtCtrl);
    }
    public static void RemoveCtrlTable(Control ctrl)
    {
      m_cmenu.RemoveCtrlTable(ctrl);
    }
    public static void ClearCtrlTable()
    {
      m_cmenu.ClearCtrlTable();
    }
    public static void RegisterContextMenu(Control ctrl)
    {
      m_cmenu.RegisterContextMenu(ctrl);
    }
  }
}
