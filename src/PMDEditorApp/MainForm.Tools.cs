using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace PMDEditor
{
	/// <summary>
	/// The main window's text exchange (CSV, and the material and block text of the Edit menu),
	/// model check, bone names from .bon and Send to MikuMikuDance.
	/// </summary>
	public partial class MainForm
	{
		public ToolStripMenuItem ToolMenu;

		/// <summary>
		/// CSV files are Shift_JIS, as every text file the library reads (boot file, IK limits, .bon).
		/// </summary>
		public static Encoding CsvEncoding = Encoding.GetEncoding("shift_jis");

		/// <summary>
		/// Adds the CSV items to the File menu, before its closing separator, the text items to the
		/// Edit menu, and the Tools menu before the frame box.
		/// </summary>
		void InitializeToolMenu()
		{
			var text = Sub("テキスト(&T)");
			TextItems(text, "MaterialText", "材質テキスト", PmxIndexKind.Material,
				i => PmdProc.IsPmdPath(this.Pmx.FilePath) ? PmdProc.MaterialText.ToText(this.Pmx.MaterialList[i]) : PmxMaterialText.ToText(this.Pmx.MaterialList[i]),
				s =>
				{
					Func<PmxMaterial, string, PmxMaterial> from = PmxMaterialText.IsMaterialText(s) ? PmxMaterialText.FromText : (Func<PmxMaterial, string, PmxMaterial>)PmdProc.MaterialText.FromText;
					return Ask(Items("材質テキストの貼り付け先", PmxIndexKind.Material)).Selected.Count(i => from(this.Pmx.MaterialList[i], s) != null) > 0;
				});
			TextItems(text, "BoneText", "ボーンテキスト", PmxIndexKind.Bone,
				i => PmdProc.PMDText.Bone.ToText(this.Pmx, i), s => Append(this.Pmx.BoneList, PmdProc.PMDText.Bone.FromText(this.Pmx, Lines(s))));
			TextItems(text, "IKText", "IKテキスト", PmxIndexKind.Bone,
				i => PmdProc.PMDText.IK.ToText(this.Pmx, this.Pmx.BoneList[i]), s => PmdProc.PMDText.IK.FromText(this.Pmx, Lines(s)));
			TextItems(text, "NodeText", "表示枠テキスト", PmxIndexKind.Node,
				i => PmdProc.PMDText.FrameNode.ToText(this.Pmx, this.Pmx.NodeList[i]), s => Append(this.Pmx.NodeList, PmdProc.PMDText.FrameNode.FromText(this.Pmx, Lines(s))));
			TextItems(text, "BodyText", "剛体テキスト", PmxIndexKind.Body,
				i => PmdProc.PMDText.Body.ToText(this.Pmx, i), s => Append(this.Pmx.BodyList, PmdProc.PMDText.Body.FromText(this.Pmx, Lines(s))));
			TextItems(text, "JointText", "Jointテキスト", PmxIndexKind.Joint,
				i => PmdProc.PMDText.Joint.ToText(this.Pmx, i), s => Append(this.Pmx.JointList, PmdProc.PMDText.Joint.FromText(this.Pmx, Lines(s))));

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
		/// Copy: the text of the items picked, one block each, blank lines between, to the
		/// clipboard. Paste: the clipboard's text into the model (paste, true when it changed the
		/// model), as one undo step.
		/// </summary>
		void TextItems(ToolStripMenuItem menu, string name, string title, PmxIndexKind kind, Func<int, string> toText, Func<string, bool> paste)
		{
			Item(menu, "Copy" + name, title + "のコピー...", () =>
				Clipboard.SetText(string.Join(Environment.NewLine, Ask(Items(title + "のコピー", kind)).Selected.Select(toText))));
			Item(menu, "Paste" + name, title + "の貼り付け", () =>
			{
				string s = Clipboard.GetText();
				EditModel(() => paste(s));
			});
		}

		static string[] Lines(string s)
		{
			return s.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
		}

		/// <summary>
		/// Adds the items read (null when the text could not be read); true when there were any.
		/// </summary>
		static bool Append<T>(List<T> list, List<T> add)
		{
			if (add == null) return false;
			list.AddRange(add);
			return add.Count > 0;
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
		/// Reads CSV lines into the current model, as one undo step: items named as in the model
		/// are updated, the others added.
		/// </summary>
		public void ImportCsv(string path)
		{
			try
			{
				string[] lines = File.ReadAllLines(path, CsvEncoding);
				EditModel(() => PmxTextConvert.UpdateToPmx(this.Pmx, lines, PmxObject.Pmx));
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
		/// Renames the bones that a .bon file names, as one undo step; the file is asked for beside
		/// the model.
		/// </summary>
		public void RenameBonesFromBon()
		{
			string folder = this.Pmx.FilePath == "" ? "" : Path.GetDirectoryName(this.Pmx.FilePath);
			EditModel(() => RDB2_BoneRepair.RepairBone_RDB2(this.Pmx, folder));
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
