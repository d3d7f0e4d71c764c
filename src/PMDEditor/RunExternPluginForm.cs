/*
 * Lets the user choose a plugin DLL by typing its path and pressing Enter, by browsing or by
 * dropping a file, then lists and runs the plugins found in it. OpenPluginDll finds plugin types
 * in the DLL. InitPluginInfo creates an instance of each and fills the combo box, keeping Modules
 * in step with its items so that the selected index picks the instance. btnRun_Click hands that
 * instance to the PluginManager given by Initialize, which must be called before running. A close
 * by the user only hides the form, so the loaded list survives.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.IO;

namespace PMDEditor
{
	public partial class RunExternPluginForm : Form
	{
		#region プロパティ
		public PluginManager m_PEPluginManager;
		public PluginManager PEPluginManager
		{
			get { return m_PEPluginManager; }
			set { m_PEPluginManager = value; }
		}

		public PEPlugin.Info.PluginInfo[] m_infos;
		public PEPlugin.Info.PluginInfo[] Infos
		{
			get { return m_infos; }
			set { m_infos = value; }
		}

		public PEPlugin.IPEPlugin[] m_modules;
		public PEPlugin.IPEPlugin[] Modules
		{
			get { return m_modules; }
			set { m_modules = value; }
		}
		#endregion

		public RunExternPluginForm()
		{
			InitializeComponent();

			// 閉じる処理書き換え
			this.FormClosing += new FormClosingEventHandler(Event_FormClosing);
		}

		#region イベント
		/// <summary>
		/// 閉じる際のイベント
		/// </summary> 
		public void Event_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Other close reasons, such as application exit, close the form normally.
			if (e.CloseReason == CloseReason.UserClosing)
			{
				//中身を消さない様にする
				e.Cancel = true;

				//非表示にする
				this.Visible = false;
			}
		}
		#endregion

		public void Initialize(PluginManager manager)
		{
			this.PEPluginManager = manager;
		}

		#region ファイルドラッグドロップ
		public void txtDllPath_KeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				if (e.KeyCode == System.Windows.Forms.Keys.Return)
				{
					string ip = txtDllPath.Text;
					// Empty text is ignored, and errors from loading are swallowed.
					if (string.IsNullOrEmpty(ip)) return;
					OpenPluginDll(ip);
				}
			}
			catch (Exception)
			{

			}
		}

		public void btnOpen_Click(object sender, EventArgs e)
		{
			try
			{
				using (OpenFileDialog ofd = new OpenFileDialog())
				{
					ofd.Filter = "dllファイル (*.dll)|*.dll|すべてのファイル (*.*)|*.*";

					if (!string.IsNullOrEmpty(txtDllPath.Text))
					{
						string ip = txtDllPath.Text;
						if (System.IO.File.Exists(ip))
							ofd.FileName = ip;
						else if (System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(ip)))
							ofd.InitialDirectory = System.IO.Path.GetDirectoryName(ip);
					}

					if (ofd.ShowDialog() == DialogResult.OK)
					{
						txtDllPath.Text = ofd.FileName;
						OpenPluginDll(ofd.FileName);
					}
				}
			}
			catch (Exception)
			{

			}
		}


		public void Event_DragEnter(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				/* ドラッグされているのがファイルの時はコピー効果を表示 */
				e.Effect = DragDropEffects.Copy;
			}
			else
			{
				/* ファイル以外の時は受け付けない */
				e.Effect = DragDropEffects.None;
			}
		}


		public void Event_DragDrop(object sender, DragEventArgs e)
		{
			try
			{
				// Only the first dropped file is used, and only if its extension is .dll in any
				// letter case.
				string[] dropFilePaths = (string[])e.Data.GetData(DataFormats.FileDrop, false);
				string path = dropFilePaths[0];
				string ext = System.IO.Path.GetExtension(path);

				#region 拡張子をチェック
				if (ext.ToLower() != ".dll")
				{
					return;
				}
				#endregion

				txtDllPath.Text = path;
				OpenPluginDll(path);
			}
			catch (Exception)
			{

			}
		}

		public void OpenPluginDll(string dllPath)
		{
			// Paths that do not end in .dll, such as one typed into the text box, are ignored
			// without a message.
			if (Path.GetExtension(dllPath).ToLower() != ".dll") return;

			Infos = PEPlugin.Info.PluginInfo.FindPlugin(dllPath, Path.GetDirectoryName(dllPath),
					typeof(PEPlugin.IPEPlugin).FullName);

			InitPluginInfo();

			// The warning appears after the list has been cleared and the panel disabled.
			if (Infos == null || Infos.Length <= 0)
				MessageBox.Show("実行可能なプラグインがありません.",
					"エラー", MessageBoxButtons.OK, MessageBoxIcon.Warning);

		}

		/// <summary>
		/// PEｨﾝﾌｫｸﾗｽ群を初期化します。
		/// </summary>
		public void InitPluginInfo()
		{
			cmbPlugins.Items.Clear();

			if (Infos == null || Infos.Length <= 0)
			{
				this.pnlPlugin.Enabled = false;

				Modules = null;

				return;
			}

			this.pnlPlugin.Enabled = true;

			// PEｲﾝｽﾀﾝｽ作成
			Modules = new PEPlugin.IPEPlugin[Infos.Length];

			for (int i = 0; i < Infos.Length; i++)
			{
				string pname = "";

				PEPlugin.IPEPlugin pm = Infos[i].CreatePEInstance();

				if (pm != null)
				{
					if (pm.Option.RegisterMenu)
					{
						pname = pm.Option.RegisterMenuText;
					}
					else
					{
						pname = pm.Name;
					}

					// Instances are packed by combo position, not by Infos index. If Infos has
					// three entries and the second fails to create, Modules holds the first and
					// third at 0 and 1, and slot 2 stays null.
					Modules[cmbPlugins.Items.Count] = pm;
					cmbPlugins.Items.Add(pname);
				}
			}
			if (cmbPlugins.Items.Count > 0)
				cmbPlugins.SelectedIndex = 0;
		}

		public void btnRun_Click(object sender, EventArgs e)
		{
			try
			{
				if (cmbPlugins.Items.Count <= 0) return;
				if (Infos == null || Infos.Length <= 0) return;
				if (Modules == null || Modules.Length <= 0) return;

				int n = cmbPlugins.SelectedIndex;
				if (n < 0) return;

				PEPlugin.IPEPlugin pe = Modules[n];

				if (pe == null) return;

				// Example: a plugin with Bootup and RegisterMenu both true runs once as a boot
				// run, then runs again as a normal run only if chkRunBootTo is checked. With
				// Bootup false it runs only when RegisterMenu is true.
				bool runFlag = pe.Option.RegisterMenu;

				if (pe.Option.Bootup == true)
				{
					PEPluginManager.RunPlugin(pe, txtDllPath.Text, true);
					if (!chkRunBootTo.Checked)
						runFlag = false;
				}
				if (runFlag)
				{
					PEPluginManager.RunPlugin(pe, txtDllPath.Text, false);
				}
			}
			catch (Exception)
			{

			}
		}

		#endregion
	}
}
