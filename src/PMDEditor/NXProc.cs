/*
 * Assigns one position value to the NXPosition of a single object, or of chosen elements of an
 * array or list, where a null index array means every element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PEPlugin.SDX;

namespace PMDEditor
{
    public static class NXProc
    {
        // 座標を設定
        public static void SetPosition(INXPosition obj, V3 pos)
        {
            obj.NXPosition = pos;
        }
        public static void SetPosition(INXPosition[] objList, V3 pos, int[] ix = null)
        {
            // For example, three elements and a null ix give {0,1,2}; an index outside the
            // collection throws when it is used.
            if (ix == null) ix = Enumerable.Range(0, objList.Length).ToArray();
            for (int i = 0; i < ix.Length; ++i) objList[ix[i]].NXPosition = pos;
        }
        public static void SetPosition(List<INXPosition> objList, V3 pos, int[] ix = null)
        {
            if (ix == null) ix = Enumerable.Range(0, objList.Count).ToArray();
            for (int i = 0; i < ix.Length; ++i) objList[ix[i]].NXPosition = pos;
        }
    }
}
