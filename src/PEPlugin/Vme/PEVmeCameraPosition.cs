/*
 * Holds one camera position channel. CameraState is the single state object returned by both CS
 * and State, and P is an operator bound to this item and to CameraState.P. Extern is passed into
 * the state before P is built, and each frame step updates InnerT before the base step.
 */
namespace PEPlugin.Vme
{
    /// <summary>
    /// VMEカメラ位置アイテム(位置・注視点・上方向のひとつ)。ボーンと同じ状態を持ち、位置で動かす。
    /// </summary>
    public class PEVmeCameraPosition : PEVmeFrameEvent, IPEVmeCameraPosition
    {
        public IPEVmeObject Extern { get; set; }

        public bool Enable { get; set; }

        public string Name { get; set; }

        // state
        public PEVmeBoneState CameraState { get; set; }
        public IPEVmeBoneState CS { get { return CameraState; } }

        // override
        public override IPEVmeEventState State { get { return CameraState; } }

        // position
        public IPEVmePositionEventOperator P { get; set; }

        public PEVmeCameraPosition(IPEVme parent)
        {
            Extern = parent;

            CameraState = new PEVmeBoneState();
            CameraState.Extern = Extern;

            // The lambda casts with as, so it only reads P from a state that is a PEVmeBoneState.
            P = new PEVmePositionEventOperator(this, CameraState.P, (state) => (state as PEVmeBoneState).P);

            Enable = true;
        }

        public override void InitializeFrame(int begin = 0)
        {
            SortFrame();
            base.InitializeFrame(begin);
            // The state is cleared on every initialization, after the frames are sorted and the
            // base reset has run.
            CameraState.Clear();
        }

        public override void NextFrame()
        {
            // 位置は平行移動の値の上にある
            CameraState.InnerT.Update();
            base.NextFrame();
        }
    }
}
