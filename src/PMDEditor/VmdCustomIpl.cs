using System;
using System.Drawing;

using CommonLib.MathProc;

namespace PMDEditor
{
    /// <summary>
    /// One interpolation curve of a key, from the previous key (rate 0) to this one (rate 1): the
    /// Bezier through the key's two control points, kept in 0..1 (the file's grid is 0..IplMax).
    /// </summary>
    public class VmdCustomIpl : Bezier
    {
        /// <summary>ファイル上の座標の最大値</summary>
        public const int IplMax = 127;

        /// <summary>コンストラクタ。直線補間</summary>
        public VmdCustomIpl()
        {
            this.FromIplData(new VmdIplData());
        }

        public void FromIplData(VmdIplData data)
        {
            this.Set((double)data.P1.X / IplMax, (double)data.P1.Y / IplMax, (double)data.P2.X / IplMax, (double)data.P2.Y / IplMax);
        }

        public VmdIplData ToIplData()
        {
            return new VmdIplData()
            {
                P1 = new Point(ToGrid(this.X1), ToGrid(this.Y1)),
                P2 = new Point(ToGrid(this.X2), ToGrid(this.Y2)),
            };
        }

        /// <summary>
        /// Brings the control points back into the unit square, where the curve stays a function of
        /// the rate. The key's own values need no change.
        /// </summary>
        public void NormalizeSolution(VmdCameraKey key)
        {
            this.Set(Clamp(this.X1), Clamp(this.Y1), Clamp(this.X2), Clamp(this.Y2));
        }

        /// <summary>a (rate 0) から b (rate 1) への補間値</summary>
        public float Interpolate(float a, float b, float rate)
        {
            return a + (b - a) * (float)this[rate];
        }

        static int ToGrid(double v) { return (int)Math.Round(v * IplMax); }
        static double Clamp(double v) { return Math.Max(0.0, Math.Min(1.0, v)); }
    }
}
