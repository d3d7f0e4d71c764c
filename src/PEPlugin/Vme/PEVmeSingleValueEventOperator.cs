using System;

namespace PEPlugin.Vme
{
    /// <summary>
    /// イベントリスナーに対してフレームと値の操作を簡単に行うためのクラス
    /// </summary>
    public class PEVmeSingleValueEventOperator : IPEVmeSingleValueEventOperator
    {
        /// <summary>
        /// PEVmeSingleValueEventOperator クラスの初期化を行います。
        /// </summary>
        /// <param name="ev">イベントリスナー</param>
        /// <param name="rs">基準値</param>
        /// <param name="proc">状態から値を返す処理</param>
        public PEVmeSingleValueEventOperator(IPEVmeFrameEvent ev, IPEVmeSingleValue rs, Func<IPEVmeEventState, IPEVmeSingleValue> proc)
        {
            // Nothing here checks for null. ev and proc are dereferenced only later, when a
            // scheduled event runs.
            Event = ev;
            RefState = rs;
            StateToProc = proc;
        }

        #region ゼロ値セット系

        /// <summary>
        /// フレームの値を0に設定します。
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="id"></param>
        public void SetZero(int frame, int id = 0)
        {
            // This is Set with Fix and a constant of zero, so any earlier value in that frame is
            // overwritten rather than offset.
            Set(frame, (state) => 0.0f, PEVmeSingleValueOperatorOpType.Fix, id);
        }

        /// <summary>
        /// フレームの値を0に設定します。
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="id"></param>
        public void SetZeroV(int frame, int id = 0)
        {
            SetV(frame, (state) => 0.0f, PEVmeSingleValueOperatorOpType.Fix, id);
        }

        /// <summary>
        /// フレームの値を0に設定します。
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="id"></param>
        public void SetZeroA(int frame, int id = 0)
        {
            SetA(frame, (state) => 0.0f, PEVmeSingleValueOperatorOpType.Fix, id);
        }
        #endregion

        #region 値セット系

        /// <summary>
        /// フレームの値を設定します。
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="off"></param>
        /// <param name="op"></param>
        /// <param name="id"></param>
        public void Set(int frame, float off, PEVmeSingleValueOperatorOpType op = PEVmeSingleValueOperatorOpType.Fix, int id = 0)
        {
            // The float is captured in a closure, so the same value is applied whenever the event
            // fires.
            Set(frame, (state) => off, op, id);
        }

        /// <summary>
        /// フレームの値を設定します。
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="proc"></param>
        /// <param name="op"></param>
        /// <param name="id"></param>
        public void Set(int frame, StateValueProc proc, PEVmeSingleValueOperatorOpType op = PEVmeSingleValueOperatorOpType.Fix, int id = 0)
        {
            // Nothing is applied now. An event is registered for the frame, and the target value
            // and the operand are resolved from the state only when that event runs.
            Event.SetEvent(frame, new PEVmeEvent((state) =>
            {
                // The target is resolved from the event state on each run, not fixed at scheduling
                // time, so the same operator can drive whatever value StateToProc returns.
                var t = StateToProc(state);
                var p = proc(state);
                // op is captured together with proc, so the operation chosen at scheduling time is
                // the one applied later.
                t.Set(p, (OpType)op);
            }), id);
        }

        /// <summary>
        /// 第二優先値に対するフレームの値を設定します。
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="v"></param>
        /// <param name="op"></param>
        /// <param name="id"></param>
        public void SetV(int frame, float v, PEVmeSingleValueOperatorOpType op = PEVmeSingleValueOperatorOpType.Fix, int id = 0)
        {
            SetV(frame, (state) => v, op, id);
        }

        /// <summary>
        /// 第二優先値に対するフレームの値を設定します。
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="proc"></param>
        /// <param name="op"></param>
        /// <param name="id"></param>
        public void SetV(int frame, StateValueProc proc, PEVmeSingleValueOperatorOpType op = PEVmeSingleValueOperatorOpType.Fix, int id = 0)
        {
            Event.SetEvent(frame, new PEVmeEvent((state) =>
            {
                var t = StateToProc(state);
                var p = proc(state);
                t.SetV(p, (OpType)op);
            }), id);
        }

        /// <summary>
        /// 加速度値に対するフレームの値を設定します。
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="a"></param>
        /// <param name="op"></param>
        /// <param name="id"></param>
        public void SetA(int frame, float a, PEVmeSingleValueOperatorOpType op = PEVmeSingleValueOperatorOpType.Fix, int id = 0)
        {
            SetA(frame, (state) => a, op, id);
        }

