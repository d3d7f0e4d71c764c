// Stand-in for SlimDX: the rotation quaternion (16 bytes, fields X Y Z W), computing as D3DX does.
// a * b rotates by a, then by b (Matrix.RotationQuaternion(a * b) == RotationQuaternion(a) * RotationQuaternion(b)).
using System;
using System.Runtime.InteropServices;

namespace SlimDX
{
	[StructLayout(LayoutKind.Sequential)]
	public struct Quaternion
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public static Quaternion Identity
		{
			get { return new Quaternion(0f, 0f, 0f, 1f); }
		}

		public Quaternion(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		/// <summary>
		/// Makes the quaternion one long; a zero quaternion stays zero.
		/// </summary>
		public void Normalize()
		{
			float len = (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
			if (len == 0f)
			{
				return;
			}
			float inv = 1f / len;
			X *= inv;
			Y *= inv;
			Z *= inv;
			W *= inv;
		}

		public static Quaternion Normalize(Quaternion q)
		{
			q.Normalize();
			return q;
		}

		/// <summary>
		/// Conjugate divided by the squared length.
		/// </summary>
		public static Quaternion Invert(Quaternion q)
		{
			float inv = 1f / (q.X * q.X + q.Y * q.Y + q.Z * q.Z + q.W * q.W);
			return new Quaternion(-q.X * inv, -q.Y * inv, -q.Z * inv, q.W * inv);
		}

		/// <summary>
		/// Rotation by angle (radians) about axis; the axis need not be one long.
		/// </summary>
		public static Quaternion RotationAxis(Vector3 axis, float angle)
		{
			Vector3 a = Vector3.Normalize(axis);
			float s = (float)Math.Sin(angle * 0.5f);
			return new Quaternion(a.X * s, a.Y * s, a.Z * s, (float)Math.Cos(angle * 0.5f));
		}

		/// <summary>
		/// The rotation of the upper 3x3 of a (row vector) rotation matrix.
		/// </summary>
		public static Quaternion RotationMatrix(Matrix m)
		{
			float trace = m.M11 + m.M22 + m.M33;
			float s;
			if (trace > 0f)
			{
				s = (float)Math.Sqrt(trace + 1f) * 2f;
				return new Quaternion((m.M23 - m.M32) / s, (m.M31 - m.M13) / s, (m.M12 - m.M21) / s, 0.25f * s);
			}
			if (m.M11 > m.M22 && m.M11 > m.M33)
			{
				s = (float)Math.Sqrt(1f + m.M11 - m.M22 - m.M33) * 2f;
				return new Quaternion(0.25f * s, (m.M12 + m.M21) / s, (m.M13 + m.M31) / s, (m.M23 - m.M32) / s);
			}
			if (m.M22 > m.M33)
			{
				s = (float)Math.Sqrt(1f + m.M22 - m.M11 - m.M33) * 2f;
				return new Quaternion((m.M21 + m.M12) / s, 0.25f * s, (m.M32 + m.M23) / s, (m.M31 - m.M13) / s);
			}
			s = (float)Math.Sqrt(1f + m.M33 - m.M11 - m.M22) * 2f;
			return new Quaternion((m.M31 + m.M13) / s, (m.M32 + m.M23) / s, 0.25f * s, (m.M12 - m.M21) / s);
		}

		/// <summary>
		/// Roll about Z, then pitch about X, then yaw about Y (radians).
		/// </summary>
		public static Quaternion RotationYawPitchRoll(float yaw, float pitch, float roll)
		{
			float sy = (float)Math.Sin(yaw * 0.5f), cy = (float)Math.Cos(yaw * 0.5f);
			float sp = (float)Math.Sin(pitch * 0.5f), cp = (float)Math.Cos(pitch * 0.5f);
			float sr = (float)Math.Sin(roll * 0.5f), cr = (float)Math.Cos(roll * 0.5f);
			return new Quaternion(
				cy * sp * cr + sy * cp * sr,
				sy * cp * cr - cy * sp * sr,
				cy * cp * sr - sy * sp * cr,
				cy * cp * cr + sy * sp * sr);
		}

		/// <summary>
		/// Spherical interpolation along the shorter arc; nearly equal rotations are interpolated linearly.
		/// </summary>
		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			float dot = a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W;
			float sign = 1f;
			if (dot < 0f)
			{
				dot = -dot;
				sign = -1f;
			}
			float s0, s1;
			if (1f - dot > 1e-6f)
			{
				float theta = (float)Math.Acos(dot);
				float inv = 1f / (float)Math.Sin(theta);
				s0 = (float)Math.Sin((1f - t) * theta) * inv;
				s1 = (float)Math.Sin(t * theta) * inv * sign;
			}
			else
			{
				s0 = 1f - t;
				s1 = t * sign;
			}
			return new Quaternion(
				s0 * a.X + s1 * b.X,
				s0 * a.Y + s1 * b.Y,
				s0 * a.Z + s1 * b.Z,
				s0 * a.W + s1 * b.W);
		}

		/// <summary>
		/// Rotation by a, then by b (the Hamilton product b a).
		/// </summary>
		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				b.W * a.X + a.W * b.X + b.Y * a.Z - b.Z * a.Y,
				b.W * a.Y + a.W * b.Y + b.Z * a.X - b.X * a.Z,
				b.W * a.Z + a.W * b.Z + b.X * a.Y - b.Y * a.X,
				b.W * a.W - b.X * a.X - b.Y * a.Y - b.Z * a.Z);
		}

		public static Quaternion operator *(float s, Quaternion q)
		{
			return new Quaternion(q.X * s, q.Y * s, q.Z * s, q.W * s);
		}

		public static Quaternion operator +(Quaternion a, Quaternion b)
		{
			return new Quaternion(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
		}

		public static bool operator ==(Quaternion a, Quaternion b)
		{
			return a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
		}

		public static bool operator !=(Quaternion a, Quaternion b)
		{
			return !(a == b);
		}
	}
}
