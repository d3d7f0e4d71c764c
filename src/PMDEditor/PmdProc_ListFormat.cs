/*
 * Builds the one-line list captions, in the form "index : text", for the vertices, faces,
 * materials, bones, morphs, vertex-morph offsets, display frames, rigid bodies and joints of a Pmx
 * model. Each method reads one element and wraps the lookup in a try/catch. An out-of-range index,
 * a null element or a failed cast therefore yields the same caption shape with blank fields
 * instead of an exception. The methods share no state and can be called in any order, for instance
 * once per row while a list is drawn.
 */
using System;
using System.Linq;

namespace PMDEditor
{
    /// <summary>
    /// PMX用のモデルビルダのListFormatの生成部分
    /// </summary>
    public static partial class PmdProc
    {
        /// <summary>
        /// リストのListFormat表示フォーマットに必要な
        /// ListFormat文列を生成する
        /// </summary>
        public static class ListFormatString
        {
            /// <summary>
            /// Coordinates use the 0.## pattern, so each shows at most two decimals and drops
            /// trailing zeros. A vertex at (1.5, 0, -2.456) with index 7 gives "7 : (1.5, 0,
            /// -2.46)". The decimal mark follows the current culture because no culture is passed.
            /// </summary>
            public static string Vertex(Pmx pmd, int index)
            {
                try
                {
                    PmxVertex v = pmd.VertexList[index];
                    return string.Format("{0} : ({1:0.##}, {2:0.##}, {3:0.##})", index, v.Position.X, v.Position.Y, v.Position.Z);
                }
                catch
                {
                    // The numeric pattern has no effect on string arguments, so the fallback for
                    // index 7 reads "7 : (, , )".
                    return string.Format("{0} : ({1:0.##}, {2:0.##}, {3:0.##})", index, "", "", "");
                }
            }

            public static string Face(Pmx pmd, int index)
            {
                try
                {
                    // FaceList is the model's flat list of vertex indices, three per triangle, so
                    // this caption shows one vertex index, not a whole triangle.
                    return string.Format("{0} : {1}", index, pmd.FaceList[index]);
                }
                catch
                {
                    return string.Format("{0} : {1}", index, "");
                }
            }

            public static string Material(Pmx pmd, int index)
            {
                try
                {
                    return string.Format("{0} : {1}", index, pmd.MaterialList[index].Name);
                }
                catch
                {
                    return string.Format("{0} : {1}", index, "");
                }
            }

            public static string Bone(Pmx pmd, int index)
            {
                try
                {
                    return string.Format("{0} : {1}", index, pmd.BoneList[index].Name);
                }
                catch
                {
                    return string.Format("{0} : {1}", index, "");
                }
            }

            /// <summary>
            /// Takes the bone object directly instead of looking it up in the model. A null bone
            /// ends in the catch and leaves the name blank.
            /// </summary>
            public static string Bone(PmxBone bone, int index)
            {
                try
                {
                    return string.Format("{0} : {1}", index, bone.Name);
                }
                catch
                {
                    return string.Format("{0} : {1}", index, "");
                }
            }

            /// <summary>
            /// Same caption as the bone overload, built from a morph object passed in by the
            /// caller.
            /// </summary>
            public static string Skin(PmxMorph morph, int index)
            {
                try
                {
                    return string.Format("{0} : {1}", index, morph.Name);
                }
                catch
                {
                    return string.Format("{0} : {1}", index, "");
                }
            }

            public static string Morph(Pmx pmx, int index)
            {
                try
                {
                    // IsInRange guards the index, and an out-of-range index returns the blank
                    // caption without reaching the catch. The catch still covers a null model,
                    // because reading pmx.MorphList then throws.
                    if (PmdProc.IsInRange(pmx.MorphList, index))
                    {
                        PmxMorph m = pmx.MorphList[index];


                        // The checks run in order: IsVertex, IsBone, IsMaterial, then IsGroup.
                        // Only a morph that passes none of them reaches the UV branch. In that
                        // branch Kind picks a digit, so a UVA2 morph at index 5 gives "5 : [U2]
                        // name".
                        string type = "";

                        //全角で書くのは無理なので、半角の短い英字で対応
                        if (m.IsVertex)
                            type = "V";
                        else if (m.IsBone)
                            type = "B";
                        else if (m.IsMaterial)
                            type = "M";
                        else if (m.IsGroup)
                            type = "G";
                        else//UVGは個別で表記させる
                        {
                            // A Kind other than the five UV cases leaves the tag as a bare "U".
                            type = "U";
                            switch (m.Kind)
                            {
                                case PmxMorph.OffsetKind.UV:
                                    type += "0";
                                    break;
                                case PmxMorph.OffsetKind.UVA1:
                                    type += "1";
                                    break;
                                case PmxMorph.OffsetKind.UVA2:
                                    type += "2";
                                    break;
                                case PmxMorph.OffsetKind.UVA3:
                                    type += "3";
                                    break;
                                case PmxMorph.OffsetKind.UVA4:
                                    type += "4";
                                    break;
                            }
                        }

                        return string.Format("{0} : [{1}] {2}", index, type, m.Name);
                    }
                    else
                        return string.Format("{0} : {1}", index, "");
                }
                catch
                {
                    return string.Format("{0} : {1}", index, "");
                }
            }

