/*
 * Updates material references in a PMX model after a material is inserted, removed or swapped.
 * Each entry point builds an old-to-new table through IndexRemap, sized by the current
 * MaterialList.Count, and passes it to RemapMaterialIndex. That pass rewrites only material morph
 * offsets; nothing else in the model is touched.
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
    /// Material 編集時の Index 調整メソッド群
    /// </summary>
    public class MaterialIndexAdjust
    {
        #region Material index adjust
        /// <summary>
        /// MoveUp and MoveDown become swaps with the neighbouring material at index-1 or index+1.
        /// None and unknown types return without changes.
        /// </summary>
        public static void AutoAdjustMaterialIndex(Pmx pmx, MaterialEditType type, int index)
        {
            switch (type)
            {
                case MaterialEditType.None:
                    return;
                case MaterialEditType.Add:
                    MaterialIndexAdjust.AddMaterialIndex(pmx, index);
                    return;
                case MaterialEditType.Remove:
                    MaterialIndexAdjust.RemoveMaterialIndex(pmx, index);
                    return;
                case MaterialEditType.MoveUp:
                    MaterialIndexAdjust.SwapMaterialIndex(pmx, index, index - 1);
                    return;
                case MaterialEditType.MoveDown:
                    MaterialIndexAdjust.SwapMaterialIndex(pmx, index, index + 1);
                    return;
                default:
                    return;
            }
        }
        public static void AutoAdjustMaterialIndex_Swap(Pmx pmx, int ix1, int ix2)
        {
            MaterialIndexAdjust.SwapMaterialIndex(pmx, ix1, ix2);
        }
        public static void AddMaterialIndex(Pmx pmx, int index)
        {
            var len = pmx.MaterialList.Count;
            var remap = IndexRemap.Insert(len, index);
            MaterialIndexAdjust.RemapMaterialIndex(pmx, remap);
        }
        public static void RemoveMaterialIndex(Pmx pmx, int index)
        {
            var len = pmx.MaterialList.Count;
            var remap = IndexRemap.Remove(len, index);
            MaterialIndexAdjust.RemapMaterialIndex(pmx, remap);
        }
        public static void SwapMaterialIndex(Pmx pmx, int index1, int index2)
        {
            var len = pmx.MaterialList.Count;
            var remap = IndexRemap.Swap(len, index1, index2);
            MaterialIndexAdjust.RemapMaterialIndex(pmx, remap);
        }

        /// <summary>
        /// Rewrites the material index of each material morph offset through the table. Indices
        /// outside 0..remap.Length-1 stay as they are. Looked-up values are clipped to
        /// 0..MaterialList.Count, so a negative table entry is stored as 0 and, with 6 materials, a
        /// value of 9 is stored as 6.
        /// </summary>
        public static void RemapMaterialIndex(Pmx pmx, int[] remap)
        {
            var remapDstMax = remap.Length - 1;
            var matLen = pmx.MaterialList.Count;

            // Morph
            for (int i = 0; i < pmx.MorphList.Count; i++)
            {
                var mph = pmx.MorphList[i];
                if (mph.IsMaterial)
                {
                    for (int j = 0; j < mph.OffsetList.Count; j++)
                    {
                        // Offsets of a morph flagged IsMaterial are read as PmxMaterialMorph, and
                        // their Index is taken as a material index.
                        var off = mph.OffsetList[j] as PmxMaterialMorph;
                        if (0 <= off.Index && off.Index <= remapDstMax)
                            off.Index = IndexRemap.Clip(remap[off.Index], 0, matLen);
                    }
                }
            }
        }
        #endregion
    }
}
