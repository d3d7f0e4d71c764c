using System;
using System.Drawing;
using System.IO;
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
		/// <summary>The current model.</summary>
		public Pmx Pmx = new Pmx();
		public D3DManager D3D;

		/// <summary>
		/// bootPmdFile: a model to open at the start, or "".
		/// </summary>
		public MainForm(string bootPmdFile)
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

			if (bootPmdFile != "")
				this.OpenModel(bootPmdFile);
		}

		/// <summary>
		/// Loads a .pmx file, or a .pmd file converted to PMX, as the current model. A file that
		/// fails to load leaves the model as it was.
		/// </summary>
		public void OpenModel(string path)
		{
			try
			{
				string ext = Path.GetExtension(path).ToLower();
				if (ext == PmdProc.Ext_Pmx)
					this.Pmx.FromFile(path);
				else if (ext == PmdProc.Ext_Pmd)
				{
					this.Pmx = PmxConvert.PmdToPmx(new MMD_Pmd(path));
					this.Pmx.FilePath = path;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(path + Environment.NewLine + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// The device is made on the view once the window has its handle.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.D3D = new D3DManager(this.View);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			this.D3D.Dispose();
			base.OnFormClosed(e);
		}
	}
}
