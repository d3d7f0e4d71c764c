/*
 * Provides one shared right-click menu that copies the values of a group of text boxes into a
 * process-wide value and pastes that value back into another group. A form attaches the menu to a
 * host control with RegisterContextMenu and maps the control to its text boxes with AddCtrlTable.
 * A menu click looks up the control that opened the menu and hands its boxes to PmxValueCopy.
 * PmxValueCopy parses 1 to 4 box texts into a float or vector, keeps it in its static State and
 * also writes it to the clipboard as comma-separated text. Pasting reads State back, either
 * filling only as many boxes as State has components or, in reset mode, overwriting every box of
 * the group.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using SlimDX;

namespace PMDEditor
{
    public class ValueCopyContextMenu
    {
        public ToolStripMenuItem CMenuItem_ValueCopy;
        public ToolStripSeparator toolStripMenuItem01;
        public ToolStripMenuItem CMenuItem_ValuePaste;
        public ToolStripMenuItem CMenuItem_ValueResetPaste;
        public ContextMenuStrip CMenu_ValueCopy;

        /// <summary>
        /// Maps each control that shows this menu to the ordered text boxes it copies from and
        /// pastes into. The array length, 1 to 4, picks the value shape, and any other length makes
        /// copy and paste do nothing.
        /// </summary>
        public Dictionary<Control, TextBox[]> ValueCopyTable { get; set; }

        public ValueCopyContextMenu()
        {
            CMenu_ValueCopy = new System.Windows.Forms.ContextMenuStrip();
            CMenuItem_ValueCopy = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem01 = new System.Windows.Forms.ToolStripSeparator();
            CMenuItem_ValuePaste = new System.Windows.Forms.ToolStripMenuItem();
            CMenuItem_ValueResetPaste = new System.Windows.Forms.ToolStripMenuItem();
            // 
            // CMenu_ValueCopy
            // 
            this.CMenu_ValueCopy.SuspendLayout();
            this.CMenu_ValueCopy.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.CMenuItem_ValueCopy,
            this.toolStripMenuItem01,
            this.CMenuItem_ValuePaste,
            this.CMenuItem_ValueResetPaste});
            this.CMenu_ValueCopy.Name = "ValueCopyContextMenu";
            this.CMenu_ValueCopy.Size = new System.Drawing.Size(248, 98);
            // 
            // CMenuItem_ValueCopy
            // 
            this.CMenuItem_ValueCopy.Name = "CMenuItem_ValueCopy";
            this.CMenuItem_ValueCopy.Size = new System.Drawing.Size(247, 22);
            this.CMenuItem_ValueCopy.Text = "複数値コピー(&C)";
            // 
            // toolStripMenuItem01
            // 
            this.toolStripMenuItem01.Name = "toolStripMenuItem01";
            this.toolStripMenuItem01.Size = new System.Drawing.Size(244, 6);
            // 
            // CMenuItem_ValuePaste
            // 
            this.CMenuItem_ValuePaste.Name = "CMenuItem_ValuePaste";
            this.CMenuItem_ValuePaste.Size = new System.Drawing.Size(247, 22);
            this.CMenuItem_ValuePaste.Text = "複数値ペースト(入力分のみ)(&P)";
            // 
            // CMenuItem_ValueResetPaste
            // 
            this.CMenuItem_ValueResetPaste.Name = "CMenuItem_ValueResetPaste";
            this.CMenuItem_ValueResetPaste.Size = new System.Drawing.Size(247, 22);
            this.CMenuItem_ValueResetPaste.Text = "複数値ペースト(&V)";
            this.CMenu_ValueCopy.ResumeLayout(false);

            ValueCopyTable = new Dictionary<Control, TextBox[]>();

            // Each item is wired by what its handler body does: the copy item to the handler that
            // calls CopyFromTextCtrl, the input-only paste item to the plain paste, and the full
            // paste item to the handler that pastes with reset.
            CMenuItem_ValueCopy.Click += new EventHandler(this.Event_ValueResetPaste_Click); 
            CMenuItem_ValuePaste.Click += new EventHandler(this.Event_ValuePaste_Click);
            CMenuItem_ValueResetPaste.Click += new EventHandler(this.Event_ValueCopy_Click);
        }

        /// <summary>
        /// Copies the boxes mapped to the control that opened the menu into PmxValueCopy.State. A
        /// control with no mapping is ignored, and any exception is swallowed so the menu click
        /// never throws.
        /// </summary>
        public void Event_ValueResetPaste_Click(Object sender, EventArgs e)
        {
            try
            {
                // SourceControl is the control the user right-clicked to open the menu, which is
                // how one menu instance serves many registered controls.
                Control ctrl = CMenu_ValueCopy.SourceControl;
                if (ctrl == null) return;
                if (ValueCopyTable.ContainsKey(ctrl))
                    PmxValueCopy.CopyFromTextCtrl(ValueCopyTable[ctrl]);

            }
            catch (Exception) { }

        }
        /// <summary>
        /// Pastes State without reset, so only the leading boxes that State has components for
        /// change. For a 3-box group and a copied Vector2, the third box keeps its text.
        /// </summary>
        public void Event_ValuePaste_Click(Object sender, EventArgs e)
        {
            try
            {
                Control ctrl = CMenu_ValueCopy.SourceControl;
                if (ctrl == null) return;
                if (ValueCopyTable.ContainsKey(ctrl))
                    PmxValueCopy.PasteToTextCtrl(ValueCopyTable[ctrl]);
            }
            catch (Exception) { }

        }
        /// <summary>
        /// Pastes State with reset, so every box of a 2- to 4-box group is overwritten from State
        /// read as a vector of that size; a 1-box group ignores the flag.
        /// </summary>
        public void Event_ValueCopy_Click(Object sender, EventArgs e)
        {
            try
            {
                Control ctrl = CMenu_ValueCopy.SourceControl;
                if (ctrl == null) return;
                if (ValueCopyTable.ContainsKey(ctrl))
                    PmxValueCopy.PasteToTextCtrl(ValueCopyTable[ctrl], true);

            }
            catch (Exception) { }

        }

        /// <summary>
        /// A control that is already mapped keeps its first array, because a later call is ignored
        /// rather than replacing it.
        /// </summary>
        public void AddCtrlTable(Control ctrl, TextBox[] txtCtrl)
        {
            if (ctrl == null) return;
            if (!ValueCopyTable.ContainsKey(ctrl))
                ValueCopyTable.Add(ctrl, txtCtrl);
        }
        /// <summary>
        /// Removing a control that is not mapped, or null, is a no-op.
        /// </summary>
        public void RemoveCtrlTable(Control ctrl)
        {
            if (ctrl == null) return;
            if (ValueCopyTable.ContainsKey(ctrl))
                ValueCopyTable.Remove(ctrl);
        }

        public void ClearCtrlTable()
        {
            ValueCopyTable.Clear();
        }

        /// <summary>
        /// Makes the shared menu this control's right-click menu. The control must also be added
        /// with AddCtrlTable for any item to act, and a null control throws here.
        /// </summary>
        public void RegisterContextMenu(Control ctrl)
        {
            ctrl.ContextMenuStrip = CMenu_ValueCopy;
        }
    }



    /// <summary>
    /// Holds the last copied value statically, so every ValueCopyContextMenu instance pastes the
    /// same value regardless of which menu copied it.
    /// </summary>
    public static class PmxValueCopy
    {
        public static PmxValueData State { get; set; }

        /// <summary>
        /// State starts as a default PmxValueData so a paste before any copy still has a value to
        /// read.
        /// </summary>
        static PmxValueCopy()
        {
            State = new PmxValueData();
        }

        public static void Copy(PmxValueData v)
        {
            // State is set before the clipboard write, so a failed clipboard access still leaves
            // the value pastable. A failure can come from the clipboard being unavailable, or from
            // SetText rejecting the empty string ValueToStr returns for an unmatched kind.
            State = v;
            try
            {
                Clipboard.SetText(ValueToStr(v));
            }
            catch{ }
        }
        public static void CopyFromText(params string[] str)
        {
            // The number of strings picks the shape: 1 gives a float, and 2 to 4 give a Vector2 to
            // Vector4. Any other count leaves State and the clipboard unchanged. A string that
            // fails to parse becomes 0, so ("1.5", "abc") copies (1.5, 0).
            switch (str.Length)
            {
                case 1:
                    float f = 0;
                    float.TryParse(str[0], out f);
                    Copy(new PmxValueData(f));
                    break;
                case 2:
                    Vector2 v2 = new Vector2();
                    float.TryParse(str[0], out v2.X);
                    float.TryParse(str[1], out v2.Y);
                    Copy(new PmxValueData(v2));
                    break;
                case 3:
                    Vector3 v3 = new Vector3();
                    float.TryParse(str[0], out v3.X);
                    float.TryParse(str[1], out v3.Y);
                    float.TryParse(str[2], out v3.Z);
                    Copy(new PmxValueData(v3));
                    break;
                case 4:
                    Vector4 v4 = new Vector4();
                    float.TryParse(str[0], out v4.X);
                    float.TryParse(str[1], out v4.Y);
                    float.TryParse(str[2], out v4.Z);
                    float.TryParse(str[3], out v4.W);
                    Copy(new PmxValueData(v4));
                    break;
            }
        }
        public static void CopyFromTextCtrl(params TextBox[] txtCtrl)
        {
            // Texts are read in array order, so box i becomes component i of the copied value.
            string[] s = new string[txtCtrl.Length];
            for(int i =0;i<txtCtrl.Length;i++) s[i]= txtCtrl[i].Text;
            CopyFromText(s);
        }

        /// <summary>
        /// Overwrites the single string with State read as a float, whatever kind State holds; the
        /// previous text is not used.
        /// </summary>
        public static void PasteToText(ref string str)
        {
            str = State.GetValue_Float().ToString();
        }

        /// <summary>
        /// Without reset, only the fields State can fill change. A scalar replaces str1 alone, and
        /// any vector fills both fields from its first two components.
        /// </summary>
        public static void PasteToText(ref string str1,ref string str2,bool reset = false)
        {
            if (reset)
            {
                Vector2 v = State.GetValue_Vector2();
                str1 = v.X.ToString();
                str2 = v.Y.ToString();
                return;
            }
            switch (State.Kind)
            {
                case PmxValueKind.Int:
                case PmxValueKind.Float:
                    str1 = State.GetValue_Float().ToString();
                    break;
                case PmxValueKind.Vector2:
                case PmxValueKind.Vector3:
                case PmxValueKind.Vector4:
                    Vector2 v = State.GetValue_Vector2();
                    str1 = v.X.ToString();
                    str2 = v.Y.ToString();
                    break;
            }
        }   
        /// <summary>
        /// A Vector4 State drops W here, and a Vector2 or scalar leaves str3 as it was.
        /// </summary>
        public static void PasteToText(ref string str1,ref string str2,ref string str3,bool reset = false)
        {
            if (reset)
            {
                Vector3 v = State.GetValue_Vector3();
                str1 = v.X.ToString();
                str2 = v.Y.ToString();
                str3 = v.Z.ToString();
                return;
            }
            switch (State.Kind)
            {
                case PmxValueKind.Int:
                case PmxValueKind.Float:
                    str1 = State.GetValue_Float().ToString();
                    break;
                case PmxValueKind.Vector2:
                    Vector2 v2 = State.GetValue_Vector2();
                    str1 = v2.X.ToString();
                    str2 = v2.Y.ToString();
                    break;
                case PmxValueKind.Vector3:
                case PmxValueKind.Vector4:
                    Vector3 v3 = State.GetValue_Vector3();
                    str1 = v3.X.ToString();
                    str2 = v3.Y.ToString();
                    str3 = v3.Z.ToString();
                    break;
            }

        }
        /// <summary>
        /// Without reset, each kind fills exactly as many leading fields as it has components and
        /// leaves the rest untouched.
        /// </summary>
        public static void PasteToText(ref string str1,ref string str2,ref string str3,ref string str4,bool reset = false)
        {
            if (reset)
            {
                Vector4 v = State.GetValue_Vector4();
                str1 = v.X.ToString();
                str2 = v.Y.ToString();
                str3 = v.Z.ToString();
                str4 = v.W.ToString();
                return;
            }
            switch (State.Kind)
            {
                case PmxValueKind.Int:
                case PmxValueKind.Float:
                    str1 = State.GetValue_Float().ToString();
                    break;
                case PmxValueKind.Vector2:
                    Vector2 v2 = State.GetValue_Vector2();
                    str1 = v2.X.ToString();
                    str2 = v2.Y.ToString();
                    break;
                case PmxValueKind.Vector3:
                    Vector3 v3 = State.GetValue_Vector3();
                    str1 = v3.X.ToString();
                    str2 = v3.Y.ToString();
                    str3 = v3.Z.ToString();
                    break;
                case PmxValueKind.Vector4:
                    Vector4 v4 = State.GetValue_Vector4();
                    str1 = v4.X.ToString();
                    str2 = v4.Y.ToString();
                    str3 = v4.Z.ToString();
                    str4 = v4.W.ToString();
                    break;
            }
        }    
        
        /// <summary>
        /// Reads the boxes into strings, lets the matching PasteToText overload replace some of
        /// them, and writes them all back. Boxes the overload did not touch are rewritten with
        /// their own text. Arrays of other lengths do nothing, and reset is not passed for a single
        /// box.
        /// </summary>
        public static void PasteToTextCtrl(TextBox[] txtCtrl,bool reset = false)
        {
            string str1, str2, str3, str4;
            switch (txtCtrl.Length)
            {
                case 1:
                    str1 = txtCtrl[0].Text;
                    PasteToText(ref str1);
                    txtCtrl[0].Text = str1;
                    break;
                case 2:
                    str1 = txtCtrl[0].Text;
                    str2 = txtCtrl[1].Text;
                    PasteToText(ref str1,ref str2,reset);
                    txtCtrl[0].Text = str1;
                    txtCtrl[1].Text = str2;
                    break;
                case 3:
                    str1 = txtCtrl[0].Text;
                    str2 = txtCtrl[1].Text;
                    str3 = txtCtrl[2].Text;
                    PasteToText(ref str1, ref str2,ref str3,reset);
                    txtCtrl[0].Text = str1;
                    txtCtrl[1].Text = str2;
                    txtCtrl[2].Text = str3;
                    break;
                case 4:
                    str1 = txtCtrl[0].Text;
                    str2 = txtCtrl[1].Text;
                    str3 = txtCtrl[2].Text;
                    str4 = txtCtrl[3].Text;
                    PasteToText(ref str1, ref str2, ref str3, ref str4,reset);
                    txtCtrl[0].Text = str1;
                    txtCtrl[1].Text = str2;
                    txtCtrl[2].Text = str3;
                    txtCtrl[3].Text = str4;
                    break;
            }
        }
        /// <summary>
        /// Uses the default current-culture float text and joins components with commas, so
        /// Vector3(1, 2.5, 0) gives "1,2.5,0". An unmatched kind returns the empty string.
        /// </summary>
        public static string ValueToStr(PmxValueData v)
        {
            string str = "";
            switch (v.Kind)
            {
                case PmxValueKind.Int:
                    str = v.GetValue_Int().ToString();
                    break;
                case PmxValueKind.Float:
                    str = v.GetValue_Float().ToString();
                    break;
                case PmxValueKind.Vector2:
                    Vector2 v2 = v.GetValue_Vector2();
                    str =  v2.X + "," + v2.Y;
                    break;
                case PmxValueKind.Vector3:
                    Vector3 v3 = v.GetValue_Vector3();
                    str =  v3.X + "," + v3.Y + "," + v3.Z;
                    break;
                case PmxValueKind.Vector4:
                    Vector4 v4 = v.GetValue_Vector4();
                    str = v4.X + "," + v4.Y + "," + v4.Z + "," + v4.W;
                    break;
            }
            return str;
        }

    }
}
