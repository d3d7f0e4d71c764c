using System;
using System.Drawing;
using System.Windows.Forms;
using SDXLib;

namespace PMDEditor
{
	/// <summary>
	/// The main window: menu and view.
	/// </summary>
	public class MainForm : Form
	{
		public ExtMenuStrip MainMenu;
		public ToolStripMenuItem FileMenu;
		public SingleBufferedPictureBox View;

		public MainForm()
		{
			this.Text = "PMDEditor";
			this.ClientSize = new Size(800, 600);

			this.View = new SingleBufferedPictureBox();
			this.View.Dock = DockStyle.Fill;
			this.Controls.Add(this.View);

			this.MainMenu = new ExtMenuStrip();
			this.FileMenu = new ToolStripMenuItem("ファイル(&F)");
			this.FileMenu.DropDownItems.Add("終了(&X)", null, (s, e) => this.Close());
			this.MainMenu.Items.Add(this.FileMenu);
			this.Controls.Add(this.MainMenu);
			this.MainMenuStrip = this.MainMenu;
		}
	}
}
