using System.Drawing;

namespace PMDEditor
{
    /// <summary>VMD 補間曲線。</summary>
    public class VmdIplData
    {
        /// <summary>
        /// The two control points of the curve from (0,0) to (127,127), on the file's 0..127 grid.
        /// </summary>
        public Point P1;
        public Point P2;

        /// <summary>コンストラクタ。</summary>
        public VmdIplData()
        {
            // A new curve is linear: both points lie on the diagonal.
            this.P1 = new Point(20, 20);
            this.P2 = new Point(107, 107);
        }
    }
}
