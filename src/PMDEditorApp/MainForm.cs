using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SlimDX;
using SDXLib;

namespace PMDEditor
{
	/// <summary>
	/// The main window: menu and view.
	/// </summary>
	public partial class MainForm : Form
	{
		public ExtMenuStrip MainMenu;
		public ToolStripMenuItem FileMenu;
		public ToolStripMenuItem MotionMenu;
		public ToolStripMenuItem ViewMenu;
		/// <summary>The frame the model is posed at; a number typed and Enter pose it there.</summary>
		public ToolStripTextBox FrameBox;
		public SingleBufferedPictureBox View;
		public HandleContext HandleMenu = new HandleContext();
		public Timer PlayTimer = new Timer();

		/// <summary>The current model.</summary>
		public Pmx Pmx = new Pmx();
		public D3DManager D3D;
		public PmxModelEf ModelEf;
		public CameraControler CameraCtrl;

		/// <summary>The motion opened (empty until one is), bound to the current model by Motion.</summary>
		public Vmd Vmd = new Vmd();
		public VmdModelMotion Motion;
		public TransformPhysics Physics = new TransformPhysics();
		public VpdTransform PoseTransform;
		/// <summary>The pose that Copy pose took, or null.</summary>
		public Vpd CopiedPose;
		public int Frame;

		DeviceInitializeParameter m_boot;
		string m_bootPmdFile, m_bootVmdFile, m_toonFolder;
		Point m_rightDown;

		/// <summary>
		/// boot: the device and effect settings; bootPmdFile, bootVmdFile: a model and a motion to
		/// open at the start, or ""; toonFolder: the folder of the shared toon textures.
		/// </summary>
		public MainForm(DeviceInitializeParameter boot, string bootPmdFile, string bootVmdFile, string toonFolder)
		{
			m_boot = boot;
			m_bootPmdFile = bootPmdFile;
			m_bootVmdFile = bootVmdFile;
			m_toonFolder = toonFolder;

			this.Text = "PMDEditor";
			this.ClientSize = new Size(800, 600);

			this.View = new SingleBufferedPictureBox();
			this.View.Dock = DockStyle.Fill;
			this.Controls.Add(this.View);

			this.MainMenu = new ExtMenuStrip();
			this.FileMenu = new ToolStripMenuItem("ファイル(&F)");
			this.FileMenu.DropDownItems.Add("開く(&O)...", null, (s, e) => AskFile(new OpenFileDialog(), OpenModel));
			this.FileMenu.DropDownItems.Add("名前を付けて保存(&A)...", null, (s, e) => AskFile(new SaveFileDialog { DefaultExt = PmdProc.Ext_Pmx }, SaveModel));
			this.FileMenu.DropDownItems.Add(new ToolStripSeparator());
			this.FileMenu.DropDownItems.Add("終了(&X)", null, (s, e) => this.Close());
			this.MotionMenu = new ToolStripMenuItem("モーション(&M)");
			this.MotionMenu.DropDownItems.Add("VMD読み込み(&O)...", null, (s, e) => AskFile(new OpenFileDialog { Filter = PmdProc.DlgFilter_Vmd }, OpenMotion));
			this.MotionMenu.DropDownItems.Add(new ToolStripSeparator());
			this.MotionMenu.DropDownItems.Add("再生(&P)", null, (s, e) => this.PlayTimer.Start());
			this.MotionMenu.DropDownItems.Add("停止(&S)", null, (s, e) => this.PlayTimer.Stop());
			this.MotionMenu.DropDownItems.Add(new ToolStripSeparator());
			this.MotionMenu.DropDownItems.Add("ポーズコピー(&C)", null, (s, e) => CopyPose());
			this.MotionMenu.DropDownItems.Add("ポーズ貼り付け(&V)", null, (s, e) => PastePose());
			// The weight and UV views draw with the OnlyToon effect only (PmxModelEf.Draw).
			this.ViewMenu = new ToolStripMenuItem("表示(&V)");
			Item(this.ViewMenu, "DrawNormal", "通常", () => SetDrawMode(PmxModelEf.DrawModeType.Normal));
			Item(this.ViewMenu, "DrawWeight", "ウェイト...", () =>
			{
				int[] bx = Ask(Items("ウェイト表示: ボーン (3つまで)", PmxIndexKind.Bone)).Selected;
				this.ModelEf.SetWeightBone(At(bx, 0), At(bx, 1), At(bx, 2));
				SetDrawMode(PmxModelEf.DrawModeType.Weight);
			});
			Item(this.ViewMenu, "DrawUV", "UV", () => SetDrawMode(PmxModelEf.DrawModeType.UV));
			Item(this.ViewMenu, "DrawUVA", "追加UV...", () =>
			{
				this.ModelEf.UVAObject = (int)Ask(new EditInputDialog("追加UV表示").AddValue("追加UV (0から)", 0)).Value(0);
				SetDrawMode(PmxModelEf.DrawModeType.UVA);
			});
			this.FrameBox = new ToolStripTextBox();
			this.FrameBox.ToolTipText = "フレーム";
			this.FrameBox.Text = "0";
			this.FrameBox.TextBox.MinimumSize = new Size(60, 0);
			this.FrameBox.KeyDown += (s, e) =>
			{
				int f;
				if (e.KeyCode == Keys.Enter && int.TryParse(this.FrameBox.Text, out f)) SetFrame(f);
			};
			this.MainMenu.Items.AddRange(new ToolStripItem[] { this.FileMenu, this.MotionMenu, this.ViewMenu, this.FrameBox });
			this.Controls.Add(this.MainMenu);
			this.MainMenuStrip = this.MainMenu;
			InitializePlugins();
			InitializeEditMenu();
			InitializeToolMenu();

			// Played at the motion's rate (VmdMotionFrameBase: 60 frames a second), from the start
			// again after the last key.
			this.PlayTimer.Interval = 1000 / 60;
			this.PlayTimer.Tick += (s, e) => SetFrame(this.Frame < this.Motion.LastFrame ? this.Frame + 1 : 0);

			// The handle mode is the item checked in the view's context menu; 非表示 checks none.
			foreach (ToolStripItem item in this.HandleMenu.DropMenu.Items)
			{
				var mi = item as ToolStripMenuItem;
				if (mi == null) continue;
				mi.Click += (s, e) =>
				{
					this.HandleMenu.SetAllChecked(false);
					mi.Checked = mi != this.HandleMenu.MenuItem_Invisible;
				};
			}
			// The right button also turns the camera: the menu opens only on a click without a drag.
			this.View.MouseDown += (s, e) => { if (e.Button == MouseButtons.Right) m_rightDown = e.Location; };
			this.View.MouseUp += (s, e) =>
			{
				if (e.Button == MouseButtons.Right && e.Location == m_rightDown) this.HandleMenu.DropMenu.Show(this.View, e.Location);
			};
			this.View.Paint += (s, e) => this.D3D.Render();
		}

