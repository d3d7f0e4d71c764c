/*
 * Updates the bone references held in a PMX model after bones are inserted, removed or swapped.
 * Each public entry point reads the current BoneList.Count, asks IndexRemap for a table that maps
 * each old index to its new one, and hands that table to RemapBoneIndex. RemapBoneIndex rewrites
 * bone references in bones, IK links, vertex weights, bone morph offsets, display node elements
 * and rigid bodies in one pass. The table length comes from BoneList.Count at the moment of the
 * call, so the result depends on whether the list itself has already been changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PEPlugin;
using PEPlugin.Pmd;
using PEPlugin.Pmx;
using PEPlugin.SDX;
using PMDEditor.Base;

namespace PMDEditor
{
    /// <summary>
    /// Bone 編集時の Index 調整メソッド群
    /// </summary>
    public class BoneIndexAdjust
    {
        #region Bone index adjust
        /// <summary>
        /// Dispatches a single-bone edit. MoveUp and MoveDown are swaps with the neighbouring bone,
        /// so MoveUp on index 3 exchanges every reference to bones 3 and 2. None and unknown types
        /// change nothing.
        /// </summary>
        public static void AutoAdjustBoneIndex(Pmx pmx, BoneEditType type, int index)
        {
            switch (type)
            {
                case BoneEditType.None:
                    return;
                case BoneEditType.Add:
                    BoneIndexAdjust.AddBoneIndex(pmx, index);
                    return;
                case BoneEditType.Remove:
                    BoneIndexAdjust.RemoveBoneIndex(pmx, index);
                    return;
                case BoneEditType.MoveUp:
                    BoneIndexAdjust.SwapBoneIndex(pmx, index, index - 1);
                    return;
                case BoneEditType.MoveDown:
                    BoneIndexAdjust.SwapBoneIndex(pmx, index, index + 1);
                    return;
                default:
                    return;
            }
        }
        public static void AutoAdjustBoneIndex_Swap(Pmx pmx, int ix1, int ix2)
        {
            BoneIndexAdjust.SwapBoneIndex(pmx, ix1, ix2);
        }
        /// <summary>
        /// Shifts references for a block of count inserted bones; with 5 bones, index 1 and count
        /// 2, the table is {0,3,4,5,6}.
        /// </summary>
        public static void AutoAdjustBoneIndex_AddRange(Pmx pmx, int index, int count)
        {
            var len = pmx.BoneList.Count;
            var remap = IndexRemap.Insert(len, index, count);
            BoneIndexAdjust.RemapBoneIndex(pmx, remap);
        }
        /// <summary>
        /// With 5 bones, index 1 and count 2, the table is {0,-1,0,1,2}, so entries from index 1 on
        /// drop by two.
        /// </summary>
        public static void AutoAdjustBoneIndex_RemoveRange(Pmx pmx, int index, int count)
        {
            var len = pmx.BoneList.Count;
            var remap = IndexRemap.Remove(len, index, count);
            BoneIndexAdjust.RemapBoneIndex(pmx, remap);
        }
        public static void AddBoneIndex(Pmx pmx, int index)
        {
            var len = pmx.BoneList.Count;
            var remap = IndexRemap.Insert(len, index);
            BoneIndexAdjust.RemapBoneIndex(pmx, remap);
        }
        public static void RemoveBoneIndex(Pmx pmx, int index)
        {
            var len = pmx.BoneList.Count;
            var remap = IndexRemap.Remove(len, index);
            BoneIndexAdjust.RemapBoneIndex(pmx, remap);
        }
        public static void SwapBoneIndex(Pmx pmx, int index1, int index2)
        {
            var len = pmx.BoneList.Count;
            var remap = IndexRemap.Swap(len, index1, index2);
            BoneIndexAdjust.RemapBoneIndex(pmx, remap);
        }

        /// <summary>
        /// Applies a table that maps each old bone index to a new one. A stored index is rewritten
        /// only when it falls inside the table, 0 to remap.Length-1; negative values and larger
        /// indices are left as they are. Results are clipped to -1..Count for bone, weight and body
        /// links and to 0..Count for morph and node entries, where Count is the bone count on
        /// entry.
        /// </summary>
        public static void RemapBoneIndex(Pmx pmx, int[] remap)
        {
            var remapDstMax = remap.Length - 1;
            var boneLen = pmx.BoneList.Count;
            // Upper clip bound for looked-up values; it equals boneLen and is read before any
            // change, so it is the bone count at entry.
            var remapFailVal = pmx.BoneList.Count;

            // Bone
            {
                var len = pmx.BoneList.Count;
                for (int i = 0; i < len; i++)
                {
                    var bn = pmx.BoneList[i];
                    if (0 <= bn.Parent && bn.Parent <= remapDstMax)
                        bn.Parent = IndexRemap.Clip(remap[bn.Parent], -1, remapFailVal);
                    if (0 <= bn.To_Bone && bn.To_Bone <= remapDstMax)
                        bn.To_Bone = IndexRemap.Clip(remap[bn.To_Bone], -1, remapFailVal);
                    if (0 <= bn.AppendParent && bn.AppendParent <= remapDstMax)
                        bn.AppendParent = IndexRemap.Clip(remap[bn.AppendParent], -1, remapFailVal);
                    if (0 <= bn.IK.Target && bn.IK.Target <= remapDstMax)
                        bn.IK.Target = IndexRemap.Clip(remap[bn.IK.Target], -1, remapFailVal);
                    // Each IK link carries its own bone index, so links are remapped one by one
                    // alongside the IK target.
                    for (int j = 0; j < bn.IK.LinkList.Count; j++)
                    {
                        var lnk = bn.IK.LinkList[j];
                        if (0 <= lnk.Bone && lnk.Bone <= remapDstMax)
                            lnk.Bone = IndexRemap.Clip(remap[lnk.Bone], -1, remapFailVal);
                    }
                }
            }
            // Vertex
            {
                var len = pmx.VertexList.Count;
                for (int i = 0; i < len; i++)
                {
                    var vtx = pmx.VertexList[i];
                    // Every weight slot is checked; the range test leaves slots that hold a
                    // negative index untouched.
                    for (int j = 0; j < vtx.Weight.Length; j++)
                        if (0 <= vtx.Weight[j].Bone && vtx.Weight[j].Bone <= remapDstMax)
                            vtx.Weight[j].Bone = IndexRemap.Clip(remap[vtx.Weight[j].Bone], -1, remapFailVal);
                }
            }
            // Morph
            for (int i = 0; i < pmx.MorphList.Count; i++)
            {
                var mph = pmx.MorphList[i];
                if (mph.IsBone)
                {
                    for (int j = 0; j < mph.OffsetList.Count; j++)
                    {
                        // Offsets of a morph flagged IsBone are read as PmxBoneMorph, and their
                        // Index is treated as a bone index.
                        var off = mph.OffsetList[j] as PmxBoneMorph;
                        if (0 <= off.Index && off.Index <= remapDstMax)
                            off.Index = IndexRemap.Clip(remap[off.Index], 0, boneLen);
                    }
                }
            }
            // Node
            for (int i = 0; i < pmx.NodeList.Count; i++)
            {
                var node = pmx.NodeList[i];
                for (int j = 0; j < node.ElementList.Count; j++)
                {
                    var elem = node.ElementList[j];
                    if (elem.ElementType == PmxNode.ElementType.Bone)
                    {
                        // Element 0 of the root node is skipped, so that entry keeps its index
                        // whatever the table says.
                        if (node == pmx.RootNode && elem.Index == 0)
                        { }
                        else
                        {
                            var ix = elem.Index;
                            if (0 <= ix && ix <= remapDstMax)
                                elem.Index = IndexRemap.Clip(remap[ix], 0, boneLen);
                        }
                    }
                }
            }
            // Body
            {
                var len = pmx.BodyList.Count;
                for (int i = 0; i < len; i++)
                {
                    var bd = pmx.BodyList[i];
                    // A rigid body's bone link is remapped with the same -1..Count clip as the
                    // bone fields.
                    if (0 <= bd.Bone && bd.Bone <= remapDstMax)
                        bd.Bone = IndexRemap.Clip(remap[bd.Bone], -1, remapFailVal);
                }
            }
        }
        #endregion
    }
}
