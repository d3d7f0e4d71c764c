using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PMDEditor
{
	/// <summary>
	/// The one small input dialog (DESIGN.md decision 6): items of one kind to pick, labelled by
	/// the caller (PmdProc.PmxListFormat), copied and pasted as text through PmxIndexCopy, and rows
	/// of number boxes, each row copied and pasted as one value through ValueCopyContextMenuS.
	/// </summary>
	public class EditInputDialog : Form
	{
		/// <summary>The items to pick from, or null when none are asked for.</summary>
		public ListBox List;
		/// <summary>The boxes of each value asked for, one row a value.</summary>
		public List<TextBox[]> Values = new List<TextBox[]>();

		/// <summary>The answer, taken by TakeAnswer: the items picked, in list order, and the values.</summary>
		public int[] Selected = new int[0];
		public float[][] Numbers = new float[0][];

		Panel m_values;

		public EditInputDialog(string title)
		{
			this.Text = title;
			this.ClientSize = new Size(400, 460);
			this.StartPosition = FormStartPosition.CenterParent;
			this.ShowInTaskbar = false;
			this.MinimizeBox = false;

			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
			var cancel = new Button { Text = "キャンセル", DialogResult = DialogResult.Cancel };
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
			buttons.Controls.Add(cancel);
			buttons.Controls.Add(ok);
			m_values = new Panel { Dock = DockStyle.Bottom, Height = 4 };
			this.Controls.Add(m_values);
			this.Controls.Add(buttons);
			this.AcceptButton = ok;
			this.CancelButton = cancel;
		}

		/// <summary>
		/// Lists items of one kind; multi lets several be picked. The list's menu copies the items
		/// picked as text and picks those copied before, if they are of the same kind.
		/// </summary>
		public EditInputDialog SetItems(PmxIndexKind kind, string[] labels, bool multi)
		{
			this.List = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false, HorizontalScrollbar = true };
			this.List.SelectionMode = multi ? SelectionMode.MultiExtended : SelectionMode.One;
			this.List.Items.AddRange(labels);
			var menu = new ContextMenuStrip();
			menu.Items.Add("コピー(&C)", null, (s, e) => PmxIndexCopy.Copy(kind, this.List));
			var paste = menu.Items.Add("貼り付け(&V)", null, (s, e) => Pick(PmxIndexCopy.GetIndices()));
			menu.Opening += (s, e) => paste.Enabled = PmxIndexCopy.IsCopy(kind);
			this.List.ContextMenuStrip = menu;
			this.Controls.Add(this.List);
			// Docked last, the list fills what the rows below leave.
			this.List.BringToFront();
			return this;
		}

		/// <summary>
		/// Picks these items (those in the list) and no others.
		/// </summary>
		public void Pick(params int[] ix)
		{
			this.List.ClearSelected();
			foreach (int i in ix)
				if (0 <= i && i < this.List.Items.Count) this.List.SetSelected(i, true);
		}

		/// <summary>
		/// Asks for a value of one to four numbers, starting at values.
		/// </summary>
		public EditInputDialog AddValue(string name, params float[] values)
		{
			// Rows go one under another: the name (wrapped to the width), then the boxes.
			int y = m_values.Height;
			var label = new Label { Text = name, Location = new Point(8, y) };
			label.Size = TextRenderer.MeasureText(name, label.Font, new Size(this.ClientSize.Width - 16, 0), TextFormatFlags.WordBreak);
			m_values.Controls.Add(label);
			y += label.Height + 2;
			var boxes = values.Select((v, i) => new TextBox { Text = v.ToString(), Width = 72, Location = new Point(8 + i * 78, y) }).ToArray();
			foreach (var b in boxes)
			{
				ValueCopyContextMenuS.AddCtrlTable(b, boxes);
				ValueCopyContextMenuS.RegisterContextMenu(b);
				// Mono gives a text box a menu of its own, which comes before ContextMenuStrip.
				b.ContextMenu = null;
				m_values.Controls.Add(b);
			}
			m_values.Height = y + boxes[0].Height + 6;
			this.Values.Add(boxes);
			return this;
		}

		/// <summary>
		/// With no items to list, the dialog is as tall as its values.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (this.List == null) this.ClientSize = new Size(this.ClientSize.Width, m_values.Height + 34);
		}

		/// <summary>
		/// Keeps what the dialog holds as its answer; a box that holds no number gives 0.
		/// </summary>
		public void TakeAnswer()
		{
			if (this.List != null)
			{
				this.Selected = new int[this.List.SelectedIndices.Count];
				this.List.SelectedIndices.CopyTo(this.Selected, 0);
			}
			this.Numbers = this.Values.Select(row => row.Select(b =>
			{
				float f;
				float.TryParse(b.Text, out f);
				return f;
			}).ToArray()).ToArray();
		}

		/// <summary>The single item picked.</summary>
		public int Index { get { return this.Selected[0]; } }

		/// <summary>Component i of value row.</summary>
		public float Value(int row, int i = 0)
		{
			return this.Numbers[row][i];
		}

		protected override void Dispose(bool disposing)
		{
			// The shared value menu keeps the boxes it was given until they are taken back.
			foreach (var b in this.Values.SelectMany(row => row))
			{
				ValueCopyContextMenuS.RemoveCtrlTable(b);
				b.ContextMenuStrip = null;
			}
			base.Dispose(disposing);
		}
	}
}