        /// <summary>
        /// 加速度値に対するフレームの値を設定します。
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="proc"></param>
        /// <param name="op"></param>
        /// <param name="id"></param>
        public void SetA(int frame, StateValueProc proc, PEVmeSingleValueOperatorOpType op = PEVmeSingleValueOperatorOpType.Fix, int id = 0)
        {
            Event.SetEvent(frame, new PEVmeEvent((state) =>
            {
                var t = StateToProc(state);
                var p = proc(state);
                t.SetA(p, (OpType)op);
            }), id);
        }

        /// <summary>
        /// ある区間における値を設定します。
        /// </summary>
        /// <param name="frameSt"></param>
        /// <param name="frameEd"></param>
        /// <param name="off"></param>
        /// <param name="op"></param>
        /// <param name="id"></param>
        public void Set(int frameSt, int frameEd, float off, PEVmeSingleValueOperatorOpType op = PEVmeSingleValueOperatorOpType.Fix, int id = 0)
        {
            // The range includes both ends, so 10 to 12 schedules three frames. If frameSt is
            // greater than frameEd, nothing is scheduled. Each frame gets its own event with the
            // same id.
            for (int i = frameSt; i <= frameEd; i++)
                Set(i, off, op, id);
        }

        /// <summary>
        /// ある区間における値を設定します。
        /// </summary>
        /// <param name="frameSt"></param>
        /// <param name="frameEd"></param>
        /// <param name="proc"></param>
        /// <param name="op"></param>
        /// <param name="id"></param>
        public void Set(int frameSt, int frameEd, StateValueProc proc, PEVmeSingleValueOperatorOpType op = PEVmeSingleValueOperatorOpType.Fix, int id = 0)
        {
            // Frames 5 to 5 schedule one event. An end frame of int.MaxValue would make i
            // overflow, so the loop would never finish.
            for (int i = frameSt; i <= frameEd; i++)
                Set(i, proc, op, id);
        }

        /// <summary>
        /// ある区間における第二優先値追加値を設定します。
        /// </summary>
        /// <param name="frameSt"></param>
        /// <param name="frameEd"></param>
        /// <param name="v"></param>
        /// <param name="op"></param>
        /// <param name="id"></param>
        public void SetV(int frameSt, int frameEd, float v, PEVmeSingleValueOperatorOpType op = PEVmeSingleValueOperatorOpType.Fix, int id = 0)
        {
            for (int i = frameSt; i <= frameEd; i++)
                SetV(i, v, op, id);
        }

        /// <summary>
        /// ある区間における第二優先値追加値を設定します。
        /// </summary>
        /// <param name="frameSt"></param>
        /// <param name="frameEd"></param>
        /// <param name="proc"></param>
        /// <param name="op"></param>
        /// <param name="id"></param>
        public void SetV(int frameSt, int frameEd, StateValueProc proc, PEVmeSingleValueOperatorOpType op = PEVmeSingleValueOperatorOpType.Fix, int id = 0)
        {
            // The same proc is called separately for each frame, so it can return a different
            // value at each frame from the state.
            for (int i = frameSt; i <= frameEd; i++)
                SetV(i, proc, op, id);
        }

        /// <summary>
        /// 加速度値追加値を設定します。
        /// </summary>
        /// <param name="frameSt"></param>
        /// <param name="frameEd"></param>
        /// <param name="a"></param>
        /// <param name="op"></param>
        /// <param name="id"></param>
        public void SetA(int frameSt, int frameEd, float a, PEVmeSingleValueOperatorOpType op = PEVmeSingleValueOperatorOpType.Fix, int id = 0)
        {
            // The range includes both ends, in the same way as the Set overloads.
            for (int i = frameSt; i <= frameEd; i++)
                SetA(i, a, op, id);
        }

        /// <summary>
        /// ある区間における加速度値追加値を設定します。
        /// </summary>
        /// <param name="frameSt"></param>
        /// <param name="frameEd"></param>
        /// <param name="proc"></param>
        /// <param name="op"></param>
        /// <param name="id"></param>
        public void SetA(int frameSt, int frameEd, StateValueProc proc, PEVmeSingleValueOperatorOpType op = PEVmeSingleValueOperatorOpType.Fix, int id = 0)
        {
            for (int i = frameSt; i <= frameEd; i++)
                SetA(i, proc, op, id);
        }
        #endregion

        /// <summary>
        /// イベントリスナー
        /// </summary>
        public IPEVmeFrameEvent Event { get; set; }

        /// <summary>
        /// 状態を値を取得する処理に転換する処理
        /// </summary>
        public Func<IPEVmeEventState, IPEVmeSingleValue> StateToProc { get; set; }

        /// <summary>
        /// 基準値
        /// </summary>
        public IPEVmeSingleValue RefState { get; set; }
    }
}
