/*
 * Updates morph references in a PMX model after a morph is inserted, removed or swapped. The entry
 * points size an old-to-new table from MorphList.Count through IndexRemap, and RemapMorphIndex
 * applies it to group morph offsets and to the morph entries of display nodes. Both passes use the
 * same range test and the same clip to 0..MorphList.Count.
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
    /// Morph 編集時の Index 調整メソッド群
    /// </summary>
    public class MorphIndexAdjust
    {
        #region Morph index adjust
        /// <summary>
        /// MoveUp swaps index with index-1 and MoveDown swaps it with index+1, so moving morph 4 up
        /// exchanges every reference to morphs 4 and 3.
        /// </summary>
        public static void AutoAdjustMorphIndex(Pmx pmx, MorphEditType type, int index)
        {
            switch (type)
            {
                case MorphEditType.None:
                    return;
                case MorphEditType.Add:
                    MorphIndexAdjust.AddMorphIndex(pmx, index);
                    return;
                case MorphEditType.Remove:
                    MorphIndexAdjust.RemoveMorphIndex(pmx, index);
                    return;
                case MorphEditType.MoveUp:
                    MorphIndexAdjust.SwapMorphIndex(pmx, index, index - 1);
                    return;
                case MorphEditType.MoveDown:
                    MorphIndexAdjust.SwapMorphIndex(pmx, index, index + 1);
                    return;
                default:
                    return;
            }
        }
        public static void AutoAdjustMorphIndex_Swap(Pmx pmx, int ix1, int ix2)
        {
            MorphIndexAdjust.SwapMorphIndex(pmx, ix1, ix2);
        }
        public static void AddMorphIndex(Pmx pmx, int index)
        {
            var len = pmx.MorphList.Count;
            var remap = IndexRemap.Insert(len, index);
            MorphIndexAdjust.RemapMorphIndex(pmx, remap);
        }
        public static void RemoveMorphIndex(Pmx pmx, int index)
        {
            var len = pmx.MorphList.Count;
            var remap = IndexRemap.Remove(len, index);
            MorphIndexAdjust.RemapMorphIndex(pmx, remap);
        }
        public static void SwapMorphIndex(Pmx pmx, int index1, int index2)
        {
            var len = pmx.MorphList.Count;
            var remap = IndexRemap.Swap(len, index1, index2);
            MorphIndexAdjust.RemapMorphIndex(pmx, remap);
        }

        /// <summary>
        /// Only indices between 0 and remap.Length-1 are looked up; all others, including
        /// negatives, pass through unchanged. The clip bound is MorphList.Count read on entry, so
        /// with 10 morphs a table value of 12 is stored as 10 and -1 is stored as 0.
        /// </summary>
        public static void RemapMorphIndex(Pmx pmx, int[] remap)
        {
            var remapDstMax = remap.Length - 1;
            var mphLen = pmx.MorphList.Count;

            // Morph
            for (int i = 0; i < pmx.MorphList.Count; i++)
            {
                var mph = pmx.MorphList[i];
                if (mph.IsGroup)
                {
                    for (int j = 0; j < mph.OffsetList.Count; j++)
                    {
                        // A group morph offset points at another morph, so its Index is remapped
                        // with the morph table.
                        var off = mph.OffsetList[j] as PmxGroupMorph;
                        if (0 <= off.Index && off.Index <= remapDstMax)
                            off.Index = IndexRemap.Clip(remap[off.Index], 0, mphLen);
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
                    // Display node elements are mixed: only morph-type elements are remapped here,
                    // and bone-type elements are handled by BoneIndexAdjust.
                    if (elem.ElementType == PmxNode.ElementType.Morph)
                    {
                        var ix = elem.Index;
                        if (0 <= ix && ix <= remapDstMax)
                            elem.Index = IndexRemap.Clip(remap[ix], 0, mphLen);
                    }
                }
            }
        }
        #endregion
    }
}