		/// <summary>
		/// Runs a file dialog through AskFileName, filtered for models unless it has its own
		/// filter, and hands the file chosen to action.
		/// </summary>
		void AskFile(FileDialog dlg, Action<string> action)
		{
			using (dlg)
			{
				if (dlg.Filter == "") dlg.Filter = PmdProc.DlgFilter_PmxPmdX;
				if (this.AskFileName(dlg)) action(dlg.FileName);
			}
		}

		/// <summary>
		/// Loads a .pmx file, or a .pmd or .x file converted to PMX, as the current model. A file
		/// that fails to load leaves the model as it was.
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
					// Textures are found beside the model file.
					this.Pmx.FilePath = path;
				}
				else if (ext == PmdProc.Ext_X)
				{
					// With bones and weights when the file has skin weights, else the mesh alone.
					using (var x = new SkinXModel(this.D3D.Direct3DDevice))
					{
						if (!x.LoadXFile(path)) throw new InvalidDataException("Xファイルを読み込めません。");
						this.Pmx = DXPmxConvert.FromSkinX(x);
					}
					this.Pmx.FilePath = path;
				}
				else
					return;
				ResetEdit();
				UpdateModel();
			}
			catch (Exception ex)
			{
				ShowError(path, ex);
			}
		}

		/// <summary>
		/// Writes the current model as .pmx, or as .pmd or .x converted from it.
		/// </summary>
		public void SaveModel(string path)
		{
			try
			{
				string ext = Path.GetExtension(path).ToLower();
				if (ext == PmdProc.Ext_Pmx)
					this.Pmx.ToFile(path);
				else if (ext == PmdProc.Ext_Pmd)
					PmxConvert.PmxToPmd(this.Pmx).ToFile(path);
				else if (ext == PmdProc.Ext_X)
					DXPmxConvert.SaveToXFile(this.D3D.Direct3DDevice, this.Pmx, path);
			}
			catch (Exception ex)
			{
				ShowError(path, ex);
			}
		}

		/// <summary>
		/// Reads a .vmd file as the motion and poses the model at the current frame.
		/// </summary>
		public void OpenMotion(string path)
		{
			try
			{
				Vmd vmd = new Vmd();
				vmd.FromFile(path);
				SetMotion(vmd);
			}
			catch (Exception ex)
			{
				ShowError(path, ex);
			}
		}

		void ShowError(string path, Exception ex)
		{
			MessageBox.Show(path + Environment.NewLine + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// After a load or an edit of the current model: the renderer, the motion (bound again by
		/// name), the physics and the pose are made anew for it.
		/// </summary>
		public void UpdateModel()
		{
			this.ModelEf.InitializePMX(this.Pmx);
			this.Motion = new VmdModelMotion(this.Pmx);
			this.Motion.SetVmd(this.Vmd);
			this.Physics.SetObject(this.Pmx);
			this.PoseTransform = new VpdTransform(this.Pmx, this.Motion.TransformModel);
			SetFrame(this.Frame);
		}

		/// <summary>
		/// Poses the model at a frame of the motion. Played from one frame to the next, the physics
		/// goes on from where it was; any other frame starts it again from the bones' pose.
		/// </summary>
		public void SetFrame(int frame)
		{
			bool reset = frame != this.Frame + 1;
			this.Frame = frame;
			this.FrameBox.Text = frame.ToString();
			this.Motion.TransformBone(frame, () => StepPhysics(reset));
			this.Motion.TransformMorph(frame);
			UpdateView();
		}

		/// <summary>
		/// Between the bone passes: bodies placed from the bones (only the static ones, unless
		/// reset), a step, then the moving bodies' bones from the bodies.
		/// </summary>
		void StepPhysics(bool reset)
		{
			TransformModel tm = this.Motion.TransformModel;
			Matrix[] m = tm.GetTransformMatrix();
			this.Physics.SetBodyTransform(m, !reset);
			this.Physics.Step(1);
			this.Physics.UpdateBoneTransform(m, true);
			for (int i = 0; i < m.Length; i++)
			{
				tm[i].TransformMatrix = m[i];
				tm[i].ReParameter_LocalFromTransform();
			}
			this.Physics.FitBodyToBone(tm);
		}

		void SetDrawMode(PmxModelEf.DrawModeType mode)
		{
			this.ModelEf.DrawMode = mode;
			this.D3D.Render();
		}

		/// <summary>
		/// Takes the pose of every bone of the current model.
		/// </summary>
		public void CopyPose()
		{
			this.CopiedPose = this.PoseTransform.GetVpd();
		}

		/// <summary>
		/// Poses the bones of the current model named as in the pose copied.
		/// </summary>
		public void PastePose()
		{
			if (this.CopiedPose == null) return;
			this.PoseTransform.SetVpd(this.CopiedPose);
			this.Motion.TransformModel.TransformBone(() => StepPhysics(true));
			UpdateView();
		}

		/// <summary>
		/// Hands the pose (bone matrices, SDEF vertices, morph offsets) to the renderer and draws.
		/// </summary>
		public void UpdateView()
		{
			TransformModel tm = this.Motion.TransformModel;
			if (this.ModelEf.MatrixTex != null)
				this.ModelEf.MatrixTex.SetMatrix(tm.GetTransformMatrix(), true);
			if (this.ModelEf.SDEFTex != null)
			{
				tm.TransformPosition_SDEF(this.Pmx.VertexList);
				this.ModelEf.SDEFTex.SetValue(tm.SDEFVertex);
			}
			if (this.ModelEf.VertexMorpnTex != null)
				this.ModelEf.VertexMorpnTex.SetVertexValue(this.Motion.Morph.VertexOffset);
			if (this.ModelEf.UVMorpnTex != null)
				this.ModelEf.UVMorpnTex.SetUVValue(this.Motion.Morph.UVOffset);
			this.D3D.Render();
		}

		/// <summary>
		/// Once the window has its handle: the device on the view (chosen by the device manager,
		/// or as the boot switches say), the renderer, the camera, then the files named at the
		/// start.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			PmxModelEf.EffectModeType mode = m_boot.EffectMode;
			if (m_boot.AutoFlag)
			{
				this.D3D = new D3DManager(this.View);
				// Left to choose, the effect follows the adapter's shader model: the bone and
				// morph data textures are read by the vertex shader, which takes 3.0.
				if (m_boot.VShaderVersion.Major >= 3) mode = PmxModelEf.EffectModeType.EnableTransform;
				else if (m_boot.PShaderVersion.Major >= 2) mode = PmxModelEf.EffectModeType.OnlyToon;
				else mode = PmxModelEf.EffectModeType.NonEffect;
			}
			else
			{
				this.D3D = new D3DManager();
				if (!this.D3D.InitializeDevice(this.View, m_boot.DeviceType, m_boot.CreateFlags, D3DManager.DefaultParameter))
					throw new Exception(this.D3D.DeviceCreateErrorMessage);
				this.D3D.SetDefaultState();
			}
			// The effect built in ("fix", as PmdEffectManager calls bytes of its own); the tree names
			// no use for PmdEffectSF.
			this.ModelEf = new PmxModelEf(this.D3D, mode, true, PMDEditorLib.Properties.Resources.PmdEffectFix);
			this.ModelEf.InitializeShadow(PMDEditorLib.Properties.Resources.texCopy);
			this.ModelEf.SystemToonFolder = m_toonFolder;

			// The wheel is the window's: CameraControler.MouseWheel takes its sender as the Form.
			this.CameraCtrl = new CameraControler(this.D3D, true, this);
			// A model stands about 20 units tall from the origin.
			this.CameraCtrl.SetInitializeCamera(new Vector3(0, 10, -45), new Vector3(0, 10, 0), new Vector3(0, 1, 0));
			this.CameraCtrl.Reset();

			UpdateModel();
			if (m_bootPmdFile != "")
				OpenModel(m_bootPmdFile);
			if (m_bootVmdFile != "")
				OpenMotion(m_bootVmdFile);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			this.PlayTimer.Stop();
			this.ModelEf.Dispose();
			this.Physics.Dispose();
			this.D3D.Dispose();
			base.OnFormClosed(e);
		}
	}
}
