// Stand-in for SlimDX: the 4x4 matrix (64 bytes, fields M11..M44 row by row), computing as D3DX does:
// row vectors (v * M), left-handed, products apply left to right (Scaling * Rotation * Translation).
using System;
using System.Runtime.InteropServices;

namespace SlimDX
{
	[StructLayout(LayoutKind.Sequential)]
	public struct Matrix
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		public static Matrix Identity
		{
			get
			{
				Matrix m = new Matrix();
				m.M11 = m.M22 = m.M33 = m.M44 = 1f;
				return m;
			}
		}

		/// <summary>
		/// The 16 values row by row.
		/// </summary>
		public float[] ToArray()
		{
			return new float[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
		}

		/// <summary>
		/// Sets row (0-3) to the four values of v.
		/// </summary>
		public void set_Rows(int row, Vector4 v)
		{
			switch (row)
			{
				case 0: M11 = v.X; M12 = v.Y; M13 = v.Z; M14 = v.W; break;
				case 1: M21 = v.X; M22 = v.Y; M23 = v.Z; M24 = v.W; break;
				case 2: M31 = v.X; M32 = v.Y; M33 = v.Z; M34 = v.W; break;
				case 3: M41 = v.X; M42 = v.Y; M43 = v.Z; M44 = v.W; break;
				default: throw new ArgumentOutOfRangeException("row");
			}
		}

		public void Invert()
		{
			this = Invert(this);
		}

		/// <summary>
		/// The inverse, from the adjugate divided by the determinant.
		/// </summary>
		public static Matrix Invert(Matrix m)
		{
			float s0 = m.M11 * m.M22 - m.M21 * m.M12;
			float s1 = m.M11 * m.M23 - m.M21 * m.M13;
			float s2 = m.M11 * m.M24 - m.M21 * m.M14;
			float s3 = m.M12 * m.M23 - m.M22 * m.M13;
			float s4 = m.M12 * m.M24 - m.M22 * m.M14;
			float s5 = m.M13 * m.M24 - m.M23 * m.M14;
			float c5 = m.M33 * m.M44 - m.M43 * m.M34;
			float c4 = m.M32 * m.M44 - m.M42 * m.M34;
			float c3 = m.M32 * m.M43 - m.M42 * m.M33;
			float c2 = m.M31 * m.M44 - m.M41 * m.M34;
			float c1 = m.M31 * m.M43 - m.M41 * m.M33;
			float c0 = m.M31 * m.M42 - m.M41 * m.M32;
			float inv = 1f / (s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0);

			Matrix r;
			r.M11 = (m.M22 * c5 - m.M23 * c4 + m.M24 * c3) * inv;
			r.M12 = (-m.M12 * c5 + m.M13 * c4 - m.M14 * c3) * inv;
			r.M13 = (m.M42 * s5 - m.M43 * s4 + m.M44 * s3) * inv;
			r.M14 = (-m.M32 * s5 + m.M33 * s4 - m.M34 * s3) * inv;
			r.M21 = (-m.M21 * c5 + m.M23 * c2 - m.M24 * c1) * inv;
			r.M22 = (m.M11 * c5 - m.M13 * c2 + m.M14 * c1) * inv;
			r.M23 = (-m.M41 * s5 + m.M43 * s2 - m.M44 * s1) * inv;
			r.M24 = (m.M31 * s5 - m.M33 * s2 + m.M34 * s1) * inv;
			r.M31 = (m.M21 * c4 - m.M22 * c2 + m.M24 * c0) * inv;
			r.M32 = (-m.M11 * c4 + m.M12 * c2 - m.M14 * c0) * inv;
			r.M33 = (m.M41 * s4 - m.M42 * s2 + m.M44 * s0) * inv;
			r.M34 = (-m.M31 * s4 + m.M32 * s2 - m.M34 * s0) * inv;
			r.M41 = (-m.M21 * c3 + m.M22 * c1 - m.M23 * c0) * inv;
			r.M42 = (m.M11 * c3 - m.M12 * c1 + m.M13 * c0) * inv;
			r.M43 = (-m.M41 * s3 + m.M42 * s1 - m.M43 * s0) * inv;
			r.M44 = (m.M31 * s3 - m.M32 * s1 + m.M33 * s0) * inv;
			return r;
		}

		public static void Transpose(ref Matrix m, out Matrix result)
		{
			Matrix r;
			r.M11 = m.M11; r.M12 = m.M21; r.M13 = m.M31; r.M14 = m.M41;
			r.M21 = m.M12; r.M22 = m.M22; r.M23 = m.M32; r.M24 = m.M42;
			r.M31 = m.M13; r.M32 = m.M23; r.M33 = m.M33; r.M34 = m.M43;
			r.M41 = m.M14; r.M42 = m.M24; r.M43 = m.M34; r.M44 = m.M44;
			result = r;
		}

		public static void Multiply(ref Matrix a, ref Matrix b, out Matrix result)
		{
			Matrix r;
			r.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41;
			r.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42;
			r.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43;
			r.M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44;
			r.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41;
			r.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42;
			r.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43;
			r.M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44;
			r.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41;
			r.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42;
			r.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43;
			r.M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44;
			r.M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41;
			r.M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42;
			r.M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43;
			r.M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44;
			result = r;
		}

		public static Matrix RotationX(float angle)
		{
			float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
			Matrix m = Identity;
			m.M22 = c; m.M23 = s;
			m.M32 = -s; m.M33 = c;
			return m;
		}

		public static Matrix RotationY(float angle)
		{
			float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
			Matrix m = Identity;
			m.M11 = c; m.M13 = -s;
			m.M31 = s; m.M33 = c;
			return m;
		}

		public static Matrix RotationZ(float angle)
		{
			float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
			Matrix m = Identity;
			m.M11 = c; m.M12 = s;
			m.M21 = -s; m.M22 = c;
			return m;
		}

		/// <summary>
		/// Rotation by angle (radians) about axis; the axis need not be one long.
		/// </summary>
		public static Matrix RotationAxis(Vector3 axis, float angle)
		{
			return RotationQuaternion(Quaternion.RotationAxis(axis, angle));
		}

		public static Matrix RotationQuaternion(Quaternion q)
		{
			float xx = q.X * q.X, yy = q.Y * q.Y, zz = q.Z * q.Z;
			float xy = q.X * q.Y, xz = q.X * q.Z, yz = q.Y * q.Z;
			float xw = q.X * q.W, yw = q.Y * q.W, zw = q.Z * q.W;
			Matrix m = Identity;
			m.M11 = 1f - 2f * (yy + zz); m.M12 = 2f * (xy + zw); m.M13 = 2f * (xz - yw);
			m.M21 = 2f * (xy - zw); m.M22 = 1f - 2f * (xx + zz); m.M23 = 2f * (yz + xw);
			m.M31 = 2f * (xz + yw); m.M32 = 2f * (yz - xw); m.M33 = 1f - 2f * (xx + yy);
			return m;
		}

		/// <summary>
		/// RotationZ(roll) * RotationX(pitch) * RotationY(yaw).
		/// </summary>
		public static Matrix RotationYawPitchRoll(float yaw, float pitch, float roll)
		{
			return RotationZ(roll) * RotationX(pitch) * RotationY(yaw);
		}

		public static Matrix Scaling(float x, float y, float z)
		{
			Matrix m = Identity;
			m.M11 = x; m.M22 = y; m.M33 = z;
			return m;
		}

		public static Matrix Scaling(Vector3 scale)
		{
			return Scaling(scale.X, scale.Y, scale.Z);
		}

		public static Matrix Translation(float x, float y, float z)
		{
			Matrix m = Identity;
			m.M41 = x; m.M42 = y; m.M43 = z;
			return m;
		}

		public static Matrix Translation(Vector3 v)
		{
			return Translation(v.X, v.Y, v.Z);
		}

		/// <summary>
		/// Left-handed view matrix looking from eye at target.
		/// </summary>
		public static Matrix LookAtLH(Vector3 eye, Vector3 target, Vector3 up)
		{
			Vector3 z = Vector3.Normalize(target - eye);
			Vector3 x = Vector3.Normalize(Vector3.Cross(up, z));
			Vector3 y = Vector3.Cross(z, x);
			Matrix m = Identity;
			m.M11 = x.X; m.M12 = y.X; m.M13 = z.X;
			m.M21 = x.Y; m.M22 = y.Y; m.M23 = z.Y;
			m.M31 = x.Z; m.M32 = y.Z; m.M33 = z.Z;
			m.M41 = -Vector3.Dot(x, eye); m.M42 = -Vector3.Dot(y, eye); m.M43 = -Vector3.Dot(z, eye);
			return m;
		}

		/// <summary>
		/// Left-handed perspective projection; fov is the vertical angle in radians.
		/// </summary>
		public static Matrix PerspectiveFovLH(float fov, float aspect, float znear, float zfar)
		{
			float yScale = 1f / (float)Math.Tan(fov * 0.5f);
			Matrix m = new Matrix();
			m.M11 = yScale / aspect;
			m.M22 = yScale;
			m.M33 = zfar / (zfar - znear);
			m.M34 = 1f;
			m.M43 = -znear * zfar / (zfar - znear);
			return m;
		}

		/// <summary>
		/// Left-handed orthographic projection of a width x height view volume.
		/// </summary>
		public static Matrix OrthoLH(float width, float height, float znear, float zfar)
		{
			Matrix m = Identity;
			m.M11 = 2f / width;
			m.M22 = 2f / height;
			m.M33 = 1f / (zfar - znear);
			m.M43 = znear / (znear - zfar);
			return m;
		}

		public static Matrix operator *(Matrix a, Matrix b)
		{
			Matrix r;
			Multiply(ref a, ref b, out r);
			return r;
		}

		/// <summary>
		/// Only the scalar-on-the-left form is given here; SlimDX's Matrix also multiplies with the
		/// scalar on the right and has == and != operators, which this stub lacks.
		/// </summary>
		public static Matrix operator *(float s, Matrix m)
		{
			Matrix r;
			r.M11 = m.M11 * s; r.M12 = m.M12 * s; r.M13 = m.M13 * s; r.M14 = m.M14 * s;
			r.M21 = m.M21 * s; r.M22 = m.M22 * s; r.M23 = m.M23 * s; r.M24 = m.M24 * s;
			r.M31 = m.M31 * s; r.M32 = m.M32 * s; r.M33 = m.M33 * s; r.M34 = m.M34 * s;
			r.M41 = m.M41 * s; r.M42 = m.M42 * s; r.M43 = m.M43 * s; r.M44 = m.M44 * s;
			return r;
		}

		public static Matrix operator +(Matrix a, Matrix b)
		{
			Matrix r;
			r.M11 = a.M11 + b.M11; r.M12 = a.M12 + b.M12; r.M13 = a.M13 + b.M13; r.M14 = a.M14 + b.M14;
			r.M21 = a.M21 + b.M21; r.M22 = a.M22 + b.M22; r.M23 = a.M23 + b.M23; r.M24 = a.M24 + b.M24;
			r.M31 = a.M31 + b.M31; r.M32 = a.M32 + b.M32; r.M33 = a.M33 + b.M33; r.M34 = a.M34 + b.M34;
			r.M41 = a.M41 + b.M41; r.M42 = a.M42 + b.M42; r.M43 = a.M43 + b.M43; r.M44 = a.M44 + b.M44;
			return r;
		}
	}
}
