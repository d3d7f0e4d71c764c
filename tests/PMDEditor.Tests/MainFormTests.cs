/*
 * Drives the main window through its own members. Start turns a command line into boot parameters
 * and shows a MainForm, and the tests then read the loaded Pmx, the renderer (ModelEf), the motion
 * player and the camera. Each test writes its files to the temp folder under names from Temp, and
 * it closes the window and deletes the files in finally, so a failed assert leaves neither behind.
 * The boot test changes the static CommonDataPath.BootTextPath and puts it back in the same way.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SlimDX;
using SlimDX.Direct3D9;
using Xunit;

namespace PMDEditor.Tests
{
	/// <summary>
	/// The main window as the start makes it.
	/// </summary>
	[Collection("Lib")]
	public class MainFormTests
	{
		/// <summary>
		/// Every file shares the pmdeditor_main_ prefix in the system temp folder.
		/// </summary>
		static string Temp(string name) { return Path.Combine(Path.GetTempPath(), "pmdeditor_main_" + name); }

		/// <summary>
		/// The window with the files of a command line, shown (the device and the renderer are
		/// made on load). args[0] is the program, as in Environment.GetCommandLineArgs.
		/// </summary>
		internal static MainForm Start(params string[] args)
		{
			// Both paths start empty and are passed by ref, so GetBootParameter can fill them from
			// args; an args with only the program name leaves them empty.
			string pmd = "", vmd = "";
			var boot = CheckBootParameter.GetBootParameter(args, "", ref pmd, ref vmd);
			var form = new MainForm(boot, pmd, vmd, "");
			form.Show();
			return form;
		}

		/// <summary>ボーン0 turned 90 degrees about Y at frame 15, あ at 1 there.</summary>
		static string WriteMotion(string name, Quaternion q)
		{
			var vmd = new Vmd();
			vmd.MotionList.Add(new VmdMotion { Name = "ボーン0", FrameIndex = 15, Rotate = q });
			vmd.SkinList.Add(new VmdSkin { Name = "あ", FrameIndex = 15, Value = 1 });
			string path = Temp(name);
			File.WriteAllBytes(path, vmd.ToBytes());
			return path;
		}

		/// <summary>
		/// A quarter turn about +Y, used both to write the motions and to check the poses.
		/// </summary>
		static readonly Quaternion Turn = Quaternion.RotationAxis(new Vector3(0, 1, 0), (float)Math.PI / 2);

		static void Near(Quaternion a, Quaternion b)
		{
			// The absolute 4D dot product ignores sign, since q and -q are the same rotation. For
			// example, the identity against Turn gives |cos 45°| ≈ 0.7071, which fails, while a
			// match gives about 1.
			Assert.True(Math.Abs(a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W) > 0.9999f, a + " != " + b);
		}

		[Fact]
		public void StartedWithAModelAndAMotionHoldsTheModelAndItsRendererHasIt()
		{
			string pmxPath = Temp("start.pmx");
			ModelFileTests.MakePmx(4).ToFile(pmxPath);
			string vmdPath = WriteMotion("start.vmd", Turn);
			var form = Start("PMDEditor.exe", pmxPath, vmdPath);
			try
			{
				// MakePmx(4) names the model テスト and has four vertices; the renderer must hold the
				// very same Pmx, with one index buffer per material and one matrix per bone.
				Assert.Equal("テスト", form.Pmx.ModelInfo.ModelName);
				Assert.Equal(4, form.Pmx.VertexList.Count);
				Assert.Same(form.Pmx, form.ModelEf.Pmx);
				Assert.NotNull(form.ModelEf.m_vb);
				Assert.Equal(form.Pmx.MaterialList.Count, form.ModelEf.m_ibs.Length);
				Assert.Equal(form.Pmx.BoneList.Count, form.ModelEf.MatrixTex.Count);
				Assert.Equal("ボーン0", form.Vmd.MotionList[0].Name);
				Assert.Same(form.Pmx, form.Motion.Pmx);
				Assert.Equal(30, form.Motion.LastFrame);
			}
			finally
			{
				form.Close();
				File.Delete(pmxPath);
				File.Delete(vmdPath);
			}
		}

		[Fact]
		public void BootLineInBootTxtReachesTheDeviceAndTheRenderer()
		{
			string saved = CommonDataPath.BootTextPath;
			CommonDataPath.BootTextPath = Temp("_boot.txt");
			// A line starting with ";" and an empty line come before the switches. The asserts
			// expect only "-d1 -s2" to take effect: a reference device, hardware vertex processing
			// and no effect.
			File.WriteAllLines(CommonDataPath.BootTextPath, new[] { "; switches", "", "-d1 -s2" });
			MainForm form = null;
			try
			{
				form = Program.CreateMainForm();
				form.Show();
				Assert.Equal(DeviceType.Reference, form.D3D.DeviceType);
				Assert.Equal(CreateFlags.HardwareVertexProcessing, form.D3D.CreateFlags);
				Assert.Equal(PmxModelEf.EffectModeType.NonEffect, form.ModelEf.EffectMode);
			}
			finally
			{
				if (form != null) form.Close();
				File.Delete(CommonDataPath.BootTextPath);
				// BootTextPath is static, so it is restored here or later tests would read the
				// deleted temp file.
				CommonDataPath.BootTextPath = saved;
			}
		}

		[Fact]
		public void OpenPmdThenSaveAsPmxWritesAFileWithTheSameBonesAndMorphs()
		{
			string pmdPath = Temp("open.pmd"), pmxPath = Temp("saved.pmx"), backPath = Temp("saved.pmd");
			var pmd = ModelFileTests.MakePmd();
			pmd.ToFile(pmdPath);
			var form = Start("PMDEditor.exe");
			try
			{
				form.OpenModel(pmdPath);
				Assert.Same(form.Pmx, form.ModelEf.Pmx);
				// After a PMD is opened, the window's Pmx still carries the .pmd path as its
				// FilePath.
				Assert.Equal(pmdPath, form.Pmx.FilePath);
				form.SaveModel(pmxPath);
				var saved = new Pmx();
				saved.FromFile(pmxPath);
				// Each bone is compared by its name, parent and position joined into one string,
				// so the order of the bones counts too.
				Assert.Equal(form.Pmx.BoneList.Select(b => b.Name + b.Parent + b.Position), saved.BoneList.Select(b => b.Name + b.Parent + b.Position));
				// Take lets the saved model carry more bones than the PMD had, as long as the
				// PMD's bones come first in the same order.
				Assert.Equal(pmd.BoneList.Select(b => b.Name), saved.BoneList.Take(pmd.BoneList.Count).Select(b => b.Name));
				// Each morph is matched to its skin by name and entry count: MakePmd's skins give
				// あ with 2 and い with 1.
				Assert.Equal(pmd.SkinList.Select(s => s.Name + s.VertexList.Count), saved.MorphList.Select(m => m.Name + m.OffsetList.Count));

				// Save as .pmd converts back.
				form.SaveModel(backPath);
				// The .pmd extension writes a PMD file, which is read back here by MMD_Pmd itself.
				Assert.Equal(pmd.BoneList.Select(b => b.Name), new MMD_Pmd(backPath).BoneList.Select(b => b.Name));
			}
			finally
			{
				form.Close();
				File.Delete(pmdPath);
				File.Delete(pmxPath);
				File.Delete(backPath);
			}
		}

		[Fact]
		public void MotionPosedAtAFrameTurnsTheBoneItKeysAndMorphsForTheRenderer()
		{
			string pmxPath = Temp("pose.pmx");
			ModelFileTests.MakePmx(4).ToFile(pmxPath);
			string vmdPath = WriteMotion("pose.vmd", Turn);
			var form = Start("PMDEditor.exe", pmxPath);
			try
			{
				form.OpenMotion(vmdPath);
				form.SetFrame(30);
				Near(Turn, form.Motion.TransformModel[0].Rotation);
				// ボーン0 stands at the origin: its matrix is the turn alone.
				Matrix m = form.ModelEf.MatrixTex.m_matrix[0];
				// A row vector (1,0,0) times a Y rotation picks out the matrix's first row, which
				// for 90 degrees is (cos 90°, 0, -sin 90°) = (0, 0, -1).
				Vector3 x = Vector3.TransformCoordinate(new Vector3(1, 0, 0), m);
				Assert.True(Vector3.Distance(new Vector3(0, 0, -1), x) < 1e-4f, x.ToString());
				// あ moves vertex 1, the one vertex a morph moves, by (0, 0.5, 0).
				Vector4 offset = form.ModelEf.VertexMorpnTex.m_buf[0];
				Assert.Equal(new Vector3(0, 0.5f, 0), new Vector3(offset.X, offset.Y, offset.Z));
			}
			finally
			{
				form.Close();
				File.Delete(pmxPath);
				File.Delete(vmdPath);
			}
		}

		[Fact]
		public void PoseCopiedOnOneModelPastesOnAnotherByBoneName()
		{
			string pmxPath = Temp("copy.pmx"), otherPath = Temp("paste.pmx");
			ModelFileTests.MakePmx(4).ToFile(pmxPath);
			var other = new Pmx();
			other.BoneList.Add(new PmxBone { Name = "その他", Parent = -1 });
			// In the other model ボーン0 sits at index 1 under a different bone 0. Expecting index 1
			// turned and index 0 untouched shows that the paste matches bones by name, not by
			// index.
			other.BoneList.Add(new PmxBone { Name = "ボーン0", Parent = 0, Position = new Vector3(0, 1, 0) });
			other.ToFile(otherPath);
			string vmdPath = WriteMotion("copy.vmd", Turn);
			var form = Start("PMDEditor.exe", pmxPath, vmdPath);
			try
			{
				form.SetFrame(30);
				form.CopyPose();

				form.OpenModel(otherPath);
				form.SetFrame(0);
				// The new model must start unposed at frame 0, so any turn seen after the paste
				// can only come from it.
				Near(Quaternion.Identity, form.Motion.TransformModel[1].Rotation);
				form.PastePose();
				Near(Turn, form.Motion.TransformModel[1].Rotation);
				Near(Quaternion.Identity, form.Motion.TransformModel[0].Rotation);
			}
			finally
			{
				form.Close();
				File.Delete(pmxPath);
				File.Delete(otherPath);
				File.Delete(vmdPath);
			}
		}

		[Fact]
		public void WheelOverTheViewBringsTheCameraNearerOneUnitANotch()
		{
			var form = Start("PMDEditor.exe");
			try
			{
				// The window gets the wheel, its location in the window's coordinates.
				var at = new MouseEventArgs(MouseButtons.None, 0, form.View.Left + 100, form.View.Top + 100, 120);
				for (int i = 0; i < 2; i++)
					typeof(Control).GetMethod("OnMouseWheel", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { at });
				// At one unit a notch, 43 after two notches means the camera started 45 units from
				// its target.
				Assert.Equal(43f, Vector3.Distance(form.D3D.Camera.CameraPosition, form.D3D.Camera.CameraTarget), 4);
			}
			finally
			{
				form.Close();
			}
		}

		[Fact]
		public void WeightViewHandsTheBonesPickedToTheRenderer()
		{
			var form = Start("PMDEditor.exe", "-s1");
			try
			{
				// The model is copied into the window's existing Pmx, and UpdateModel is called
				// before the menu is used.
				form.Pmx.FromPmx(ModelFileTests.MakePmx(4));
				form.UpdateModel();
				// AskInput stands in for the dialog: it picks bone 1 and returns true. The
				// renderer is expected to get 1 as its first weight bone and -1 for the second,
				// which was never picked.
				form.AskInput = d => { d.Pick(1); return true; };
				form.ViewMenu.DropDownItems["DrawWeight"].PerformClick();
				Assert.Equal(PmxModelEf.DrawModeType.Weight, form.ModelEf.DrawMode);
				var ef = form.ModelEf.m_efManager;
				Assert.Equal(1f, ef.Effect.GetValue<float>(ef.WeightBone1));
				Assert.Equal(-1f, ef.Effect.GetValue<float>(ef.WeightBone2));
			}
			finally
			{
				form.Close();
			}
		}
	}
}
