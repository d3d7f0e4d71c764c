/*
 * Adapts PmxVertex to IPXVertex, and in PEVertex to the older IPEVertex view. The interface keeps
 * its own copies of the vector data and refers to bones as IPXBone objects, while the base stores
 * SlimDX vectors and integer bone indices in a Weight array. UpdateFromBase fills the interface
 * side from the base, resolving indices against a model's bone list. ConvertToBase writes the data
 * back, turning bone objects into indices through a lookup table, then calls NormalizeWeight and
 * CalcSDEF_RW. Edits on one side stay invisible to the other until the matching method runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SlimDX;
using PMDEditor;
using PEPlugin.SDX;

#pragma warning disable 1591

namespace PEPlugin.Pmx
{
    /// <summary>
    /// IPXVertexの実装。
    /// </summary>
    public class PXVertex : PmxVertex, IPXVertex, ICloneable
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PXVertex()
            : base()
        {
            ((IPXVertex)this).Position = new V3();
            ((IPXVertex)this).Normal = new V3();
            ((IPXVertex)this).UV = new V2();
            ((IPXVertex)this).UVA1 = new V4();
            ((IPXVertex)this).UVA2 = new V4();
            ((IPXVertex)this).UVA3 = new V4();
            ((IPXVertex)this).UVA4 = new V4();
            ((IPXVertex)this).SDEF_C = new V3();
            ((IPXVertex)this).SDEF_R0 = new V3();
            ((IPXVertex)this).SDEF_R1 = new V3();
        }

        /// <summary>
        /// PmxVertexから複製する。
        /// </summary>
        /// <param name="v"></param>
        public PXVertex(PmxVertex v)
            : base(v)
        {
            ((IPXVertex)this).Position = new V3();
            ((IPXVertex)this).Normal = new V3();
            ((IPXVertex)this).UV = new V2();
            ((IPXVertex)this).UVA1 = new V4();
            ((IPXVertex)this).UVA2 = new V4();
            ((IPXVertex)this).UVA3 = new V4();
            ((IPXVertex)this).UVA4 = new V4();
            ((IPXVertex)this).SDEF_C = new V3();
            ((IPXVertex)this).SDEF_R0 = new V3();
            ((IPXVertex)this).SDEF_R1 = new V3();
        }

        /// <summary>
        /// PXVertexから複製する。
        /// </summary>
        /// <param name="v"></param>
        public PXVertex(PXVertex v)
            : base(v)
        {
            ((IPXVertex)this).Position = ((IPXVertex)v).Position.Clone();
            ((IPXVertex)this).Normal = ((IPXVertex)v).Normal.Clone();
            ((IPXVertex)this).UV = ((IPXVertex)v).UV.Clone();
            ((IPXVertex)this).UVA1 = ((IPXVertex)v).UVA1.Clone();
            ((IPXVertex)this).UVA2 = ((IPXVertex)v).UVA2.Clone();
            ((IPXVertex)this).UVA3 = ((IPXVertex)v).UVA3.Clone();
            ((IPXVertex)this).UVA4 = ((IPXVertex)v).UVA4.Clone();
            ((IPXVertex)this).Bone1 = ((IPXVertex)v).Bone1;
            ((IPXVertex)this).Bone2 = ((IPXVertex)v).Bone2;
            ((IPXVertex)this).Bone3 = ((IPXVertex)v).Bone3;
            ((IPXVertex)this).Bone4 = ((IPXVertex)v).Bone4;
            ((IPXVertex)this).Weight1 = ((IPXVertex)v).Weight1;
            ((IPXVertex)this).Weight2 = ((IPXVertex)v).Weight2;
            ((IPXVertex)this).Weight3 = ((IPXVertex)v).Weight3;
            ((IPXVertex)this).Weight4 = ((IPXVertex)v).Weight4;
            ((IPXVertex)this).SDEF = ((IPXVertex)v).SDEF;
            ((IPXVertex)this).SDEF_C = ((IPXVertex)v).SDEF_C.Clone();
            ((IPXVertex)this).SDEF_R0 = ((IPXVertex)v).SDEF_R0.Clone();
            ((IPXVertex)this).SDEF_R1 = ((IPXVertex)v).SDEF_R1.Clone();
        }

        /// <summary>
        /// ベースから参照型のデータをIPXで使用するものに変換する。
        /// basePmxの格納後に使用すること。
        /// </summary>
        /// <param name="px"></param>
        public void UpdateFromBase(IPXPmx px)
        {
            ((IPXVertex)this).Position = (V3)this.Position;
            ((IPXVertex)this).Normal = (V3)this.Normal;
            ((IPXVertex)this).UV = (V2)this.UV;
            ((IPXVertex)this).UVA1 = (V4)this.UVA[0];
            ((IPXVertex)this).UVA2 = (V4)this.UVA[1];
            ((IPXVertex)this).UVA3 = (V4)this.UVA[2];
            ((IPXVertex)this).UVA4 = (V4)this.UVA[3];
            ((IPXVertex)this).Bone1 = PmdProc.IsInRange(px.Bone, Weight[0].Bone) ? px.Bone[Weight[0].Bone] : null;
            ((IPXVertex)this).Bone2 = PmdProc.IsInRange(px.Bone, Weight[1].Bone) ? px.Bone[Weight[1].Bone] : null;
            ((IPXVertex)this).Bone3 = PmdProc.IsInRange(px.Bone, Weight[2].Bone) ? px.Bone[Weight[2].Bone] : null;
            ((IPXVertex)this).Bone4 = PmdProc.IsInRange(px.Bone, Weight[3].Bone) ? px.Bone[Weight[3].Bone] : null;
            ((IPXVertex)this).Weight1 = Weight[0].Value;
            ((IPXVertex)this).Weight2 = Weight[1].Value;
            ((IPXVertex)this).Weight3 = Weight[2].Value;
            ((IPXVertex)this).Weight4 = Weight[3].Value;
            ((IPXVertex)this).SDEF = (Deform == DeformType.SDEF);
            ((IPXVertex)this).SDEF_C = (V3)C0;
            ((IPXVertex)this).SDEF_R0 = (V3)R0;
            ((IPXVertex)this).SDEF_R1 = (V3)R1;
        }

        /// <summary>
        /// 本体のデータをIPX準拠に変換する。
        /// </summary>
        /// <param name="bxTable">4つのボーンからbaseのインデックスへの変換テーブル</param>
        public void ConvertToBase(Dictionary<IPXBone, int> bxTable)
        {
            // Pushes each interface-side vector into the base fields, the reverse of
            // UpdateFromBase; the four UVA properties map to UVA[0] through UVA[3].
            this.Position = (SlimDX.Vector3)((IPXVertex)this).Position;
            this.Normal = (SlimDX.Vector3)((IPXVertex)this).Normal;
            this.UV = (SlimDX.Vector2)((IPXVertex)this).UV;
            this.UVA[0] = (SlimDX.Vector4)((IPXVertex)this).UVA1;
            this.UVA[1] = (SlimDX.Vector4)((IPXVertex)this).UVA2;
            this.UVA[2] = (SlimDX.Vector4)((IPXVertex)this).UVA3;
            this.UVA[3] = (SlimDX.Vector4)((IPXVertex)this).UVA4;
            // With a null table the base bone indices are left as they were, and only weights, the
            // SDEF flag and the vectors are written back.
            if (bxTable != null)
            {
                // A bone that is null or not a key in bxTable becomes index -1. For example, a
                // Bone2 left null by UpdateFromBase for an out-of-range index is written back as
                // -1, not as its old index.
                Weight[0].Bone = (((IPXVertex)this).Bone1 != null && bxTable.ContainsKey(((IPXVertex)this).Bone1)) ? bxTable[((IPXVertex)this).Bone1] : -1;
                Weight[1].Bone = (((IPXVertex)this).Bone2 != null && bxTable.ContainsKey(((IPXVertex)this).Bone2)) ? bxTable[((IPXVertex)this).Bone2] : -1;
                Weight[2].Bone = (((IPXVertex)this).Bone3 != null && bxTable.ContainsKey(((IPXVertex)this).Bone3)) ? bxTable[((IPXVertex)this).Bone3] : -1;
                Weight[3].Bone = (((IPXVertex)this).Bone4 != null && bxTable.ContainsKey(((IPXVertex)this).Bone4)) ? bxTable[((IPXVertex)this).Bone4] : -1;
            }
            // The SDEF flag is written to the base SDEF property here, while UpdateFromBase reads
            // it from Deform.
            this.SDEF = ((IPXVertex)this).SDEF;
            Weight[0].Value = ((IPXVertex)this).Weight1;
            Weight[1].Value = ((IPXVertex)this).Weight2;
            Weight[2].Value = ((IPXVertex)this).Weight3;
            Weight[3].Value = ((IPXVertex)this).Weight4;
            // Comes after all four weight values are written, so it works on the full new set.
            NormalizeWeight(false);
            C0 = (SlimDX.Vector3)((IPXVertex)this).SDEF_C;
            R0 = (SlimDX.Vector3)((IPXVertex)this).SDEF_R0;
            R1 = (SlimDX.Vector3)((IPXVertex)this).SDEF_R1;
            // Placed after C0, R0 and R1 are assigned, so it sees the new SDEF vectors.
            CalcSDEF_RW();
        }

        #region IPXVertex members

        /// <summary>
        /// These auto-properties are storage separate from the base Position, Normal, UV and UVA
        /// fields.
        /// </summary>
        V3 IPXVertex.Position { get; set; }
        V3 IPXVertex.Normal { get; set; }
        V2 IPXVertex.UV { get; set; }
        V4 IPXVertex.UVA1 { get; set; }
        V4 IPXVertex.UVA2 { get; set; }
        V4 IPXVertex.UVA3 { get; set; }
        V4 IPXVertex.UVA4 { get; set; }
        /// <summary>
        /// Bone references start null in every constructor except the PXVertex copy, which shares
        /// the same IPXBone objects rather than cloning them.
        /// </summary>
        IPXBone IPXVertex.Bone1 { get; set; }
        IPXBone IPXVertex.Bone2 { get; set; }
        IPXBone IPXVertex.Bone3 { get; set; }
        IPXBone IPXVertex.Bone4 { get; set; }
        /// <summary>
        /// Weights default to 0 until UpdateFromBase or the PXVertex copy constructor sets them.
        /// </summary>
        float IPXVertex.Weight1 { get; set; }
        float IPXVertex.Weight2 { get; set; }
        float IPXVertex.Weight3 { get; set; }
        float IPXVertex.Weight4 { get; set; }
        /// <summary>
        /// UpdateFromBase sets this to true only when the base Deform is DeformType.SDEF.
        /// </summary>
        bool IPXVertex.SDEF { get; set; }
        V3 IPXVertex.SDEF_C { get; set; }
        V3 IPXVertex.SDEF_R0 { get; set; }
        V3 IPXVertex.SDEF_R1 { get; set; }
        /// <summary>
        /// EdgeScale is the only IPXVertex member here that forwards to the base, so it needs no
        /// syncing.
        /// </summary>
        float IPXVertex.EdgeScale { get { return base.EdgeScale; } set { base.EdgeScale = value; } }

        #endregion

        /// <summary>
        /// 複製を作成する。
        /// </summary>
        /// <returns></returns>
        object ICloneable.Clone() { return new PXVertex(this); }

        /// <summary>
        /// 自身の複製を作成する。
        /// </summary>
        /// <returns></returns>
        public new PXVertex Clone() { return new PXVertex(this); }
    }
}

//　↑Pmx　　　　　　　　　　　　↓Pmd　PEライブラリの兼ね合いで分けている
//////////////////////////////////////////////////////////////////////////////////////

namespace PEPlugin.Pmd
{
    using PEPlugin.SDX;
    using PEPlugin.Pmx;
    using PMDEditor;

    /// <summary>
    /// IPEVertexの実装。Pmd互換の部分のみ提供。
    /// Pmdモデルの値域を越えるとエラーが発生する。
    /// </summary>
    public class PEVertex : PXVertex, IPEVertex, ICloneable
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PEVertex() : base() { }

        /// <summary>
        /// PXVertexから複製する。
        /// </summary>
        /// <param name="v"></param>
        public PEVertex(PXVertex v) : base(v) { }

        /// <summary>
        /// PEVertexから複製する。
        /// </summary>
        /// <param name="v"></param>
        public PEVertex(PEVertex v) : base(v) { }

        #region IPEVertex members

        /// <summary>
        /// The setters cast to V3 or V2, so the value must actually be of that type or the
        /// assignment throws; the result lands on the interface side only.
        /// </summary>
        IPEVector3 IPEVertex.Position { get { return ((IPXVertex)this).Position; } set { ((IPXVertex)this).Position = (V3)value; } }
        IPEVector3 IPEVertex.Normal { get { return ((IPXVertex)this).Normal; } set { ((IPXVertex)this).Normal = (V3)value; } }
        IPEVector2 IPEVertex.TextureUV { get { return ((IPXVertex)this).UV; } set { ((IPXVertex)this).UV = (V2)value; } }
        /// <summary>
        /// Bone1 and Bone2 work on the base Weight indices, not the IPXBone references, so a later
        /// ConvertToBase with a table overwrites what these setters wrote.
        /// </summary>
        int IPEVertex.Bone1 { get { return this.GetBaseBone(0); } set { this.Weight[0].Bone = value; } }
        /// <summary>
        /// Reading clamps through GetBaseBone, so a stored -1 reads back as 0, while writing -1
        /// stores -1.
        /// </summary>
        int IPEVertex.Bone2 { get { return this.GetBaseBone(1); } set { this.Weight[1].Bone = value; } }
        /// <summary>
        /// ボーンが-1なら0を返す。-1としたい場合はこのメソッドを使わないこと
        /// </summary>
        /// <param name="ix"></param>
        /// <returns></returns>
        public int GetBaseBone(int ix) { return Math.Max(this.Weight[ix].Bone, 0); }
        /// <summary>
        /// Weight maps to the base NWeight as an int.
        /// </summary>
        int IPEVertex.Weight { get { return this.NWeight; } set { this.NWeight = value; } }
        /// <summary>
        /// True only when EdgeScale is exactly 0. Writing true sets 0 and writing false sets 1, so
        /// an EdgeScale of 0.5 reads false and is reset to 1 if false is written back.
        /// </summary>
        bool IPEVertex.NonEdgeFlag { get { return (this.EdgeScale == 0); } set { this.EdgeScale = (value ? 0 : 1); } }

        #endregion

        /// <summary>
        /// 複製を作成する。
        /// </summary>
        /// <returns></returns>
        object ICloneable.Clone() { return new PEVertex(this); }

        /// <summary>
        /// 自身の複製を作成する。
        /// </summary>
        /// <returns></returns>
        public new PEVertex Clone() { return new PEVertex(this); }
    }
}
