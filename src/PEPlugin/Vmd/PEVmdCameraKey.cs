/*
 * Holds one camera key of a VMD motion: frame, distance, position, Euler rotation, field of view,
 * a perspective flag and six interpolation curves. It can be built empty, copied from any
 * IPEVmdCameraKey with fresh vectors and cloned curves, or converted from and to the PMDEditor
 * VmdCamera type. This lets code move between the interface and the file-level type. The stored
 * frame number and the ordering come from PEVmdFrameKey.
 */
using PEPlugin.Pmd;

namespace PEPlugin.Vmd
{
    /// <summary>VMDカメラ、視点キー。</summary>
    public class PEVmdCameraKey : PEVmdFrameKey, IPEVmdCameraKey
    {
        #region データ
        /// <summary>注視点と視点の距離</summary>
        public float m_dist;
        /// <summary>位置</summary>
        public SDX.V3 m_pos = new SDX.V3();
        /// <summary>視点の方向(オイラー前提)</summary>
        public SDX.V3 m_rot = new SDX.V3();
        /// <summary>FOV</summary>
        public int m_fov;
        /// <summary>パース有効、無効？</summary>
        public bool m_pers;
        /// <summary>視点情報の補間パラメータ</summary>
        public PEVmdIPL m_iplX = new PEVmdIPL();
        /// <summary>
        /// IplY, IplZ, IplR and IplD follow IplX as the curves for the Y move, the Z move, the
        /// rotation and the distance; they match MoveY, MoveZ, Rotate and Distance in the
        /// conversions.
        /// </summary>
        public PEVmdIPL m_iplY = new PEVmdIPL();
        public PEVmdIPL m_iplZ = new PEVmdIPL();
        public PEVmdIPL m_iplR = new PEVmdIPL();
        public PEVmdIPL m_iplD = new PEVmdIPL();
        /// <summary>FOVの補間パラメータ</summary>
        public PEVmdIPL m_iplFOV = new PEVmdIPL();
        #endregion

        #region コンストラクタ
        public PEVmdCameraKey() : base() { }

        /// <summary>コピーコンストラクタ。</summary>
        public PEVmdCameraKey(PEVmdCameraKey key) : this((IPEVmdCameraKey)key) { }

        /// <summary>キャスト用コンストラクタ。</summary>
        public PEVmdCameraKey(IPEVmdCameraKey key)
        {
            this.FrameIndex = key.FrameIndex;
            this.Distance = key.Distance;
            // Vectors are built anew and curves are cloned, so this key holds its own vector and
            // curve objects rather than the source key's.
            this.Position = new SDX.V3(key.Position);
            this.Angle = new SDX.V3(key.Angle);
            this.FOV = key.FOV;
            this.IsPers = key.IsPers;
            this.IplX = (IPEVmdIPL)key.IplX.Clone();
            this.IplY = (IPEVmdIPL)key.IplY.Clone();
            this.IplZ = (IPEVmdIPL)key.IplZ.Clone();
            this.IplR = (IPEVmdIPL)key.IplR.Clone();
            this.IplD = (IPEVmdIPL)key.IplD.Clone();
            this.IplFOV = (IPEVmdIPL)key.IplFOV.Clone();
        }

        /// <summary>PMDEditorのメソッドを使用する場合のキャスト用コンストラクタ。</summary>
        public PEVmdCameraKey(PMDEditor.VmdCamera key) : base(key) { this.FromVmdKey(key); }
        #endregion

        #region PMDEditor変換メソッド
        /// <summary>PMDEditorの型からキャストを行う。</summary>
        public void FromVmdKey(PMDEditor.VmdCamera key)
        {
            this.FrameIndex = key.FrameIndex;
            this.Distance = key.Distance;
            // The names map across: VmdCamera.Rotate fills the rotation exposed here as Angle,
            // while VmdCamera.Angle is the field of view.
            this.m_pos = key.Position;
            this.m_rot = key.Rotate;
            this.FOV = key.Angle;
            // A Pers value of 0 means perspective on and any other value turns it off; ToVmdKey
            // writes back 0 or 1.
            this.IsPers = key.Pers == 0;
            this.m_iplX = new PEVmdIPL(key.IPL.MoveX);
            this.m_iplY = new PEVmdIPL(key.IPL.MoveY);
            this.m_iplZ = new PEVmdIPL(key.IPL.MoveZ);
            this.m_iplR = new PEVmdIPL(key.IPL.Rotate);
            this.m_iplD = new PEVmdIPL(key.IPL.Distance);
            this.m_iplFOV = new PEVmdIPL(key.IPL.Angle);
        }

