using System;
using System.IO;
using System.Windows.Forms;
using PEPlugin.Form;
using PEPlugin.Pmd;
using PEPlugin.Pmx;
using PEPlugin.View;
using PEPlugin.Vmd;
using PEPlugin.Vme;

namespace PMDEditor
{
	/// <summary>
	/// The plugin host side of the main window: the Plugin menu, and the connectors through which a
	/// plugin gets the current model and hands it back, and previews a motion in the view.
	/// </summary>
	public partial class MainForm : IPXPmxConnector, IPEPmdConnector, IPEFormConnector, IPEViewConnector, IPEPMDViewConnector
	{
		public ToolStripMenuItem PluginMenu;
		public PluginManager Plugins;
		public RunExternPluginForm ExternPluginForm = new RunExternPluginForm();
		public PmdUndoManager UndoManager;

		/// <summary>
		/// The plugin host on this window's connectors, and the Plugin menu: the external plugin
		/// form, then an item for each plugin found under the plugin folder, in a submenu for each
		/// sub-folder.
		/// </summary>
		void InitializePlugins()
		{
			this.UndoManager = new PmdUndoManager(this.Pmx);
			PluginManager.SlimDXAssemblyPath = CommonDataPath.SlimDXAssemblyPath;
			this.Plugins = new PluginManager(new PluginBridge { PmxConnector = this, PmdConnector = this, FormConnector = this, ViewConnector = this });
			// The folder in full, as the paths found under it come back, so that each sub-folder
			// is told by its name alone.
			this.Plugins.FindPlugins(Path.GetFullPath(CommonDataPath.PluginFolder));
			this.ExternPluginForm.Initialize(this.Plugins);

			this.PluginMenu = new ToolStripMenuItem("プラグイン(&P)");
			this.PluginMenu.DropDownItems.Add("外部プラグイン実行(&E)...", null, (s, e) => this.ExternPluginForm.Show(this));
			this.PluginMenu.DropDownItems.Add(new ToolStripSeparator());
			this.Plugins.RegisterMenu(this.PluginMenu);
			this.MainMenu.Items.Insert(this.MainMenu.Items.IndexOf(this.FrameBox), this.PluginMenu);
			this.FormClosed += (s, e) => this.Plugins.Dispose();
		}

		/// <summary>
		/// Once the window is shown (its device made on load): the primitive builders make their
		/// meshes on its device, and the start-up plugins run.
		/// </summary>
		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			PXPrimitiveBuilder.SDXDevice = this.D3D.Direct3DDevice;
			PEXPrimitiveBuilder.SDXDevice = this.D3D.Direct3DDevice;
			this.Plugins.RunBootupPlugin();
		}

		/// <summary>
		/// A copy of the current model; UpdatePmx takes it back.
		/// </summary>
		public IPXPmx GetCurrentPmx()
		{
			return new PXPmx(this.Pmx);
		}

		public void UpdatePmx(IPXPmx pmx, PmxUpdateObject update, int[] ix)
		{
			var px = (PXPmx)pmx;
			px.ConvertToBase(update, ix);
			// ConvertToBase leaves the header and model info below; the plugin's are taken too.
			px.Header = px.PXHeader;
			px.ModelInfo = px.PXModelInfo;
			TakeModel(px);
		}

		/// <summary>
		/// A copy of the current model in PMD form; UpdatePmd takes it back.
		/// </summary>
		public IPEPmd GetCurrentPmd()
		{
			return new PEPmd(this.Pmx);
		}

		public void UpdatePmd(IPEPmd pmd, UpdateObject update, int[] ix)
		{
			var pmx = new Pmx(this.Pmx);
			((PEPmd)pmd).UpdatePmx(pmx, update, ix);
			TakeModel(pmx);
		}

		/// <summary>
		/// A plugin's model becomes the current model (copied into it) as one edit: undone as one
		/// step, the view made anew for it.
		/// </summary>
		void TakeModel(Pmx pmx)
		{
			EditModel(() => PmxEdit.UpdateAll(this.Pmx, pmx));
		}

		public IPEPMDViewConnector PMDView { get { return this; } }

		/// <summary>
		/// A preview plays on the view's model, the current one: the motion binds to it by the
		/// bone and morph names of the model the plugin made it for. vmd, when given, is the
		/// motion until the events are set.
		/// </summary>
		public void BootupVmdView(IPEPmd pmd, IPEVmd vmd)
		{
			this.PlayTimer.Stop();
			if (vmd != null) SetMotion(((PEVmdClass)vmd).ToVmd());
		}

		public void BootupVmdView(IPXPmx pmx, IPEVmd vmd)
		{
			BootupVmdView((IPEPmd)null, vmd);
		}

		/// <summary>
		/// The events of frames begin to end, run (a run that fails has said so and gives null),
		/// become the motion.
		/// </summary>
		public void SetVmeEvent(IPEVme vme, int begin, int end)
		{
			IPEVmeResult result = ((PEVme)vme).Run(begin, end);
			if (result != null) SetVmeEvent(result, begin, end);
		}

		/// <summary>
		/// The keys of frames begin to end of a result become the motion.
		/// </summary>
		public void SetVmeEvent(IPEVmeResult result, int begin, int end)
		{
			Vmd vmd = ((PEVmdClass)((PEVmeResultClass)result).ToMotionVmd()).ToVmd();
			vmd.MotionList.RemoveAll(k => k.FrameIndex < begin || k.FrameIndex > end);
			vmd.SkinList.RemoveAll(k => k.FrameIndex < begin || k.FrameIndex > end);
			SetMotion(vmd);
		}

		/// <summary>
		/// The view draws no bones, with or without a preview, so this changes nothing.
		/// </summary>
		public bool ShowBoneVmdView { set { } }

		/// <summary>
		/// Plays the motion from frame 0, as Motion > Play does from the frame shown.
		/// </summary>
		public void PlayVmdView()
		{
			SetFrame(0);
			this.PlayTimer.Start();
		}

		void SetMotion(Vmd vmd)
		{
			this.Vmd = vmd;
			this.Motion.SetVmd(vmd);
			SetFrame(this.Frame);
		}
	}
}
