using SlimDX;

namespace PMDEditor
{
    /// <summary>再生用ボーンキー</summary>
    public class VmdBoneKey : VmdFrameKey
    {
        public Vector3 Position;
        public Quaternion Rotate;

        // 前のキーからこのキーへの補間曲線
        public VmdCustomIpl IplX;
        public VmdCustomIpl IplY;
        public VmdCustomIpl IplZ;
        public VmdCustomIpl IplR;

        /// <summary>A new key is the rest pose with linear curves.</summary>
        public VmdBoneKey()
        {
            Position = Vector3.Zero;
            Rotate = Quaternion.Identity;

            IplX = new VmdCustomIpl();
            IplY = new VmdCustomIpl();
            IplZ = new VmdCustomIpl();
            IplR = new VmdCustomIpl();
        }

        public static VmdBoneKey FromVmdMotion(VmdMotion motion)
        {
            VmdBoneKey ret = new VmdBoneKey();

            ret.FrameIndex = motion.FrameIndex;
            ret.Position = motion.Position;
            ret.Rotate = motion.Rotate;

            ret.IplX.FromIplData(motion.IPL.MoveX);
            ret.IplY.FromIplData(motion.IPL.MoveY);
            ret.IplZ.FromIplData(motion.IPL.MoveZ);
            ret.IplR.FromIplData(motion.IPL.Rotate);

            return ret;
        }
    }

    /// <summary>1ボーン分のキー</summary>
    public class VmdBoneKeyList : VmdFrameKeyList<VmdBoneKey>
    {
        /// <summary>
        /// The pose at a frame: each move axis along its own curve and the rotation slerped along
        /// the rotation curve, all curves taken from the later key.
        /// </summary>
        public void GetPose(int frame, out Vector3 t, out Quaternion q)
        {
            VmdBoneKey k0, k1;
            float rate;
            FindKeys(frame, out k0, out k1, out rate);

            t = new Vector3(
                k1.IplX.Interpolate(k0.Position.X, k1.Position.X, rate),
                k1.IplY.Interpolate(k0.Position.Y, k1.Position.Y, rate),
                k1.IplZ.Interpolate(k0.Position.Z, k1.Position.Z, rate));
            q = Quaternion.Slerp(k0.Rotate, k1.Rotate, (float)k1.IplR[rate]);
        }

        public Quaternion GetRotate(int frame)
        {
            Vector3 t;
            Quaternion q;
            GetPose(frame, out t, out q);
            return q;
        }
    }
}