        /// <summary>PMDEditorの型にキャストして返す。</summary>
        public PMDEditor.VmdCamera ToVmdKey()
        {
            // The IPL entry uses a nested initializer, so the six curves are set on the IPL object
            // the new VmdCamera already holds.
            return new PMDEditor.VmdCamera()
            {
                FrameIndex = this.FrameIndex,
                Distance = this.Distance,
                Position = new SDX.V3(this.m_pos),
                Rotate = new SDX.V3(this.m_rot),
                Angle = this.FOV,
                Pers = (byte)(this.IsPers ? 0 : 1),
                IPL =
                {
                    MoveX = this.m_iplX.ToVmdIpl(),
                    MoveY = this.m_iplY.ToVmdIpl(),
                    MoveZ = this.m_iplZ.ToVmdIpl(),
                    Rotate = this.m_iplR.ToVmdIpl(),
                    Distance = this.m_iplD.ToVmdIpl(),
                    Angle = this.m_iplFOV.ToVmdIpl(),
                },
            };
        }
        #endregion

        #region IPEVmdCameraKey メンバ

        /// <summary>注視点と視点の距離</summary>
        public float Distance
        {
            get { return this.m_dist; }
            set { this.m_dist = value; }
        }

        /// <summary>位置</summary>
        public IPEVector3 Position
        {
            get { return this.m_pos; }
            // The setter casts, so any IPEVector3 that is not an SDX.V3 throws
            // InvalidCastException; Angle behaves the same way.
            set { this.m_pos = (PEPlugin.SDX.V3)value; }
        }

        /// <summary>視点の方向(オイラー前提)</summary>
        public IPEVector3 Angle
        {
            get { return this.m_rot; }
            set { this.m_rot = (PEPlugin.SDX.V3)value; }
        }

        /// <summary>FOV</summary>
        public int FOV
        {
            get { return this.m_fov; }
            set { this.m_fov = value; }
        }

        /// <summary>パース有効、無効？</summary>
        public bool IsPers
        {
            get { return this.m_pers; }
            set { this.m_pers = value; }
        }

        /// <summary>視点情報の補間パラメータ</summary>
        public IPEVmdIPL IplX
        {
            get { return this.m_iplX; }
            // Accepts only PEVmdIPL instances; any other IPEVmdIPL implementation fails the cast,
            // and this holds for all six curve setters.
            set { this.m_iplX = (PEVmdIPL)value; }
        }

        public IPEVmdIPL IplY
        {
            get { return this.m_iplY; }
            set { this.m_iplY = (PEVmdIPL)value; }
        }

        public IPEVmdIPL IplZ
        {
            get { return this.m_iplZ; }
            set { this.m_iplZ = (PEVmdIPL)value; }
        }

        public IPEVmdIPL IplR
        {
            get { return this.m_iplR; }
            set { this.m_iplR = (PEVmdIPL)value; }
        }

        public IPEVmdIPL IplD
        {
            get { return this.m_iplD; }
            set { this.m_iplD = (PEVmdIPL)value; }
        }

        /// <summary>FOVの補間パラメータ</summary>
        public IPEVmdIPL IplFOV
        {
            get { return this.m_iplFOV; }
            set { this.m_iplFOV = (PEVmdIPL)value; }
        }

        #endregion

        #region IPEVmdFrameKey メンバ

        public int FrameIndex
        {
            // Forwards to the base property, so the frame number lives only in
            // PEVmdFrameKey.m_frame and the base CompareTo sees it.
            get { return base.FrameIndex; }
            set { base.FrameIndex = value; }
        }

        #endregion

        // IComparable<IPEVmdCameraKey>
        public int CompareTo(IPEVmdCameraKey other
        ) { return base.CompareTo(other); }

        // ICloneable
        object System.ICloneable.Clone() { return new PEVmdCameraKey(this); }

        /// <summary>複製した自分自身を取得する。</summary>
        public new PEVmdCameraKey Clone() { return (PEVmdCameraKey)((System.ICloneable)this).Clone(); }
    }
}
