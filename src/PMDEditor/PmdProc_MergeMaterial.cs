/*
 * Holds a model and a list of material positions, and removes those materials from the model's
 * material list. It calls RemoveAt once per position, in the order the list gives. Each removal
 * shifts later materials down one place.
 */
namespace PMDEditor
{
    public static partial class PmdProc
    {
        public sealed class MaterialRemovalState
        {
            public int[] ixd;//マージリストindex
            public Pmx pmx;

            /// <summary>
            /// pmxから[this.ixd]に該当する材質を消す
            /// </summary>
            /// <param name="pmxEv"></param>
            public void RemoveMaterials(Pmx pmxEv)
            {
                for (int i = 0; i < ixd.Length; i++)
                    pmx.MaterialList.RemoveAt(ixd[i]);
            }

        }

    }
}
