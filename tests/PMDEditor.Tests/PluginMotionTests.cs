/*
 * Tests the plugin motion API. An IPEVmd is loaded from a file and bound to a PMD model, then a
 * bone pose is sampled between two keys. A model-less PEVmdClass is round-tripped, a VME is run
 * from a VMD's keys, and a VME is driven by events and baked into keys. MakeModel builds the PMD
 * each test starts from.
 */
using System;
using System.IO;
using System.Linq;
using PEPlugin;
using PEPlugin.Pmd;
using PEPlugin.Pmx;
using PEPlugin.Vmd;
using PEPlugin.Vme;
using SlimDX;
using Xunit;

namespace PMDEditor.Tests
{
	/// <summary>
	/// The plugin API for motions: VMD objects, bone poses, motion events.
	/// </summary>
	[Collection("Lib")]
	public class PluginMotionTests
	{
		/// <summary>A PMD model as a plugin gets it: a chain of bones going up from the root.</summary>
		static IPEPmd MakeModel(params string[] boneNames)
		{
			// Bone i has parent i - 1 (the first is a root at -1) and stands at height i.
			IPEPmd pmd = new PEPmd();
			for (int i = 0; i < boneNames.Length; i++)
			{
				IPEBone bone = new PEBone();
				bone.Name = boneNames[i];
				bone.Parent = i - 1;
				bone.Position.Y = i;
				pmd.Bone.Add(bone);
			}
			return pmd;
		}

		[Fact]
		public void PluginVmdLoadsAVmdAndSamplesABonePoseBetweenKeys()
		{
			var vmd = new Vmd { ModelName = "test" };
			vmd.MotionList.Add(new VmdMotion { Name = "腕", FrameIndex = 0, Position = new Vector3(5, 5, 5), Rotate = Quaternion.Identity });
			Quaternion turn = Quaternion.RotationAxis(Vector3.UnitY, (float)Math.PI / 2);
			// The センター keys are written out of frame order, frame 10 before frame 0.
			vmd.MotionList.Add(new VmdMotion { Name = "センター", FrameIndex = 10, Position = new Vector3(10, 0, -4), Rotate = turn });
			vmd.MotionList.Add(new VmdMotion { Name = "センター", FrameIndex = 0, Position = Vector3.Zero, Rotate = Quaternion.Identity });
			string path = Path.GetTempFileName();
			File.WriteAllBytes(path, vmd.ToBytes());
			var builder = new PEBuilder();
			IPEVmd motion = builder.CreateVmd(MakeModel("センター", "腕"), path);
			File.Delete(path);

			Assert.Equal(3, motion.Bone.Count);
			Assert.Equal(0, motion.GetBoneIndex("センター"));
			// The pose state is for bone 0, センター.
			var state = (PEVmdBonePoseState)builder.CreateVmdBonePoseState(motion, 0);
			PEVmdBonePose pose = state.GetPose(5);
			// Frame 5 is halfway between frames 0 and 10. T is half of (10, 0, -4), and R is half
			// of the 90-degree turn, which is 45 degrees.
			Assert.Equal(new Vector3(5, 0, -2), pose.T);
			Quaternion half = Quaternion.RotationAxis(Vector3.UnitY, (float)Math.PI / 4);
			Assert.Equal(half.Y, pose.R.Y, 4);
			Assert.Equal(half.W, pose.R.W, 4);
			// The pose array covers frames 0 to 10, which is 11 entries.
			Assert.Equal(11, state.ToPoseArray().Length);
		}

		[Fact]
		public void AVmdLoadedIntoAMotionWithoutAModelIsSavedWithItsKeyNames()
		{
			var vmd = new Vmd();
			vmd.MotionList.Add(new VmdMotion { Name = "センター", Rotate = Quaternion.Identity });
			vmd.MotionList.Add(new VmdMotion { Name = "上半身", Rotate = Quaternion.Identity });
			vmd.SkinList.Add(new VmdSkin { Name = "あ", Value = 1 });
			string path = Path.GetTempFileName();
			File.WriteAllBytes(path, vmd.ToBytes());
			// No model is given, so the keys keep only their names through FromFile and ToFile.
			var motion = new PEVmdClass();
			motion.FromFile(path);
			motion.ToFile(path);
			vmd.FromFile(path);
			File.Delete(path);

			Assert.Equal(new[] { "センター", "上半身" }, vmd.MotionList.Select(k => k.Name));
			Assert.Equal("あ", vmd.SkinList.Single().Name);
		}

