/*
 * Editable camera keyframe: one frame's distance, position, rotation in radians and view angle,
 * each with its own VmdCustomIpl curve. FromVmdCamera and ToVmdCamera convert to and from
 * VmdCamera, copying the curves with FromIplData and ToIplData.
 */
using System.Windows.Forms;

using SlimDX;
using DxMath = SlimDX.Vector3;
using DxVector = SlimDX.Vector4;

using PEPlugin;
using PEPlugin.Pmd;
using PEPlugin.Pmx;
using PEPlugin.Vmd;

namespace PMDEditor
{
    // [VmdCameraKey]カメラ専用フレーム
    public class VmdCameraKey : VmdFrameKey
    {
        public float Distance;
        public Vector3 Position;
        public Vector3 Rotate; // ラジアン
        public int Angle; // 視野角

		public VmdCustomIpl IplX;
		public VmdCustomIpl IplY;
		public VmdCustomIpl IplZ;
		public VmdCustomIpl IplR;
		public VmdCustomIpl IplDist;
		public VmdCustomIpl IplAngle;

		public VmdCameraKey()
		{
            // Defaults for a new key: position (0,10,0), distance -35, zero rotation and view
            // angle 45.
            Position = new Vector3( 0.0f, 10.0f, 0.0f );
            Rotate = new Vector3( 0.0f, 0.0f, 0.0f );
            Distance = -35.0f;
            Angle = 45;

			IplX = new VmdCustomIpl();
			IplY = new VmdCustomIpl();
			IplZ = new VmdCustomIpl();
			IplR = new VmdCustomIpl();
			IplDist = new VmdCustomIpl();
			IplAngle = new VmdCustomIpl();
		}
		
        /// <summary>
        /// 各補間曲線の点の正規化＆格納された値の補正
        /// </summary>
        public void NormalizeIplSolution()
        {
			// Each of the six curves gets this key, so it can correct the key's stored values as
			// well as its own points.
			this.IplX.NormalizeSolution( this );
			this.IplY.NormalizeSolution( this );
			this.IplZ.NormalizeSolution( this );
			this.IplR.NormalizeSolution( this );
			this.IplDist.NormalizeSolution( this );
			this.IplAngle.NormalizeSolution( this );
        }

		public static VmdCameraKey FromVmdCamera( VmdCamera camera )
		{
			VmdCameraKey ret = new VmdCameraKey();
			
			// Plain values are assigned directly; the curves are copied into the curve objects
			// that the constructor created.
			ret.FrameIndex = camera.FrameIndex;
			ret.Distance = camera.Distance;
			ret.Position = camera.Position;
			ret.Rotate = camera.Rotate;
			ret.Angle = camera.Angle;

			// ディープコピー
			ret.IplX.FromIplData( camera.IPL.MoveX );
			ret.IplY.FromIplData( camera.IPL.MoveY );
			ret.IplZ.FromIplData( camera.IPL.MoveZ );
			ret.IplR.FromIplData( camera.IPL.Rotate );
			ret.IplDist.FromIplData( camera.IPL.Distance );
			ret.IplAngle.FromIplData( camera.IPL.Angle );

			return ret;
		}
		public static VmdCamera ToVmdCamera( VmdCameraKey key )
		{
			// IPL = { ... } is a nested object initializer, so it sets members on the IPL object
			// that already exists instead of replacing it.
			VmdCamera ret = new VmdCamera(){
				FrameIndex = key.FrameIndex,
				Distance = key.Distance,
				Position = key.Position,
				Rotate = key.Rotate,
				Angle = key.Angle,
				IPL = { MoveX = key.IplX.ToIplData(), MoveY = key.IplY.ToIplData(), MoveZ = key.IplZ.ToIplData()
						, Rotate = key.IplR.ToIplData(), Distance = key.IplDist.ToIplData(), Angle = key.IplAngle.ToIplData() }
			};

			return ret;
		}
    }
}
