/*
 * Schedules writes to a quaternion-valued target at chosen frames. Three channels can be written:
 * the value through Set, and the V and A channels through SetV and SetA. Each call registers a
 * PEVmeEvent with Event under a frame and id. When the event fires, StateToProc resolves the
 * target from the state and the proc computes the quaternion. Constant overloads wrap their value
 * in a state-ignoring lambda.
 */
using System;
using SlimDX;

namespace PEPlugin.Vme
{
    public class PEVmeQuaternionValueEventOperator : IPEVmeQuaternionValueEventOperator
    {
        public IPEVmeFrameEvent Event { get; set; }
        public Func<IPEVmeEventState, IPEVmeQuaternionValue> StateToProc { get; set; }

        public IPEVmeQuaternionValue RefState { get; set; }

        public PEVmeQuaternionValueEventOperator(IPEVmeFrameEvent ev, IPEVmeQuaternionValue rs, Func<IPEVmeEventState, IPEVmeQuaternionValue> proc)
        {
            Event = ev;
            RefState = rs;
            StateToProc = proc;
        }

        /// <summary>
        /// Quaternion.Identity is the no-rotation quaternion, so the zero helpers reset a channel
        /// with a plain SET rather than an arithmetic zero.
        /// </summary>
        public void SetZero(int frame, int id = 0)
        {
            Set(frame, st => Quaternion.Identity, OpType.SET, id);
        }

        public void SetZeroV(int frame, int id = 0)
        {
            SetV(frame, st => Quaternion.Identity, OpType.SET, id);
        }

        public void SetZeroA(int frame, int id = 0)
        {
            SetA(frame, st => Quaternion.Identity, OpType.SET, id);
        }

        public void Set(int frame, Quaternion q, OpType op = OpType.SET, int id = 0)
        {
            Set(frame, st => q, op, id);
        }

        public void Set(int frame, StateQuaternionProc proc, OpType op = OpType.SET, int id = 0)
        {
            Event.SetEvent(frame, new PEVmeEvent(state =>
            {
                var reference = StateToProc(state);
                var val = proc(state);
                // The OpType is converted by its integer value into
                // PEVmeQuaternionValueOperatorOpType, so matching members must share values.
                reference.Set(val, (PEVmeQuaternionValueOperatorOpType)op);
            }), id);
        }

        public void SetV(int frame, Quaternion q, OpType op = OpType.SET, int id = 0)
        {
            SetV(frame, st => q, op, id);
        }

        /// <summary>
        /// Same scheduling as Set, but the result is passed to the target's SetV. That keeps the
        /// channel choice fixed when the event is built.
        /// </summary>
        public void SetV(int frame, StateQuaternionProc proc, OpType op = OpType.SET, int id = 0)
        {
            Event.SetEvent(frame, new PEVmeEvent(state =>
            {
                var reference = StateToProc(state);
                var val = proc(state);
                reference.SetV(val, (PEVmeQuaternionValueOperatorOpType)op);
            }), id);
        }

        public void SetA(int frame, Quaternion q, OpType op = OpType.SET, int id = 0)
        {
            SetA(frame, st => q, op, id);
        }

        public void SetA(int frame, StateQuaternionProc proc, OpType op = OpType.SET, int id = 0)
        {
            // The proc is called only when the event fires, so a state-dependent rotation reflects
            // that frame's state and not the state at scheduling time.
            Event.SetEvent(frame, new PEVmeEvent(state =>
            {
                var reference = StateToProc(state);
                var val = proc(state);
                reference.SetA(val, (PEVmeQuaternionValueOperatorOpType)op);
            }), id);
        }


        /// <summary>
        /// Range overloads schedule one event per frame, frameSt to frameEd inclusive, all with the
        /// same id. When frameSt is greater than frameEd, nothing is scheduled.
        /// </summary>
        public void Set(int frameSt, int frameEd, Quaternion q, OpType op = OpType.SET, int id = 0)
        {
            for (int frame = frameSt; frame <= frameEd; ++frame) Set(frame, q, op, id);
        }

        public void Set(int frameSt, int frameEd, StateQuaternionProc proc, OpType op = OpType.SET, int id = 0)
        {
            for (int frame = frameSt; frame <= frameEd; ++frame) Set(frame, proc, op, id);
        }

        public void SetV(int frameSt, int frameEd, Quaternion q, OpType op = OpType.SET, int id = 0)
        {
            for (int frame = frameSt; frame <= frameEd; ++frame) SetV(frame, q, op, id);
        }

        public void SetV(int frameSt, int frameEd, StateQuaternionProc proc, OpType op = OpType.SET, int id = 0)
        {
            for (int frame = frameSt; frame <= frameEd; ++frame) SetV(frame, proc, op, id);
        }

        public void SetA(int frameSt, int frameEd, Quaternion q, OpType op = OpType.SET, int id = 0)
        {
            for (int frame = frameSt; frame <= frameEd; ++frame) SetA(frame, q, op, id);
        }

        public void SetA(int frameSt, int frameEd, StateQuaternionProc proc, OpType op = OpType.SET, int id = 0)
        {
            for (int frame = frameSt; frame <= frameEd; ++frame) SetA(frame, proc, op, id);
        }
    }
}
