/*
 * Builds list captions of the form "index : ..." from element objects passed in by the caller,
 * rather than from indices into a model. These methods use no try/catch. Several guard against
 * null elements, failed casts or out-of-range references and show blanks or the bare index
 * instead. MorphOffset, Body and Joint dereference their arguments without a null check. MorphSign
 * supplies the short type tag used by Morph and MorphOffset_Group. MorphOffset picks the matching
 * MorphOffset_ formatter from the morph's Kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SlimDX;

namespace PMDEditor
{
    /// <summary>
    /// PMXのモデルビルダのリストフォーマット生成処理まわり
    /// 見た目確認用フォーマット
    /// </summary>
    public static partial class PmdProc
    {
        public static class PmxListFormat
        {
            /// <summary>
            /// A null vertex prints as a zero position, such as "3 : (0, 0, 0)", rather than as
            /// blanks.
            /// </summary>
            public static string Vertex(PmxVertex v,int index)
            {
                SlimDX.Vector3 vec = SlimDX.Vector3.Zero;
                if (v != null)
                    vec = v.Position;

                string s = string.Format("{0} : ({1:0.##}, {2:0.##}, {3:0.##})", index, vec.X, vec.Y, vec.Z);
                return s;
            }

            /// <summary>
            /// Takes the three corner indices directly, so Face(4, 5, 6, 2) gives "2 : (4, 5, 6)".
            /// </summary>
            public static string Face(int vx0,int vx1,int vx2,int index)
            {
                string s = string.Format("{0} : ({1}, {2}, {3})", index, vx0, vx1, vx2);
                return s;
            }

            /// <summary>
            /// A null element shows the index followed by an empty name.
            /// </summary>
            public static string NXName(INXName n, int index)
            {
                string s = "";
                if (n != null)
                    s = n.NXName;

                string r = string.Format("{0} : {1}", index, s);
                return r;

            }

            /// <summary>
            /// The tag depends on Kind alone, and UV gives "UV" where ListFormatString.Morph gives
            /// "U0". A null morph, or a Kind outside these nine cases, gives an empty tag.
            /// </summary>
            public static string MorphSign(PmxMorph m)
            {
                string sign = "";
                if (m != null)
                {
                    switch (m.Kind)
                    {
                        case PmxMorph.OffsetKind.Group:
                            sign = "G";
                            break;
                        case PmxMorph.OffsetKind.Vertex:
                            sign = "V";
                            break;
                        case PmxMorph.OffsetKind.Bone:
                            sign = "B";
                            break;
                        case PmxMorph.OffsetKind.Material:
                            sign = "M";
                            break;
                        case PmxMorph.OffsetKind.UV:
                            sign = "UV";
                            break;
                        case PmxMorph.OffsetKind.UVA1:
                            sign = "U1";
                            break;
                        case PmxMorph.OffsetKind.UVA2:
                            sign = "U2";
                            break;
                        case PmxMorph.OffsetKind.UVA3:
                            sign = "U3";
                            break;
                        case PmxMorph.OffsetKind.UVA4:
                            sign = "U4";
                            break;
                    }
                }

                return sign;
            }
            /// <summary>
            /// A null morph still returns a caption with an empty tag and an empty name, such as "3
            /// :  | ".
            /// </summary>
            public static string Morph(PmxMorph m, int index)
            {
                string s = "";
                if (m != null)
                    s = m.NXName;

                string sign = MorphSign(m);

                string r = string.Format("{0} : {1} | {2}", index, sign, s);
                return r;
            }

            /// <summary>
            /// index must lie within m.OffsetList. m.Kind selects the formatter, and a Kind with no
            /// case returns an empty string.
            /// </summary>
            public static string MorphOffset(PmxMorph m, Pmx pmx, int index)
            {
                string r = "";

                switch (m.Kind)
                {
                    case PmxMorph.OffsetKind.Vertex:
                        r = MorphOffset_Vertex(m.OffsetList[index], index);
                        break;
                    case PmxMorph.OffsetKind.Bone:
                        r = MorphOffset_Bone(m.OffsetList[index], pmx.BoneList, index);
                        break;
                    case PmxMorph.OffsetKind.Material:
                        r = MorphOffset_Material(m.OffsetList[index], pmx.MaterialList, index);
                        break;
                    case PmxMorph.OffsetKind.Group:
                        r = MorphOffset_Group(m.OffsetList[index], pmx.MorphList, index);
                        break;
                    // UV and the four UVA kinds use the same PmxUVMorph type. UV shows two
                    // components and the UVA kinds show four.
                    case PmxMorph.OffsetKind.UV:
                        r = MorphOffset_UV(m.OffsetList[index], index);
                        break;
                    case PmxMorph.OffsetKind.UVA1:
                    case PmxMorph.OffsetKind.UVA2:
                    case PmxMorph.OffsetKind.UVA3:
                    case PmxMorph.OffsetKind.UVA4:
                        r = MorphOffset_UVA(m.OffsetList[index], index);
                        break;
                }


                return r;
            }

            public static string MorphOffset_Vertex(PmxBaseMorph m, int index)
            {
                // An offset of another type shows only its list index, and each MorphOffset_
                // formatter below follows this rule.
                PmxVertexMorph vm = m as PmxVertexMorph;
                if (vm == null)
                    return index.ToString();

                // Components use default float formatting, not the two-decimal pattern of the
                // vertex captions.
                string r = string.Format("{0} : {1} ({2}, {3}, {4})",
                    index, vm.Index, vm.Offset.X, vm.Offset.Y, vm.Offset.Z);

                return r;
            }

            public static string MorphOffset_Bone(PmxBaseMorph m, List<PmxBone> boneList, int index)
            {
                PmxBoneMorph bm = m as PmxBoneMorph;
                if (bm == null)
                    return index.ToString();

                string s = "";
                // A bone index outside boneList keeps the number in the caption but leaves the
                // name blank.
                if (PmdProc.IsInRange(boneList, bm.Index))
                    s = boneList[bm.Index].Name;

                string r = string.Format("{0} : {1} | {2}", index, bm.Index, s);
                return r;
            }

            public static string MorphOffset_Material(PmxBaseMorph m, List<PmxMaterial> materialList, int index)
            {
                PmxMaterialMorph mm = m as PmxMaterialMorph;
                if (mm == null)
                    return index.ToString();

                string type = "";
                switch (mm.Op)
                {
                    case PmxMaterialMorph.OpType.Mul:
                        type = "[乗]";
                        break;
                    case PmxMaterialMorph.OpType.Add:
                        type = "[加]";
                        break;
                }

                string s = "";
                // Index -1 gets a fixed label instead of a material name. An Op other than Mul or
                // Add gives no bracketed tag.
                if (mm.Index == -1)
                    s = "#全材質";
                else if (PmdProc.IsInRange(materialList, mm.Index))
                    s = materialList[mm.Index].Name;

                string r = string.Format("{0} : {1} | {2} {3}", index, mm.Index, type, s);
                return r;
            }

            public static string MorphOffset_Group(PmxBaseMorph m, List<PmxMorph> morphList, int index)
            {
                PmxGroupMorph gm = m as PmxGroupMorph;
                if (gm == null)
                    return index.ToString();

                // A group entry pointing outside morphList returns an empty string, dropping even
                // the index. A valid entry looks like "2 : 5 | V | name [ 0.5 ]", with the
                // target's tag and the ratio in brackets.
                if (PmdProc.IsInRange(morphList, gm.Index))
                {
                    PmxMorph p = morphList[gm.Index];

                    string sign = MorphSign(p);
                    string name = p.NXName;

                    string r = string.Format("{0} : {1} | {2} | {3} [ {4} ]", index, gm.Index, sign, name, gm.Ratio);
                    return r;
                }
                else
                    return "";

            }

            //登録しているのはＵＶモーフなので、UVのみ有効
            public static string MorphOffset_UV(PmxBaseMorph m, int index)
            {
                PmxUVMorph uvm = m as PmxUVMorph;
                if (uvm == null)
                    return index.ToString();

                string r = string.Format("{0} : {1} ({2}, {3})",
                    index, uvm.Index, uvm.Offset.X, uvm.Offset.Y);

                return r;
            }
            //UVAは4パターンあるが、実際の内容は4要素なので、
            //まとめて処理する
            public static string MorphOffset_UVA(PmxBaseMorph m, int index)
            {
                PmxUVMorph uvm = m as PmxUVMorph;
                if (uvm == null)
                    return index.ToString();

                string r = string.Format("{0} : {1} ({2}, {3}, {4}, {5})",
                    index, uvm.Index, uvm.Offset.X, uvm.Offset.Y, uvm.Offset.Z, uvm.Offset.W);


                return r;
            }

            /// <summary>
            /// System nodes show their name in square brackets, such as "0 : [name]". A null node
            /// shows an empty name.
            /// </summary>
            public static string Node(PmxNode n, int index)
            {
                string s = "";
                if (n != null)
                {
                    s = n.Name;
                    if (n.SystemNode)
                        s = "[" + s + "]";
                }

                string r = string.Format("{0} : {1}", index, s);
                return r;
            }
            /// <summary>
            /// The B or M prefix is set only when the referenced bone or morph exists. An
            /// out-of-range element shows its bare index and no name, such as "4 : 12 | " against
            /// "4 : B12 | name". A null element shows -1.
            /// </summary>
            public static string NodeElement(PmxNode.NodeElement el, List<PmxBone> boneList, List<PmxMorph> morphList, int index)
            {
                string s = "";
                int ix = -1;
                string sb = "";
                if (el != null)
                {
                    switch (el.ElementType)
                    {
                        case PmxNode.ElementType.Bone:
                            if (PmdProc.IsInRange(boneList, el.Index))
                            {
                                s = boneList[el.Index].Name;
                                sb = "B";
                            }
                            break;
                        case PmxNode.ElementType.Morph:
                            if (PmdProc.IsInRange(morphList, el.Index))
                            {
                                s = morphList[el.Index].Name;
                                sb = "M";
                            }
                            break;
                    }
                    ix = el.Index;
                }


                string r = string.Format("{0} : {1}{2} | {3}", index, sb, ix, s);
                return r;
            }

            /// <summary>
            /// Shows the group counted from one, like ListFormatString.Body, but without the mode
            /// label.
            /// </summary>
            public static string Body(PmxBody b, int index)
            {
                string s = index.ToString() + " : "
                    + "G" + (b.Group + 1).ToString()
                    + " | " + b.Name;

                return s;
            }

            /// <summary>
            /// A body index out of range leaves that side of the arrow blank, with no exception.
            /// </summary>
            public static string Joint(PmxJoint j, List<PmxBody> bodyList, int index)
            {
                string aBodyName = "";
                if (PmdProc.IsInRange(bodyList, j.BodyA))
                    aBodyName = bodyList[j.BodyA].Name;

                string bBodyName = "";
                if (PmdProc.IsInRange(bodyList, j.BodyB))
                    bBodyName = bodyList[j.BodyB].Name;

                string s = string.Format("{0} : {1} | {2} -> {3}", index, j.Name, aBodyName, bBodyName);
                return s;
            }

            public static string IKLink(PmxIK.IKLink link, List<PmxBone> boneList, int index)
            {
                // A missing or empty bone name is replaced by the link's own list index, so "2 : 9
                // | 2" means bone 9 was not found or has an empty name.
                string boneName = null;
                if (PmdProc.IsInRange(boneList, link.Bone))
                    boneName = boneList[link.Bone].Name;

                if (string.IsNullOrEmpty(boneName))
                    boneName = index.ToString();

                string s = string.Format("{0} : {1} | {2}", index, link.Bone, boneName);
                return s;
            }


        }//PmxListFormat

    }

}
