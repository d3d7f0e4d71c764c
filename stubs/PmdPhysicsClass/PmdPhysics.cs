// Stand-in for the rigid-body physics engine that PMDEditor's TransformPhysics drives. It simulates
// nothing: each body stays at the matrix last set for it, or at its start matrix (from the position
// and rotation in the data SetObjects gets), and each joint stays at its start matrix. Matrices go in
// and out as 16 floats, row by row. The value the constructor gets is taken and not checked.
using System;
using System.Collections.Generic;
using SlimDX;

namespace PmdPhysicsClass
{
	public class PmdPhysics : IDisposable
	{
		// Records of SetObjects' data, as PmxBody/PmxJoint.WritePhysicsStream write them:
		// a body is shape (1), size, position, rotation (3 floats each), 5 floats, mode, group (1 each)
		// and the pass bits (2); a joint is body A and B (4 each), then 8 vectors of 3 floats,
		// position and rotation first.
		const int BodyBytes = 61;
		const int BodyPosition = 13;
		const int BodyRotation = 25;
		const int JointBytes = 104;
		const int JointPosition = 8;
		const int JointRotation = 20;

		List<float[]> m_bodies = new List<float[]>();
		List<float[]> m_joints = new List<float[]>();

		public PmdPhysics(int flag) { }

		public void ClearObjects()
		{
			m_bodies.Clear();
			m_joints.Clear();
		}

		/// <summary>Body count, the bodies, joint count, the joints.</summary>
		public void SetObjects(byte[] data)
		{
			ClearObjects();
			int p = 0;
			int n = BitConverter.ToInt32(data, p);
			p += 4;
			for (int i = 0; i < n; i++, p += BodyBytes)
				m_bodies.Add(StartMatrix(data, p + BodyPosition, p + BodyRotation));
			n = BitConverter.ToInt32(data, p);
			p += 4;
			for (int i = 0; i < n; i++, p += JointBytes)
				m_joints.Add(StartMatrix(data, p + JointPosition, p + JointRotation));
		}

		// Rotation (radians, yaw Y, pitch X, roll Z), then the move to the position.
		static float[] StartMatrix(byte[] data, int position, int rotation)
		{
			Vector3 r = ReadVector3(data, rotation);
			Matrix m = Matrix.RotationYawPitchRoll(r.Y, r.X, r.Z) * Matrix.Translation(ReadVector3(data, position));
			return m.ToArray();
		}

		static Vector3 ReadVector3(byte[] data, int p)
		{
			return new Vector3(BitConverter.ToSingle(data, p), BitConverter.ToSingle(data, p + 4), BitConverter.ToSingle(data, p + 8));
		}

		public float[] GetData1(int body) { return (float[])m_bodies[body].Clone(); }
		public void SetData1(float[] matrix, int body) { m_bodies[body] = (float[])matrix.Clone(); }
		public float[] GetData2(int joint) { return (float[])m_joints[joint].Clone(); }

		public void SetGravity(float x, float y, float z) { }
		public void Step(int frame) { }
		public void NormalizeJoint() { }

		public void Dispose()
		{
			ClearObjects();
		}
	}
}