            /// <summary>
            /// 指定したスキンの中に含まれるオフセットを生成する
            /// </summary>
            /// <param name="skinIndex"></param>
            /// <param name="index"></param>
            /// <returns></returns>
            public static string SkinVertex(PmxMorph morph, int skinIndex, int index)
            {
                try
                {
                    // A morph of any other kind is sent to the blank caption by throwing here. An
                    // offset that is not a PmxVertexMorph ends the same way, because the as-cast
                    // yields null and reading vm.Index then throws.
                    if (morph.Kind != PmxMorph.OffsetKind.Vertex)
                        throw new Exception();

                    PmxVertexMorph vm = morph.OffsetList[index] as PmxVertexMorph;

                    // Shows the offset's position in the list, the model vertex it moves and the
                    // movement vector at two decimals. For example "0 : 312 | (0.1, 0, -0.05)".
                    return string.Format("{0} : {1} | ({2:0.##}, {3:0.##}, {4:0.##})",
                        index, vm.Index, vm.Offset.X, vm.Offset.Y, vm.Offset.Z);
                }
                catch
                {
                    // The four empty strings fill the vertex index and the three offset
                    // components, keeping the column shape of the normal caption.
                    return string.Format("{0} : {1} | ({2:0.##}, {3:0.##}, {4:0.##})", index, "", "", "", "");
                }
            }

            /// <summary>
            /// フレームNodeを表示
            /// </summary>
            /// <param name="node"></param>
            /// <param name="index"></param>
            /// <returns></returns>
            public static string FrameNode(PmxNode node, int index)
            {
                try
                {
                    return string.Format("{0} : {1}", index, node.Name);
                }
                catch
                {
                    return string.Format("{0} : {1}", index, "");
                }
            }

            public static string Body(Pmx pmd, int index)
            {
                try
                {
                    PmxBody b = pmd.BodyList[index];

                    // Static maps to "Bone" and the two dynamic modes map to their own labels. Any
                    // other mode value leaves the type blank.
                    string sType = "";
                    switch (b.Mode)
                    {
                        case PmxBody.ModeType.Static:
                            sType = "Bone";
                            break;
                        case PmxBody.ModeType.Dynamic:
                            sType = "演算";
                            break;
                        case PmxBody.ModeType.DynamicWithBone:
                            sType = "演算+";
                            break;
                    }


                    // Groups are stored from zero but shown from one. A Static body at index 3
                    // with Group 0 named Head gives "3 : Bone - G1 | Head".
                    return string.Format("{0} : {1} - G{2} | {3}", index, sType, (b.Group + 1).ToString(), b.Name);
                }
                catch
                {
                    return string.Format("{0} : {1} - G{2} | {3}", index, "", "", "");
                }
            }

            public static string Joint(Pmx pmd, int index)
            {
                try
                {
                    // Both body names are looked up through the joint's BodyA and BodyB. A joint
                    // that points outside BodyList therefore throws here and takes the catch path.
                    PmxJoint j = pmd.JointList[index];
                    return string.Format("{0} : {1} | {2} -> {3}", index,
                        j.Name, pmd.BodyList[j.BodyA].Name, pmd.BodyList[j.BodyB].Name);
                }
                catch
                {
                    // This fallback keeps the joint name when the joint index is valid, and
                    // returns a blank entry otherwise.
                    return string.Format("{0} : {1} | {2} -> {3}", index,
                        PmdProc.IsInRange(pmd.JointList, index) ? pmd.JointList[index].Name : "", "", "");
                }
            }

        }
    }
}
