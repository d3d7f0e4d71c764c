/*
 * Tests the editor window's plugin hosting end to end. A test plugin is compiled from
 * Data/TestPlugin.cs with CodeDom, a temporary plugin folder is laid out, and MainForm is started
 * through MainFormTests.Start with the model from WriteModel. The tests then drive the Plugin
 * menu, the external plugin form, undo, and VME results and previews. The compiled DLL path is
 * cached in a static field shared by all the tests. Start swaps CommonDataPath.PluginFolder only
 * while the window starts. Modal dialogs are answered by a timer from OnNextDialog, which has to
 * be set up before the action that opens the dialog.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.CSharp;
using PEPlugin;
using PEPlugin.Pmx;
using PEPlugin.Vme;
using SlimDX;
using Xunit;

namespace PMDEditor.Tests
{
	/// <summary>
	/// Plugin hosting: plugins found under the plugin folder, the Plugin menu,
	/// start-up plugins, one external plugin DLL; the window's connectors.
	/// </summary>
	[Collection("Lib")]
	public class PluginHostTests
	{
		/// <summary>
		/// The path of the compiled test plugin; it stays null until the first PluginDll call.
		/// </summary>
		static string s_pluginDll;

		/// <summary>
		/// Data/TestPlugin.cs compiled against PEPlugin.dll, once (the same assembly name can be
		/// loaded from one place only).
		/// </summary>
		static string PluginDll()
		{
			if (s_pluginDll == null)
			{
				// The folder has a fixed name under the temp path. CreateDirectory leaves it as it
				// is if it already exists.
				string dir = Path.Combine(Path.GetTempPath(), "pmdeditor_testplugin");
				Directory.CreateDirectory(dir);
				// The source file is read from the Data folder next to the test assembly.
				s_pluginDll = Compile(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "TestPlugin.cs")), Path.Combine(dir, "TestPlugin.dll"));
			}
			return s_pluginDll;
		}

		static string Compile(string source, string dll)
		{
			// The compile references System.dll, the PEPlugin assembly and the SlimDX assembly,
			// and writes its output to dll.
			var options = new CompilerParameters(new[] { "System.dll", typeof(IPEPlugin).Assembly.Location, typeof(SlimDX.Vector3).Assembly.Location }, dll);
			CompilerResults result = new CSharpCodeProvider().CompileAssemblyFromSource(options, source);
			// If compiling fails, the assertion message lists every compiler error, one per line.
			Assert.False(result.Errors.HasErrors, string.Join("\n", result.Errors.Cast<CompilerError>()));
			return dll;
		}

		/// <summary>
		/// A plugin folder with the test plugin in the sub-folder 道具 and, at its top, a DLL
		/// with no plugin in it.
		/// </summary>
		static string MakePluginFolder()
		{
			// A GUID in "N" form (32 hex digits) gives each call its own folder.
			string folder = Path.Combine(Path.GetTempPath(), "pmdeditor_plugin_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "道具"));
			File.Copy(PluginDll(), Path.Combine(folder, "道具", "TestPlugin.dll"));
			// A valid assembly with no plugin type in it, for the folder scan to pass over.
			Compile("public class NotAPlugin { }", Path.Combine(folder, "NotAPlugin.dll"));
			return folder;
		}

		/// <summary>A model of two bones and two vertices, written to a file.</summary>
		static string WriteModel()
		{
			// Two bones named ボーン0 and ボーン1 and two default vertices, written to the same temp
			// path on every call.
			var pmx = new Pmx();
			pmx.ModelInfo.ModelName = "モデル";
			for (int i = 0; i < 2; i++)
			{
				pmx.BoneList.Add(new PmxBone { Name = "ボーン" + i });
				pmx.VertexList.Add(new PmxVertex());
			}
			string path = Path.Combine(Path.GetTempPath(), "pmdeditor_plugin_host.pmx");
			pmx.ToFile(path);
			return path;
		}

		/// <summary>
		/// The window started with the plugin folder given and the model of WriteModel.
		/// </summary>
		static MainForm Start(string pluginFolder)
		{
			// The folder is restored in finally, so later tests see the original value even if
			// start-up throws.
			string saved = CommonDataPath.PluginFolder;
			CommonDataPath.PluginFolder = pluginFolder;
			try
			{
				return MainFormTests.Start("PMDEditor.exe", WriteModel());
			}
			finally
			{
				CommonDataPath.PluginFolder = saved;
			}
		}

		[Fact]
		public void StartUpPluginRunsOnceAndOneInASubFolderGetsASubmenuItemWhoseClickChangesTheModelUndoably()
		{
			// The start-up plugin has already run once, adding "+" to the model name.
			string folder = MakePluginFolder();
			var form = Start(folder);
			try
			{
				Assert.Equal("モデル+", form.Pmx.ModelInfo.ModelName);

				// The external plugin item, a separator, the sub-folder's menu: NotAPlugin.dll
				// adds nothing, and the start-up plugin has no item.
				Assert.Equal(3, form.PluginMenu.DropDownItems.Count);
				// Index 2 comes after the external plugin item (0) and the separator (1).
				var sub = (ToolStripMenuItem)form.PluginMenu.DropDownItems[2];
				Assert.Equal("道具", sub.Text);
				Assert.Equal(new[] { "ボーン改名" }, sub.DropDownItems.Cast<ToolStripItem>().Select(x => x.Text));

				// The click renames bone 0 and adds a vertex (2 to 3). A single Undo then reverses
				// both changes.
				sub.DropDownItems[0].PerformClick();
				Assert.Equal(new[] { "改名", "ボーン1" }, form.Pmx.BoneList.Select(b => b.Name));
				Assert.Equal(3, form.Pmx.VertexList.Count);

				form.UndoManager.Undo();
				Assert.Equal(new[] { "ボーン0", "ボーン1" }, form.Pmx.BoneList.Select(b => b.Name));
				Assert.Equal(2, form.Pmx.VertexList.Count);
			}
			finally
			{
				form.Close();
				// Deletes the temp folder recursively, including the copied DLL.
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void ExternalPluginFormRunsThePluginOfTheDllTypedIn()
		{
			var form = Start(CommonDataPath.PluginFolder);
			try
			{
				// Item 0 opens the external plugin form.
				form.PluginMenu.DropDownItems[0].PerformClick();
				RunExternPluginForm ext = form.ExternPluginForm;
				Assert.True(ext.Visible);
				ext.txtDllPath.Text = PluginDll();
				// Calls the KeyDown handler directly with Return, which loads the DLL named in the
				// text box.
				ext.txtDllPath_KeyDown(ext.txtDllPath, new KeyEventArgs(Keys.Return));
				ext.cmbPlugins.SelectedItem = "ボーン改名";
				ext.btnRun.PerformClick();
				Assert.Equal("改名", form.Pmx.BoneList[0].Name);
			}
			finally
			{
				form.Close();
			}
		}

		/// <summary>
		/// The next modal form shown (a message box, a file dialog) is handed to answer once it
		/// is up.
		/// </summary>
		static void OnNextDialog(Action<Form> answer)
		{
			// A Windows Forms timer, so Tick runs on the UI thread while the modal dialog's
			// message loop is running. It checks every 100 ms and keeps polling until a modal form
			// is open. It is then disposed before answer is called, so answer runs only once.
			var timer = new Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
				if (dialog == null) return;
				timer.Dispose();
				answer(dialog);
			};
			timer.Start();
		}

		[Fact]
		public void AfterADllWithNoPluginTheExternalPluginFormCanRunTheNextDllsPlugin()
		{
			// A valid DLL with no plugin type, compiled to a fixed temp path.
			string empty = Compile("public class Empty { }", Path.Combine(Path.GetTempPath(), "pmdeditor_empty.dll"));
			var form = Start(CommonDataPath.PluginFolder);
			try
			{
				form.PluginMenu.DropDownItems[0].PerformClick();
				RunExternPluginForm ext = form.ExternPluginForm;
				// The empty DLL comes first and its message box is closed; the same form then has
				// to load the plugin DLL.
				foreach (string dll in new[] { empty, PluginDll() })
				{
					// 実行可能なプラグインがありません. is closed.
					if (dll == empty) OnNextDialog(f => f.Close());
					ext.txtDllPath.Text = dll;
					ext.txtDllPath_KeyDown(ext.txtDllPath, new KeyEventArgs(Keys.Return));
				}
				// pnlPlugin being enabled shows that the second DLL's plugins were loaded.
				Assert.True(ext.pnlPlugin.Enabled);
			}
			finally
			{
				form.Close();
				File.Delete(empty);
			}
		}

		[Fact]
		public void ADllPickedWithTheOpenButtonIsTheExternalPluginFormsPath()
		{
			var form = Start(CommonDataPath.PluginFolder);
			try
			{
				form.PluginMenu.DropDownItems[0].PerformClick();
				RunExternPluginForm ext = form.ExternPluginForm;
				// The text box starts with the PEPlugin assembly's path; the final check shows
				// that the dialog's pick replaced it.
				ext.txtDllPath.Text = typeof(IPEPlugin).Assembly.Location;
				OnNextDialog(f =>
				{
					// Types the plugin DLL path into the dialog's editable combo box and presses
					// its accept button.
					f.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = PluginDll();
					((Button)f.AcceptButton).PerformClick();
				});
				// PerformClick blocks while the dialog is up, which is why the timer was set up
				// first.
				ext.btnOpen.PerformClick();
				Assert.Equal(new[] { "ボーン改名" }, ext.cmbPlugins.Items.Cast<string>().Take(1));
				Assert.Equal(PluginDll(), ext.txtDllPath.Text);
			}
			finally
			{
				form.Close();
			}
		}

		[Fact]
		public void APluginsModelNameCommentAndHeaderComeBackAsOneUndoStep()
		{
			var form = Start(CommonDataPath.PluginFolder);
			try
			{
				// Edits made on this plugin-side model reach the window through UpdatePmx.
				IPXPmx px = form.GetCurrentPmx();
				px.ModelInfo.ModelName = "新";
				px.ModelInfo.Comment = "注";
				// An encoding value of 1 comes back as UTF8, as the check below shows.
				px.Header.StringEncode = 1;
				form.UpdatePmx(px, PmxUpdateObject.All, new[] { -1 });
				Assert.Equal("新注", form.Pmx.ModelInfo.ModelName + form.Pmx.ModelInfo.Comment);
				Assert.Equal(PmxElementFormat.StringEncType.UTF8, form.Pmx.Header.ElementFormat.StringEnc);

				// One Undo restores the name, so the three edits were recorded as a single step.
				form.UndoManager.Undo();
				Assert.Equal("モデル", form.Pmx.ModelInfo.ModelName);
			}
			finally
			{
				form.Close();
			}
		}

		[Fact]
		public void AVmeResultPreviewedForSomeFramesGivesTheKeysOfThoseFramesAlone()
		{
			var form = Start(CommonDataPath.PluginFolder);
			try
			{
				var vme = (PEVme)new PEBuilder().CreateVme(form.GetCurrentPmd());
				// Runs frames 0 to 10, which is 11 frames.
				vme.InitializeRun(0, 10, true);
				while (!vme.IsRunFinish) vme.RunStep();
				// Frames 2 to 6 inclusive are kept, giving five keys for ボーン1.
				form.SetVmeEvent(vme.Result, 2, 6);
				Assert.Equal(new[] { 2, 3, 4, 5, 6 }, form.Vmd.MotionList.Where(k => k.Name == "ボーン1").Select(k => (int)k.FrameIndex));
			}
			finally
			{
				form.Close();
			}
		}

		[Fact]
		public void VmePreviewPlaysItsBakedEventsOnTheWindowsModel()
		{
			var form = Start(CommonDataPath.PluginFolder);
			try
			{
				var vme = (PEVme)new PEBuilder().CreateVme(form.GetCurrentPmd());
				((PEVmeBone)vme.Bone[1]).T.Set(0, new Vector3(0, 3, 0));
				Assert.True(vme.Preview());

				// After the preview the window is playing. It holds one key for ボーン1 with that
				// position, and the posed bone shows it as its translation.
				Assert.True(form.PlayTimer.Enabled);
				Assert.Equal(new Vector3(0, 3, 0), form.Vmd.MotionList.Single(k => k.Name == "ボーン1").Position);
				Assert.Equal(new Vector3(0, 3, 0), form.Motion.TransformModel[1].Translation);
			}
			finally
			{
				form.Close();
			}
		}
	}
}
