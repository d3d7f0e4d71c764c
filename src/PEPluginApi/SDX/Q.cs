using System;
using SlimDX;

namespace PEPlugin.SDX
{
    /// <summary>
    /// A rotation quaternion as an object; converts to and from SlimDX's Quaternion. A new Q is
    /// the identity. Euler angles (X, Y, Z) are those of the whole tree:
    /// Quaternion.RotationYawPitchRoll(Y, X, Z), i.e. about Z, then X, then Y.
    /// </summary>
    public class Q : IPEQuaternion, ICloneable
    {
        public float X { get; set; }

        public float Y { get; set; }

        public float Z { get; set; }

        public float W { get; set; }

        public Q()
            : this(Quaternion.Identity)
        {
        }

        public Q(Q q)
            : this(q.X, q.Y, q.Z, q.W)
        {
        }

        public Q(IPEQuaternion q)
            : this(q.X, q.Y, q.Z, q.W)
        {
        }

        public Q(Quaternion q)
            : this(q.X, q.Y, q.Z, q.W)
        {
        }

        /// <summary>
        /// The rotation of Euler angles in degrees (the inverse of ToDeg).
        /// </summary>
        public Q(Vector3 degree)
            : this(Quaternion.RotationYawPitchRoll(D2R(degree.Y), D2R(degree.X), D2R(degree.Z)))
        {
        }

        Q(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public Q Clone()
        {
            return new Q(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Euler angles in radians; X (the rotation about X) lies in [-PI/2, PI/2], and at +-PI/2
        /// Z is 0 and Y takes the whole turn.
        /// </summary>
        public V3 ToRad()
        {
            Matrix m = Matrix.RotationQuaternion(this);
            float x = (float)Math.Asin(Math.Max(-1f, Math.Min(1f, -m.M32)));
            if (Math.Abs(m.M32) < 0.999999f)
            {
                return new V3(x, (float)Math.Atan2(m.M31, m.M33), (float)Math.Atan2(m.M12, m.M22));
            }
            return new V3(x, (float)Math.Atan2(-m.M13, m.M11), 0f);
        }

        /// <summary>
        /// Euler angles in degrees (as ToRad).
        /// </summary>
        public V3 ToDeg()
        {
            V3 r = ToRad();
            return new V3(R2D(r.X), R2D(r.Y), R2D(r.Z));
        }

        /// <summary>
        /// The rotation that turns baseDir into dir and, around it, baseUp towards up. The up
        /// vectors only choose the turn about the direction and need not be perpendicular to it.
        /// </summary>
        public static Q Dir(Vector3 dir, Vector3 up, Vector3 baseDir, Vector3 baseUp)
        {
            Matrix from = Frame(baseDir, baseUp);
            Matrix to = Frame(dir, up);
            Matrix fromInv;
            Matrix.Transpose(ref from, out fromInv);
            return new Q(Quaternion.RotationMatrix(fromInv * to));
        }

        /// <summary>
        /// The orthonormal frame whose rows are side, up and dir.
        /// </summary>
        static Matrix Frame(Vector3 dir, Vector3 up)
        {
            Vector3 z = Vector3.Normalize(dir);
            Vector3 x = Vector3.Normalize(Vector3.Cross(up, z));
            Vector3 y = Vector3.Cross(z, x);
            Matrix m = Matrix.Identity;
            m.M11 = x.X; m.M12 = x.Y; m.M13 = x.Z;
            m.M21 = y.X; m.M22 = y.Y; m.M23 = y.Z;
            m.M31 = z.X; m.M32 = z.Y; m.M33 = z.Z;
            return m;
        }

        /// <summary>Degrees to radians.</summary>
        public static float D2R(float degree)
        {
            return degree * (float)(Math.PI / 180.0);
        }

        /// <summary>Degrees to radians, each component.</summary>
        public static Vector3 D2R(Vector3 degree)
        {
            return new Vector3(D2R(degree.X), D2R(degree.Y), D2R(degree.Z));
        }

        /// <summary>Radians to degrees.</summary>
        public static float R2D(float radian)
        {
            return radian * (float)(180.0 / Math.PI);
        }

        public static implicit operator Quaternion(Q q)
        {
            return new Quaternion(q.X, q.Y, q.Z, q.W);
        }

        public static implicit operator Q(Quaternion q)
        {
            return new Q(q);
        }
    }
}
