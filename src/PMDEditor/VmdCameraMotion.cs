using System;

using SlimDX;

namespace PMDEditor
{
    /// <summary>カメラモーション</summary>
    public class VmdCameraMotion : VmdMotionFrameBase
    {
        // カメラキー
        public VmdFrameKeyList<VmdCameraKey> CameraKeys = new VmdFrameKeyList<VmdCameraKey>();

        // Vmd登録
        public override void SetVmd(Vmd vmd)
        {
            CameraKeys = CreateKeys(vmd.CameraList, VmdCameraKey.FromVmdCamera);
            base.SetVmd(vmd);
        }

        /// <summary>
        /// The camera at a frame. The key's position is the point looked at; the eye sits Distance
        /// along the camera's z axis from it, the axes turned by the key's rotation (radians, yaw Y,
        /// pitch X, roll Z). fov is the view angle in degrees.
        /// </summary>
        public void GetCameraState(int frame, out Vector3 pos, out Vector3 target, out Vector3 up, out int fov)
        {
            VmdCameraKey k0, k1;
            float rate;
            CameraKeys.FindKeys(frame, out k0, out k1, out rate);

            target = new Vector3(
                k1.IplX.Interpolate(k0.Position.X, k1.Position.X, rate),
                k1.IplY.Interpolate(k0.Position.Y, k1.Position.Y, rate),
                k1.IplZ.Interpolate(k0.Position.Z, k1.Position.Z, rate));
            Vector3 rot = new Vector3(
                k1.IplR.Interpolate(k0.Rotate.X, k1.Rotate.X, rate),
                k1.IplR.Interpolate(k0.Rotate.Y, k1.Rotate.Y, rate),
                k1.IplR.Interpolate(k0.Rotate.Z, k1.Rotate.Z, rate));
            float dist = k1.IplDist.Interpolate(k0.Distance, k1.Distance, rate);
            fov = (int)Math.Round(k1.IplAngle.Interpolate(k0.Angle, k1.Angle, rate));

            Matrix m = Matrix.RotationYawPitchRoll(rot.Y, rot.X, rot.Z);
            pos = target + Vector3.TransformNormal(new Vector3(0.0f, 0.0f, dist), m);
            up = Vector3.TransformNormal(new Vector3(0.0f, 1.0f, 0.0f), m);
        }
    }
}
