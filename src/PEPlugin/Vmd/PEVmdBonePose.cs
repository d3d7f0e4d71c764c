using SlimDX;

namespace PEPlugin.Vmd
{
    /// <summary>1フレームのボーンポーズ(移動量と回転)。</summary>
    public struct PEVmdBonePose
    {
        /// <summary>移動量</summary>
        public Vector3 T;
        /// <summary>回転</summary>
        public Quaternion R;
    }
}
