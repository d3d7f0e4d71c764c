using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace PMDEditor
{
	/// <summary>
	/// The main window's text exchange, model check, bone names from .bon and Send to
	/// MikuMikuDance (jobs J15 to J18).
	/// </summary>
	public partial class MainForm
	{
		public ToolStripMenuItem ToolMenu;

		/// <summary>
		/// CSV files are Shift_JIS, as every text file the library reads (boot file, IK limits, .bon).
		/// </summary>
		public static Encoding CsvEncoding = Encoding.GetEncoding("shift_jis");

		/// <summary>
		/// Adds the CSV items to the File menu, before its closing separator, and the Tools menu before
		/// the frame box.
		/// </summary>
		void InitializeToolMenu()
		{
			int at = this.FileMenu.DropDownItems.Count - 2;
			this.FileMenu.DropDownItems.Insert(at, new ToolStripMenuItem("CSV出力(&E)...", null, (s, e) => AskFile(new SaveFileDialog { Filter = PmdProc.DlgFilter_CSV, DefaultExt = PmdProc.Ext_CSV }, ExportCsv)));
			this.FileMenu.DropDownItems.Insert(at + 1, new ToolStripMenuItem("CSV読み込み(&I)...", null, (s, e) => AskFile(new OpenFileDialog { Filter = PmdProc.DlgFilter_CSV }, ImportCsv)));
			this.ToolMenu = new ToolStripMenuItem("ツール(&T)");
			this.ToolMenu.DropDownItems.Add("モデル解析(&A)", null, (s, e) => ShowText("モデル解析", AnalyzeModel()));
			this.ToolMenu.DropDownItems.Add("bonファイルからボーン名(&B)...", null, (s, e) => RenameBonesFromBon());
			this.ToolMenu.DropDownItems.Add("MikuMikuDanceへ送る(&M)", null, (s, e) => SendToMMD());
			this.MainMenu.Items.Insert(this.MainMenu.Items.IndexOf(this.FrameBox), this.ToolMenu);
		}

		/// <summary>
		/// Writes the whole model as CSV lines.
		/// </summary>
		public void ExportCsv(string path)
		{
			try
			{
				File.WriteAllLines(path, PmxTextConvert.ToLineList(PmxObject.Pmx, this.Pmx), CsvEncoding);
			}
			catch (Exception ex)
			{
				ShowError(path, ex);
			}
		}

		/// <summary>
		/// Reads CSV lines into the current model: items named as in the model are updated, the
		/// others added.
		/// </summary>
		public void ImportCsv(string path)
		{
			try
			{
				PmxTextConvert.UpdateToPmx(this.Pmx, File.ReadAllLines(path, CsvEncoding), PmxObject.Pmx);
				UpdateModel();
			}
			catch (Exception ex)
			{
				ShowError(path, ex);
			}
		}

		/// <summary>
		/// The report of the model's problems: the PMD report for a model opened from a .pmd file.
		/// </summary>
		public string AnalyzeModel()
		{
			if (PmdProc.IsPmdPath(this.Pmx.FilePath))
				return PMDAnalyze.AnalyzePmdInfo(PmxConvert.PmxToPmd(this.Pmx), this.Pmx.FilePath);
			return PmxAnalyzeText.InfoText(this.Pmx);
		}

		void ShowText(string title, string text)
		{
			using (var form = new Form { Text = title, ClientSize = new System.Drawing.Size(480, 560), StartPosition = FormStartPosition.CenterParent })
			{
				var box = new TextBox { Text = text, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill };
				form.Controls.Add(box);
				form.Shown += (s, e) => box.Select(0, 0);
				form.ShowDialog(this);
			}
		}

		/// <summary>
		/// Renames the bones that a .bon file names; the file is asked for beside the model.
		/// </summary>
		public void RenameBonesFromBon()
		{
			string folder = this.Pmx.FilePath == "" ? "" : Path.GetDirectoryName(this.Pmx.FilePath);
			if (RDB2_BoneRepair.RepairBone_RDB2(this.Pmx, folder))
				UpdateModel();
		}

		/// <summary>
		/// Drops the model's file onto a running MikuMikuDance.
		/// </summary>
		public void SendToMMD()
		{
			Process p = PmdProc.FindMMD();
			if (p == null)
			{
				MessageBox.Show("MikuMikuDanceが見付かりませんでした.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			PmdProc.DropFileToProcess(p, this.Pmx.FilePath);
		}
	}
}
