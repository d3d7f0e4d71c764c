/*
 * Schedules scale changes on frame events. Each SetGS overload registers, under an id, an action
 * that maps the event state to its scale target through the base class's StateToProc, computes a
 * vector and applies it with the chosen operation. Fixed vectors are wrapped as delegates, and the
 * range overloads register one event per frame.
 */
using System;

namespace PEPlugin.Vme
{
    /// <summary>
    /// スケール(拡縮)情報を操作する機能を提供します.
    /// </summary>
    public class PEVmeScalingEventOperator : PEVmeVectorValueEventOperator, IPEVmeScalingEventOperator
    {
        //========================================================================================

        public PEVmeScalingEventOperator( IPEVmeFrameEvent ev, IPEVmeScale rs, Func<IPEVmeEventState, IPEVmeScale> proc )
            : base( ev, rs, proc )
        {
        }

        //========================================================================================

        #region IPEVmeScalingEventOperator メンバ

        /// <summary>
        /// 設定する値を周期毎に固定値で設定します.
        /// </summary>
        /// <param name="scale">設定する値</param>
        /// <param name="op">設定の仕方</param>
        /// <param name="id">[通常0を使用]スケールを設定する対象にアクセスするときのIDを指定</param>
        public void SetGS( int frame, SlimDX.Vector3 scale, OpType op = 0, int id = 0 )
        {
            // The constant is captured in a delegate that ignores the state, so the single-frame
            // overloads all end up in the delegate form.
            SetGS( frame, ( state ) => scale, op, id );
        }
        /// <summary>
        /// 設定する値を周期毎に指定デリゲートから求めて設定します.
        /// </summary>
        /// <param name="proc">設定する値を取得するときに呼ばれるデリゲート</param>
        /// <param name="op">設定の仕方</param>
        /// <param name="id">[通常0を使用]スケールを設定する対象にアクセスするときのIDを指定</param>
        public void SetGS( int frame, StateVectorProc proc, OpType op = 0, int id = 0 )
        {
            // Nothing is applied now; the lambda runs when the event for this frame and id fires,
            // so proc sees the state at that time.
            Event.SetEvent( frame, ( state ) =>
            {
                var scale = (IPEVmeScale)this.StateToProc( state );
                var vec = proc( state );
                // OpType is cast to the scaling-specific operation type.
                scale.SetGS( vec, (PEVmeScalingOperatorOpType)op );
            }, id );
        }


        /// <summary>
        /// 設定する値を周期毎に固定値で指定周期の間連続して設定します.
        /// </summary>
        /// <param name="scale">設定する値</param>
        /// <param name="op">設定の仕方</param>
        /// <param name="id">[通常0を使用]スケールを設定する対象にアクセスするときのIDを指定</param>
        public void SetGS( int frameSt, int frameEd, SlimDX.Vector3 scale, OpType op = 0, int id = 0 )
        {
            // Both ends are inclusive: 5 to 7 registers three events, and a frameSt greater than
            // frameEd registers none.
            for( int i = frameSt; i <= frameEd; i++ )
            {
                SetGS( i, scale, op, id );
            }
        }
        /// <summary>
        /// 設定する値を周期毎に指定デリゲートから求めて指定周期の間連続して設定します.
        /// </summary>
        /// <param name="proc">設定する値を取得するときに呼ばれるデリゲート</param>
        /// <param name="op">設定の仕方</param>
        /// <param name="id">[通常0を使用]スケールを設定する対象にアクセスするときのIDを指定</param>
        public void SetGS( int frameSt, int frameEd, StateVectorProc proc, OpType op = 0, int id = 0 )
        {
            // Each frame gets its own registration of the same proc, which is called separately
            // with that frame's state.
            for( int i = frameSt; i <= frameEd; i++ )
            {
                SetGS( i, proc, op, id );
            }
        }

        #endregion

        //========================================================================================
    }
}
