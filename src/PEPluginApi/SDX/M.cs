using SlimDX;

namespace PEPlugin.SDX
{
    /// <summary>
    /// Splits a (row vector) transform made as Scaling * Rotation * Translation into its parts.
    /// </summary>
    public static class M
    {
        /// <summary>
        /// The scale: the lengths of the first three rows.
        /// </summary>
        public static Vector3 SubScale(ref Matrix m)
        {
            return new Vector3(Length(m.M11, m.M12, m.M13), Length(m.M21, m.M22, m.M23), Length(m.M31, m.M32, m.M33));
        }

        /// <summary>
        /// The rotation alone: the first three rows made one long, no translation.
        /// </summary>
        public static void SubRotate(ref Matrix m, out Matrix rotation)
        {
            Vector3 s = SubScale(ref m);
            rotation = Matrix.Identity;
            rotation.M11 = Div(m.M11, s.X); rotation.M12 = Div(m.M12, s.X); rotation.M13 = Div(m.M13, s.X);
            rotation.M21 = Div(m.M21, s.Y); rotation.M22 = Div(m.M22, s.Y); rotation.M23 = Div(m.M23, s.Y);
            rotation.M31 = Div(m.M31, s.Z); rotation.M32 = Div(m.M32, s.Z); rotation.M33 = Div(m.M33, s.Z);
        }

        /// <summary>
        /// Scale, rotation and translation (the fourth row).
        /// </summary>
        public static void SubSRT(ref Matrix m, out Vector3 scale, out Quaternion rotation, out Vector3 translation)
        {
            scale = SubScale(ref m);
            Matrix r;
            SubRotate(ref m, out r);
            rotation = Quaternion.RotationMatrix(r);
            translation = new Vector3(m.M41, m.M42, m.M43);
        }

        static float Length(float x, float y, float z)
        {
            return (float)System.Math.Sqrt(x * x + y * y + z * z);
        }

        /// <summary>
        /// A row of length 0 stays 0.
        /// </summary>
        static float Div(float v, float length)
        {
            return length == 0f ? v : v / length;
        }
    }
}
