// Stand-in for SlimDX: the three-component vector (12 bytes, fields X Y Z), computing as D3DX does
// (row vectors: a point is transformed as v * M).
using System;
using System.Runtime.InteropServices;

namespace SlimDX
{
	[StructLayout(LayoutKind.Sequential)]
	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public static readonly Vector3 Zero = new Vector3(0f, 0f, 0f);
		public static readonly Vector3 UnitX = new Vector3(1f, 0f, 0f);
		public static readonly Vector3 UnitY = new Vector3(0f, 1f, 0f);
		public static readonly Vector3 UnitZ = new Vector3(0f, 0f, 1f);

		public static int SizeInBytes
		{
			get { return 12; }
		}

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public float Length()
		{
			return (float)Math.Sqrt(LengthSquared());
		}

		public float LengthSquared()
		{
			return X * X + Y * Y + Z * Z;
		}

		/// <summary>
		/// Makes the vector one long; a zero vector stays zero.
		/// </summary>
		public void Normalize()
		{
			float len = Length();
			if (len == 0f)
			{
				return;
			}
			float inv = 1f / len;
			X *= inv;
			Y *= inv;
			Z *= inv;
		}

		public static Vector3 Normalize(Vector3 v)
		{
			v.Normalize();
			return v;
		}

		public bool Equals(Vector3 other)
		{
			return X == other.X && Y == other.Y && Z == other.Z;
		}

		public static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		public static float Dot(Vector3 a, Vector3 b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}

		public static float Distance(Vector3 a, Vector3 b)
		{
			return (a - b).Length();
		}

		/// <summary>
		/// v * m with w = 1, divided by the resulting w.
		/// </summary>
		public static Vector3 TransformCoordinate(Vector3 v, Matrix m)
		{
			Vector3 r;
			TransformCoordinate(ref v, ref m, out r);
			return r;
		}

		public static void TransformCoordinate(ref Vector3 v, ref Matrix m, out Vector3 result)
		{
			float x = v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41;
			float y = v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42;
			float z = v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43;
			float w = 1f / (v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + m.M44);
			result = new Vector3(x * w, y * w, z * w);
		}

		/// <summary>
		/// v * the upper 3x3 of m (no translation).
		/// </summary>
		public static Vector3 TransformNormal(Vector3 v, Matrix m)
		{
			Vector3 r;
			TransformNormal(ref v, ref m, out r);
			return r;
		}

		public static void TransformNormal(ref Vector3 v, ref Matrix m, out Vector3 result)
		{
			result = new Vector3(
				v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31,
				v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32,
				v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33);
		}

		/// <summary>
		/// Object space to the viewport's screen space through worldViewProjection.
		/// </summary>
		public static Vector3 Project(Vector3 v, int x, int y, int width, int height, float minZ, float maxZ, Matrix worldViewProjection)
		{
			Vector3 p = TransformCoordinate(v, worldViewProjection);
			return new Vector3(
				x + (1f + p.X) * width * 0.5f,
				y + (1f - p.Y) * height * 0.5f,
				minZ + p.Z * (maxZ - minZ));
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static Vector3 operator -(Vector3 v)
		{
			return new Vector3(-v.X, -v.Y, -v.Z);
		}

		public static Vector3 operator *(Vector3 v, float s)
		{
			return new Vector3(v.X * s, v.Y * s, v.Z * s);
		}

		public static Vector3 operator *(float s, Vector3 v)
		{
			return v * s;
		}

		public static Vector3 operator /(Vector3 v, float s)
		{
			return new Vector3(v.X / s, v.Y / s, v.Z / s);
		}

		public static bool operator ==(Vector3 a, Vector3 b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Vector3 a, Vector3 b)
		{
			return !a.Equals(b);
		}
	}
}
