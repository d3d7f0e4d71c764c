/*
 * Plays a VMD's light track: SetVmd copies each light key into a sorted list at the play rate, and
 * GetLightState blends the two keys around a frame.
 */
using System;

using SlimDX;

namespace PMDEditor
{
    /// <summary>照明モーション</summary>
    public class VmdLightMotion : VmdMotionFrameBase
    {
        // 照明キー
        public VmdFrameKeyList<VmdLight> LightKeys = new VmdFrameKeyList<VmdLight>();

        // Vmd登録
        public override void SetVmd(Vmd vmd)
        {
            // Fresh keys are built so that CreateKeys, which scales FrameIndex in place, leaves
            // the Vmd's own keys as they were.
            LightKeys = CreateKeys(vmd.LightList, light => new VmdLight() { FrameIndex = light.FrameIndex, Color = light.Color, Direction = light.Direction });
            base.SetVmd(vmd);
        }

        /// <summary>照明の色と方向。キーの間は直線補間</summary>
        public void GetLightState(int frame, out Color3 color, out Vector3 dir)
        {
            VmdLight k0, k1;
            float rate;
            LightKeys.FindKeys(frame, out k0, out k1, out rate);

            // If k0 is at frame 0 with colour 0 and k1 is at frame 10 with colour 1, then frame 4
            // gives rate 0.4 and colour 0.4.
            Vector3 c = k0.Color + (k1.Color - k0.Color) * rate;
            color = new Color3(c.X, c.Y, c.Z);
            dir = k0.Direction + (k1.Direction - k0.Direction) * rate;
        }
    }
}
