/*
 * Stores a motion interpolation curve as two integer control points, (X1, Y1) and (X2, Y2). A new
 * instance starts from SetLinear, and the copy constructors take the four values from another
 * curve. FromVmdIpl and ToVmdIpl convert to and from the PMDEditor VmdIplData. Equality compares
 * the four coordinates, and the == operator adds reference and null handling on top of that.
 */
namespace PEPlugin.Vmd
{
    /// <summary>モーションの補間曲線情報</summary>
    public class PEVmdIPL : IPEVmdIPL
    {
        #region データ
        /// <summary>(X1, Y1)</summary>
        public int m_x1;
        public int m_y1;
        /// <summary>(X2, Y2)</summary>
        public int m_x2;
        public int m_y2;
        #endregion

        #region コンストラクタ
        /// <summary>コンストラクタ</summary>
        public PEVmdIPL()
        {
            // Without this call all four coordinates would stay 0; SetLinear gives each control
            // point equal X and Y.
            this.SetLinear();
        }

        /// <summary>コピーコンストラクタ。</summary>
        public PEVmdIPL(PEVmdIPL data) : this((IPEVmdIPL)data) { }

        /// <summary>キャスト用コンストラクタ。</summary>
        public PEVmdIPL(IPEVmdIPL data)
        {
            this.X1 = data.X1;
            this.Y1 = data.Y1;
            this.X2 = data.X2;
            this.Y2 = data.Y2;
        }

        /// <summary>PMDEditorのメソッドを使用する場合のキャスト用コンストラクタ。</summary>
        public PEVmdIPL(PMDEditor.VmdIplData data) { this.FromVmdIpl(data); }
        #endregion

        #region PMDEditor変換メソッド
        /// <summary>PMDEditorの型からキャストを行う。</summary>
        public void FromVmdIpl(PMDEditor.VmdIplData data)
        {
            // P1 supplies the first point and P2 the second; ToVmdIpl writes them back in the same
            // order.
            this.X1 = data.P1.X;
            this.Y1 = data.P1.Y;
            this.X2 = data.P2.X;
            this.Y2 = data.P2.Y;
        }

        /// <summary>PMDEditorの型にキャストして返す。</summary>
        public PMDEditor.VmdIplData ToVmdIpl()
        {
            // The nested initializers set X and Y on the P1 and P2 objects the new VmdIplData
            // already holds, rather than assigning new points.
            return new PMDEditor.VmdIplData()
            {
                P1 = { X = this.X1, Y = this.Y1 },
                P2 = { X = this.X2, Y = this.Y2 },
            };
        }
        #endregion

        #region IPEVmdIPL メンバ

        /// <summary>(X1, Y1)</summary>
        public int X1
        {
            get { return this.m_x1; }
            set { this.m_x1 = value; }
        }

        public int Y1
        {
            get { return this.m_y1; }
            set { this.m_y1 = value; }
        }

        /// <summary>(X2, Y2)</summary>
        public int X2
        {
            get { return this.m_x2; }
            set { this.m_x2 = value; }
        }

        public int Y2
        {
            get { return this.m_y2; }
            set { this.m_y2 = value; }
        }

        /// <summary>リニア補間をセットする。</summary>
        public void SetLinear()
        {
            this.X1 = 20;
            this.Y1 = 20;
            this.X2 = 107;
            this.Y2 = 107;
        }

        #endregion

        // ICloneable
        object System.ICloneable.Clone() { return new PEVmdIPL(this); }
        public PEVmdIPL Clone() { return (PEVmdIPL)((System.ICloneable)this).Clone(); }

        // Equals, ==, !=
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            PEVmdIPL other = (PEVmdIPL)obj;
            return this.X1 == other.X1 && this.Y1 == other.Y1 && this.X2 == other.X2 && this.Y2 == other.Y2;
        }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static bool operator ==(PEVmdIPL ipl1, PEVmdIPL ipl2) 
        {
            // The same reference, including both being null, counts as equal, and exactly one null
            // as unequal; otherwise the four coordinates decide, so two separate curves with (20,
            // 20, 107, 107) are equal.
            if (object.ReferenceEquals(ipl1, ipl2)) return true;
            if ((object)ipl1 == null || (object)ipl2 == null) return false;
            return ipl1.Equals(ipl2);
        }
        /// <summary>
        /// Defined through ==, so both operators keep the same null handling.
        /// </summary>
        public static bool operator !=(PEVmdIPL ipl1, PEVmdIPL ipl2) { return !(ipl1 == ipl2); }
    }
}
