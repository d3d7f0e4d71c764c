/*
 * Holds a preview's frame range and bone display flag. The constructor stores its three arguments
 * unchanged, so values of 0 or below are kept as given.
 */
namespace PEPlugin.Vme
{
    /// <summary>プレビューの再生範囲とボーン表示。</summary>
    public class PEVmePreviewOption
    {
        /// <summary>開始フレーム(0以下は未指定)</summary>
        public int BeginFrame { get; set; }
        /// <summary>終了フレーム(0以下は未指定)</summary>
        public int EndFrame { get; set; }
        /// <summary>ボーンを表示するか</summary>
        public bool ShowBone { get; set; }

        public PEVmePreviewOption(int begin, int end, bool showBone)
        {
            this.BeginFrame = begin;
            this.EndFrame = end;
            this.ShowBone = showBone;
        }
    }
}
