/*
 * Keeps each joint's BodyA and BodyB in a Pmx model pointing at the right bodies after an edit to
 * the body list. Each edit (add, remove, move up, move down, swap) asks IndexRemap for a table
 * sized from the current BodyList count. RemapBodyIndex then replaces each joint's old body index
 * ix with remap[ix], passed through IndexRemap.Clip with the bounds 0 and the body count.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using PEPlugin;
using PEPlugin.Pmx;
using PEPlugin.Pmd;
using PEPlugin.Vme;

namespace PMDEditor
{
    public class BodyIndexAdjust
    {
        /// <summary>
        /// MoveUp swaps the body at index with the one at index - 1, and MoveDown with the one at
        /// index + 1. Any other edit type leaves the joints unchanged.
        /// </summary>
        public static void AutoAdjustBodyIndex( Pmx pmx, BodyEditType type, int index )
        {
            switch ( type )
            {
                case BodyEditType.Add:
                    AddBodyIndex(pmx, index);
                    break;
                case BodyEditType.Remove:
                    RemoveBodyIndex( pmx, index );
                    break;
                case BodyEditType.MoveUp:
                    SwapBodyIndex( pmx, index, index - 1 );
                    break;
                case BodyEditType.MoveDown:
                    SwapBodyIndex( pmx, index, index + 1 );
                    break;
                default:
                    break;
            }
        }

        public static void AutoAdjustBodyIndex_Swap( Pmx pmx, int ix1, int ix2 )
        {
            SwapBodyIndex( pmx, ix1, ix2 );
        }

        public static void AddBodyIndex( Pmx pmx, int index )
        {
            int max = pmx.BodyList.Count;
            int[] remap = IndexRemap.Insert( max, index );
            RemapBodyIndex( pmx, remap );
        }

        public static void RemoveBodyIndex( Pmx pmx, int index )
        {
            int max = pmx.BodyList.Count;
            int[] remap = IndexRemap.Remove( max, index );
            RemapBodyIndex( pmx, remap );
        }

        public static void SwapBodyIndex( Pmx pmx, int index1, int index2 )
        {
            int max = pmx.BodyList.Count;
            int[] remap = IndexRemap.Swap( max, index1, index2 );
            RemapBodyIndex( pmx, remap );
        }

        /// <summary>
        /// A joint index outside 0 to remap.Length-1, such as -1, is left as it is. For example,
        /// with remap {0, 2, 1} a joint whose BodyA is 1 gets 2, subject to Clip.
        /// </summary>
        public static void RemapBodyIndex( Pmx pmx, int[] remap )
        {
            int jotls = pmx.JointList.Count;
            int remapMax = remap.Length - 1;
            int bodymax = pmx.BodyList.Count;

            for ( int n = 0; n < jotls; n++ )
            {
                int ix;
                ix = pmx.JointList[n].BodyA;
                if ( 0 <= ix && ix <= remapMax ) pmx.JointList[n].BodyA = IndexRemap.Clip( remap[ix], 0, bodymax );
                ix = pmx.JointList[n].BodyB;
                if ( 0 <= ix && ix <= remapMax ) pmx.JointList[n].BodyB = IndexRemap.Clip( remap[ix], 0, bodymax );
            }
        }

    }
}