		[Fact]
		public void VmeTakesTheKeysOfAMotionByBoneAndMorphName()
		{
			IPEPmd pmd = MakeModel("センター", "腕");
			foreach (string name in new[] { "あ", "い" })
			{
				IPEExpression e = new PEExpression();
				e.Name = name;
				pmd.Expression.Add(e);
			}
			// The VME has bones センター and 腕 and morphs あ and い.
			var vme = (PEVme)new PEBuilder().CreateVme(pmd);
			// The motion names the model's second bone and morph first.
			var vmd = new Vmd();
			Quaternion turn = Quaternion.RotationAxis(Vector3.UnitZ, 0.5f);
			vmd.MotionList.Add(new VmdMotion { Name = "腕", Rotate = turn });
			vmd.SkinList.Add(new VmdSkin { Name = "い", Value = 1 });
			string path = Path.GetTempFileName();
			File.WriteAllBytes(path, vmd.ToBytes());
			var motion = new PEVmdClass();
			motion.FromFile(path);
			File.Delete(path);

			// Keys are matched by name: 腕 goes to bone 1 and い goes to morph 1. The unkeyed bone 0
			// and morph 0 stay at zero.
			vme.SetVmd(motion);
			// Runs frame 0 alone.
			vme.InitializeRun(0, 0, true);
			while (!vme.IsRunFinish) vme.RunStep();

			Assert.Equal(turn.Z, vme.Result.GetBoneResult(0, 1).R.Z, 5);
			Assert.Equal(0f, vme.Result.GetBoneResult(0, 0).R.Z);
			Assert.Equal(new[] { 0f, 1 }, new[] { vme.Result.GetMorphResult(0, 0).V, vme.Result.GetMorphResult(0, 1).V });
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void VmeEventMovesABoneOverItsFramesAndBakesKeys(bool fromPmx)
		{
			IPEPmd pmd = MakeModel("センター", "腕");
			var vme = (PEVme)new PEBuilder().CreateVme(pmd);
			// When fromPmx is true, the VME is set up again from a PMX converted from the same
			// PMD, and the same results are expected.
			if (fromPmx) vme.InitFromPmx(new PXPmx(PmxConvert.PmdToPmx(((PEPmd)pmd).ToPmd())));
			var arm = (PEVmeBone)vme.Bone[1];
			// From frame 0 the arm moves 1 along X each frame; at frame 4 it is set back to 0.
			arm.T.Set(0, Vector3.Zero);
			((PEVmeVectorValueEventOperator)arm.T).SetV(0, new Vector3(1, 0, 0));
			// The velocity keeps going after the reset, so frames 4, 5 and 6 give 0, 1 and 2.
			arm.T.Set(4, Vector3.Zero);
			Quaternion turn = Quaternion.RotationAxis(Vector3.UnitZ, 0.5f);
			// The arm's rotation is set at frame 2, so frame 1 still has no Z turn.
			arm.R.Set(2, turn);
			// The centre moves from 0 to 4 along Z over frames 0 to 4 and stays there.
			((PEVmePositionEventOperator)((PEVmeBone)vme.Bone[0]).P).Move(0, 4, Vector3.Zero, new Vector3(0, 0, 4));

			// Frames 0 to 6 give 7 frames of results.
			vme.InitializeRun(0, 6, true);
			while (!vme.IsRunFinish) vme.RunStep();
			IPEVmeResult result = vme.Result;
			var baked = (PEVmdClass)vme.Result.ToMotionVmd();

			Assert.Equal(7, result.FrameCount);
			Assert.Equal(new[] { 0f, 1, 2, 3, 0, 1, 2 }, Enumerable.Range(0, 7).Select(f => result.GetBoneResult(f, 1).T.X));
			Assert.Equal(new[] { 0f, 1, 2, 3, 4, 4, 4 }, Enumerable.Range(0, 7).Select(f => result.GetBoneResult(f, 0).T.Z));
			var keys = baked.Bone.Where(k => k.BoneIndex == 1).ToArray();
			// One baked key per frame for bone 1.
			Assert.Equal(Enumerable.Range(0, 7), keys.Select(k => k.FrameIndex));
			Assert.Equal(3f, keys[3].Translation.X);
			Assert.Equal(turn.Z, keys[2].Rotation.Z, 5);
			Assert.Equal(0f, keys[1].Rotation.Z);
			Assert.Equal("腕", baked.GetBoneName(1));
		}
	}
}
