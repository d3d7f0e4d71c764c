using PEPlugin.SDX;
using SlimDX;
using Xunit;

namespace PMDEditor.Tests
{
	/// <summary>
	/// The conventions of PEPlugin.SDX that the text export, the bone edits and the VME bake rest on.
	/// </summary>
	[Collection("Lib")]
	public class SdxMathTests
	{
		static void Near(float expected, float actual)
		{
			// The tolerance is 1e-3 either way.
			Assert.InRange(actual, expected - 1e-3f, expected + 1e-3f);
		}

		static void SameRotation(Quaternion a, Quaternion b)
		{
			// Rotations are compared through a rotated point, because q and -q give the same
			// rotation.
			Vector3 p = new Vector3(0.3f, -0.7f, 0.5f);
			Vector3 pa = Vector3.TransformCoordinate(p, Matrix.RotationQuaternion(a));
			Vector3 pb = Vector3.TransformCoordinate(p, Matrix.RotationQuaternion(b));
			Near(pa.X, pb.X);
			Near(pa.Y, pb.Y);
			Near(pa.Z, pb.Z);
		}

		[Fact]
		public void EulerDegreesAreYawPitchRollOfYXZAndToDegReadsThemBack()
		{
			Vector3 deg = new Vector3(30f, -50f, 70f);
			Quaternion q = new Q(deg);
			// The degrees are X, Y, Z = pitch, yaw, roll. Here yaw is -50, pitch 30 and roll 70.
			SameRotation(Quaternion.RotationYawPitchRoll(Q.D2R(-50f), Q.D2R(30f), Q.D2R(70f)), q);
			V3 back = new Q(q).ToDeg();
			Near(30f, back.X);
			Near(-50f, back.Y);
			Near(70f, back.Z);
		}

		[Fact]
		public void SubSRTSplitsScalingRotationTranslation()
		{
			Quaternion r = Quaternion.RotationYawPitchRoll(0.4f, -0.3f, 1.1f);
			// SlimDX applies these left to right: scaling first, then rotation, then translation.
			Matrix m = Matrix.Scaling(2f, 3f, 0.5f) * Matrix.RotationQuaternion(r) * Matrix.Translation(1f, -2f, 4f);
			Vector3 s, t;
			Quaternion q;
			M.SubSRT(ref m, out s, out q, out t);
			Near(2f, s.X);
			Near(3f, s.Y);
			Near(0.5f, s.Z);
			SameRotation(r, q);
			Near(1f, t.X);
			Near(-2f, t.Y);
			Near(4f, t.Z);
		}

		[Fact]
		public void DirTurnsTheBaseDirectionIntoTheDirectionKeepingUpUp()
		{
			Vector3 dir = Vector3.Normalize(new Vector3(1f, 0.5f, -1f));
			// The base direction -Z is turned onto dir, with base up Y. The X axis must stay
			// level.
			Matrix rot = Matrix.RotationQuaternion(Q.Dir(dir, Vector3.UnitY, -Vector3.UnitZ, Vector3.UnitY));
			Vector3 front = Vector3.TransformNormal(-Vector3.UnitZ, rot);
			Near(dir.X, front.X);
			Near(dir.Y, front.Y);
			Near(dir.Z, front.Z);
			Vector3 side = Vector3.TransformNormal(Vector3.UnitX, rot);
			Near(0f, side.Y);
		}
	}
}
