/*
 * Tests VMD writing and reading, keyframe interpolation while posing bones, IK solving, vertex
 * morphs and ReParameter_FromLocal. Each test builds a small Pmx or Vmd in memory, runs it through
 * the library's classes, and checks the resulting positions, rotations or values. The Ipl, SameIpl
 * and Bone helpers only build or compare values, so the tests share no state. The tests are in the
 * "Lib" xUnit collection, so they do not run in parallel with other tests in that collection.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using SlimDX;
using Xunit;

namespace PMDEditor.Tests
{
	/// <summary>
	/// Motions: VMD files, keyframe interpolation, posing a model.
	/// </summary>
	[Collection("Lib")]
	public class MotionTests
	{
		/// <summary>
		/// Builds interpolation data from the two control points of its curve.
		/// </summary>
		static VmdIplData Ipl(int x1, int y1, int x2, int y2)
		{
			return new VmdIplData { P1 = new Point(x1, y1), P2 = new Point(x2, y2) };
		}

		/// <summary>
		/// Compares only the two control points, field by field.
		/// </summary>
		static void SameIpl(VmdIplData a, VmdIplData b)
		{
			Assert.Equal(a.P1, b.P1);
			Assert.Equal(a.P2, b.P2);
		}

		[Fact]
		public void VmdWrittenAndReadBackKeepsEveryKey()
		{
			var vmd = new Vmd();
			vmd.ModelName = "初音ミク";
			// Two motion keys that differ in name, frame (0 and 30) and Y position, so keys read
			// back out of order fail the comparisons by index below.
			for (int i = 0; i < 2; i++)
			{
				var m = new VmdMotion();
				m.Name = i == 0 ? "センター" : "左ひじ";
				m.FrameIndex = 30 * i;
				m.Position = new Vector3(1, 2 + i, 3);
				m.Rotate = new Quaternion(0.5f, 0.5f, -0.5f, 0.5f);
				m.IPL.MoveX = Ipl(10, 20, 30, 40);
				m.IPL.MoveY = Ipl(11, 21, 31, 41);
				m.IPL.MoveZ = Ipl(12, 22, 32, 42);
				// The corner values 127 and 0 test the ends of the curve's 0 to 127 range.
				m.IPL.Rotate = Ipl(127, 0, 0, 127);
				vmd.MotionList.Add(m);
			}
			vmd.SkinList.Add(new VmdSkin { Name = "まばたき", FrameIndex = 5, Value = 0.75f });
			var cam = new VmdCamera { FrameIndex = 7, Distance = -45, Position = new Vector3(0, 10, 1), Rotate = new Vector3(0.1f, 0.2f, 0.3f), Angle = 30, Pers = 1 };
			cam.IPL.MoveX = Ipl(1, 2, 3, 4);
			cam.IPL.MoveY = Ipl(5, 6, 7, 8);
			cam.IPL.MoveZ = Ipl(9, 10, 11, 12);
			cam.IPL.Rotate = Ipl(13, 14, 15, 16);
			cam.IPL.Distance = Ipl(17, 18, 19, 20);
			cam.IPL.Angle = Ipl(21, 22, 23, 24);
			vmd.CameraList.Add(cam);
			vmd.LightList.Add(new VmdLight { FrameIndex = 9, Color = new Vector3(0.6f, 0.5f, 0.4f), Direction = new Vector3(-0.5f, -1, 0.5f) });
			vmd.SelfShadowList.Add(new VmdSelfShadow { FrameIndex = 11, Mode = 2, Distance = 0.05f });

			// With two motion keys and one key of each other kind, the expected length works out
			// to 413 bytes.
			byte[] bytes = vmd.ToBytes();
			// The published layout: header 30 + model name 20, then each section's count and
			// records of 111, 23, 61, 28 and 9 bytes.
			Assert.Equal(50 + 4 + 2 * 111 + 4 + 23 + 4 + 61 + 4 + 28 + 4 + 9, bytes.Length);
			Assert.Equal("Vocaloid Motion Data 0002\0", Encoding.ASCII.GetString(bytes, 0, 26));
			// The bytes go through a real file so that FromFile is tested. The file is deleted
			// before the checks, so a failing check does not leave it behind.
			string path = Path.GetTempFileName();
			File.WriteAllBytes(path, bytes);
			var read = new Vmd();
			read.FromFile(path);
			File.Delete(path);

			Assert.Equal(vmd.ModelName, read.ModelName);
			Assert.Equal(2, read.MotionList.Count);
			for (int i = 0; i < 2; i++)
			{
				VmdMotion a = vmd.MotionList[i], b = read.MotionList[i];
				Assert.Equal(a.Name, b.Name);
				Assert.Equal(a.FrameIndex, b.FrameIndex);
				Assert.Equal(a.Position, b.Position);
				Assert.Equal(a.Rotate, b.Rotate);
				SameIpl(a.IPL.MoveX, b.IPL.MoveX);
				SameIpl(a.IPL.MoveY, b.IPL.MoveY);
				SameIpl(a.IPL.MoveZ, b.IPL.MoveZ);
				SameIpl(a.IPL.Rotate, b.IPL.Rotate);
			}
			VmdSkin s = read.SkinList[0];
			Assert.Equal("まばたき", s.Name);
			Assert.Equal(5, s.FrameIndex);
			// Exact float equality holds because each value is written and read back as the same
			// 32-bit float.
			Assert.Equal(0.75f, s.Value);
			VmdCamera c = read.CameraList[0];
			Assert.Equal(7, c.FrameIndex);
			Assert.Equal(-45f, c.Distance);
			Assert.Equal(cam.Position, c.Position);
			Assert.Equal(cam.Rotate, c.Rotate);
			Assert.Equal(30, c.Angle);
			Assert.Equal(1, c.Pers);
			SameIpl(cam.IPL.MoveX, c.IPL.MoveX);
			SameIpl(cam.IPL.MoveY, c.IPL.MoveY);
			SameIpl(cam.IPL.MoveZ, c.IPL.MoveZ);
			SameIpl(cam.IPL.Rotate, c.IPL.Rotate);
			SameIpl(cam.IPL.Distance, c.IPL.Distance);
			SameIpl(cam.IPL.Angle, c.IPL.Angle);
			VmdLight l = read.LightList[0];
			Assert.Equal(9, l.FrameIndex);
			Assert.Equal(vmd.LightList[0].Color, l.Color);
			Assert.Equal(vmd.LightList[0].Direction, l.Direction);
			VmdSelfShadow ss = read.SelfShadowList[0];
			Assert.Equal(11, ss.FrameIndex);
			Assert.Equal(2, ss.Mode);
			Assert.Equal(0.05f, ss.Distance);
		}

		/// <summary>
		/// A bone on the Y axis at height y. The parent is given by list index, and -1 makes a
		/// root.
		/// </summary>
		static PmxBone Bone(string name, float y, int parent)
		{
			return new PmxBone { Name = name, Position = new Vector3(0, y, 0), Parent = parent };
		}

		[Fact]
		public void BoneKeyedAtFrame30IsPosedAlongItsCurveAtFrame15()
		{
			// The arm is a root bone at the origin and the elbow is its child at height 1. Turning
			// the arm by an angle t about Z puts the elbow at (-sin t, cos t); at 90 degrees that
			// is (-1, 0).
			var pmx = new Pmx();
			pmx.BoneList.Add(Bone("腕", 0, -1));
			pmx.BoneList.Add(Bone("ひじ", 1, 0));
			var key = new VmdMotion { Name = "腕", FrameIndex = 30, Rotate = Quaternion.RotationAxis(new Vector3(0, 0, 1), (float)Math.PI / 2) };
			// With x1 + x2 = 127 the curve's x is 1/2 at its middle, where y = 3/8 (y1 + y2) / 127 + 1/8:
			// here 1/8, so halfway in time the arm has turned 90 / 8 degrees.
			key.IPL.Rotate = Ipl(40, 0, 87, 0);
			var vmd = new Vmd();
			vmd.MotionList.Add(key);
			// π/16, which is 11.25 degrees, the expected turn at the curve's midpoint.
			double a = Math.PI / 2 / 8;

			var motion = new VmdModelMotion(pmx);
			// Keys read as played, then from the table SetVmd fills with PreLoad on.
			foreach (bool preLoad in new[] { false, true })
			{
				// The same VmdModelMotion object is used for both passes. PreLoad is set before
				// SetVmd, so the second SetVmd call builds the table.
				motion.PreLoad = preLoad;
				motion.SetVmd(vmd);
				// The single key at VMD frame 30 gives a last frame of 60.
				Assert.Equal(60, motion.LastFrame);
				// Keys written at 30 frames a second play at 60: VMD frame 15 is frame 30.
				motion.TransformBone(30);
				Vector3 elbow = motion.TransformModel[1].GetTransformedBonePosition();
				// At this point the elbow should be at about (-0.195, 0.981), checked to 4
				// decimals.
				Assert.Equal(-Math.Sin(a), elbow.X, 4);
				Assert.Equal(Math.Cos(a), elbow.Y, 4);
				// Frame 60 is the key itself, so the full 90-degree turn puts the elbow at (-1,
				// 0).
				motion.TransformBone(60);
				elbow = motion.TransformModel[1].GetTransformedBonePosition();
				Assert.Equal(-1, elbow.X, 4);
				Assert.Equal(0, elbow.Y, 4);
			}
		}

		[Fact]
		public void IKChainReachesItsTarget()
		{
			// The leg is a chain of unit-length bones at heights 2, 1 and 0. The root IK bone
			// targets the ankle (index 2) and lists the knee before the hip.
			var pmx = new Pmx();
			pmx.BoneList.Add(Bone("足", 2, -1));
			pmx.BoneList.Add(Bone("ひざ", 1, 0));
			pmx.BoneList.Add(Bone("足首", 0, 1));
			var ik = Bone("足IK", 0, -1);
			ik.SetFlag(PmxBone.BoneFlags.IK, true);
			ik.IK.Target = 2;
			ik.IK.LoopCount = 40;
			ik.IK.Angle = 1;
			ik.IK.LinkList.Add(new PmxIK.IKLink { Bone = 1 });
			ik.IK.LinkList.Add(new PmxIK.IKLink { Bone = 0 });
			pmx.BoneList.Add(ik);
			var model = new TransformModel(pmx);

			// From the hip at (0, 2, 0) the goal is sqrt(2.69), about 1.64, away. That is less
			// than the two bone lengths together, so the goal is reachable.
			var goal = new Vector3(0.8f, 0.6f, 0.3f);
			// The IK bone rests at the origin, so its translation is the goal position itself.
			model[3].Translation = goal;
			model.TransformBone();
			Assert.True((model[2].GetTransformedBonePosition() - goal).Length() < 0.01f);
			// The chain's bones keep their lengths.
			Assert.Equal(1, (model[1].GetTransformedBonePosition() - model[0].GetTransformedBonePosition()).Length(), 4);

			// A knee limited to turn about X alone: the root turns the leg toward the goal, the knee only bends.
			ik.IK.LinkList[0].IsLimit = true;
			// The Low and High limits allow only X to range, from -3 to 3; Y and Z are held at 0.
			ik.IK.LinkList[0].Low = new Vector3(-3, 0, 0);
			ik.IK.LinkList[0].High = new Vector3(3, 0, 0);
			// A new model is built, so the second solve starts again from the rest pose.
			model = new TransformModel(pmx);
			// This goal is sqrt(1.89), about 1.37, from the hip, so it is still within reach.
			goal = new Vector3(0.3f, 0.8f, 0.6f);
			model[3].Translation = goal;
			model.TransformBone();
			Assert.True((model[2].GetTransformedBonePosition() - goal).Length() < 0.01f);
			// If Y and Z are zero, the knee's IK rotation is a turn about X alone.
			Quaternion knee = model[1].IKRotation;
			Assert.Equal(0, knee.Y, 4);
			Assert.Equal(0, knee.Z, 4);
		}

		[Fact]
		public void VertexMorphKeyedAt1MovesTheVertexHalfwayMidway()
		{
			// The model has one vertex at (1, 0, 0). Morph あ offsets that vertex by (0, 2, 0), so
			// a weight of 0.5 puts it at (1, 1, 0).
			var pmx = new Pmx();
			pmx.BoneList.Add(Bone("センター", 0, -1));
			pmx.VertexList.Add(new PmxVertex { Position = new Vector3(1, 0, 0) });
			var morph = new PmxMorph { Name = "あ", Kind = PmxMorph.OffsetKind.Vertex };
			morph.OffsetList.Add(new PmxVertexMorph(0, new Vector3(0, 2, 0)));
			pmx.MorphList.Add(morph);
			var vmd = new Vmd();
			vmd.SkinList.Add(new VmdSkin { Name = "あ", FrameIndex = 30, Value = 1 });

			var motion = new VmdModelMotion(pmx);
			// Frame 30 here is VMD frame 15, halfway to the key at VMD frame 30, so the weight is
			// 0.5.
			motion.SetVmd(vmd);
			motion.TransformMorph(30);
			var moved = motion.GetSkinTransformedVertex(pmx.VertexList);
			Assert.Equal(new Vector3(1, 1, 0), moved[0].Position);
			Assert.Equal(new Vector3(1, 0, 0), pmx.VertexList[0].Position);
		}

		[Fact]
		public void ReParameterFromLocalTakesTheAppendedTurnOutOfEachBone()
		{
			// Both bones are roots. b takes all of a's rotation as an appended rotation, because
			// its ratio is 1.
			var pmx = new Pmx();
			pmx.BoneList.Add(Bone("a", 0, -1));
			var b = Bone("b", 1, -1);
			b.SetFlag(PmxBone.BoneFlags.AppendRotation, true);
			b.AppendParent = 0;
			b.AppendRatio = 1;
			pmx.BoneList.Add(b);
			var model = new TransformModel(pmx);
			Quaternion own = Quaternion.RotationAxis(new Vector3(1, 0, 0), 0.3f);
			// a turns 0.5 about Z, and b's own turn is 0.3 about X.
			model[0].Rotation = Quaternion.RotationAxis(new Vector3(0, 0, 1), 0.5f);
			model[1].Rotation = own;
			model.TransformBone();

			// b is evaluated before physics (OrderA); its own turn is what is left without a's.
			model.ReParameter_FromLocal();
			Quaternion r = model[1].Rotation;
			// An absolute dot product of 1 means the same rotation, because q and -q describe the
			// same turn.
			Assert.Equal(1, Math.Abs(r.X * own.X + r.Y * own.Y + r.Z * own.Z + r.W * own.W), 4);
		}
	}
}
