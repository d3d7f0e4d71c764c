/*
 * Pairs a morph with the indices of the morphs blended into it. GetOffsetBaseIndex reads the
 * BaseIndex of one of the morph's offsets. RemoveMorphs deletes the listed morphs from a model
 * with RemoveAt in ix order, and each removal shifts the later morphs down.
 */
namespace PMDEditor
{
    public static partial class PmdProc
    {

        /// <summary>
        /// モーフの合成を行った際に登録する同系モーフ管理クラス
        /// </summary>
        public sealed class MorphRemovalState
        {
            public PmxMorph pm;
            public int[] ix;//同ブレンドモーフIndexリスト

            //登録モーフのオフセットの基準Indexを得る
            public int GetOffsetBaseIndex(int index)
            {
                return pm.OffsetList[index].BaseIndex;
            }

            //pmxから[this.ix]に該当するモーフを消す
            //重要：降順に消す必要がある
            public void RemoveMorphs(Pmx pmx0)
            {
                for (int i = 0; i < ix.Length; i++)
                    pmx0.MorphList.RemoveAt(ix[i]);
            }
        }

    }


}
