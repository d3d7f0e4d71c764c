// Stand-in for SlimDX: the four-component vector (16 bytes, fields X Y Z W), computing as D3DX does.
using System.Runtime.InteropServices;

namespace SlimDX
{
	[StructLayout(LayoutKind.Sequential)]
	public struct Vector4
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public static readonly Vector4 Zero = new Vector4(0f, 0f, 0f, 0f);

		public static int SizeInBytes
		{
			get { return 16; }
		}

		public Vector4(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public Vector4(Vector3 v, float w)
			: this(v.X, v.Y, v.Z, w)
		{
		}

		public static Vector4 operator +(Vector4 a, Vector4 b)
		{
			return new Vector4(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
		}

		public static Vector4 operator -(Vector4 a, Vector4 b)
		{
			return new Vector4(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
		}

		public static Vector4 operator *(float s, Vector4 v)
		{
			return new Vector4(v.X * s, v.Y * s, v.Z * s, v.W * s);
		}

		public static Vector4 operator *(Vector4 v, float s)
		{
			return s * v;
		}
	}
}
