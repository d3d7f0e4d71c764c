/*
 * Schedules writes to a rotation (direction) target at chosen frames. Each call wraps its work in
 * a PEVmeEvent and registers it with Event under the given frame and id. When the event runs,
 * StateToProc picks the target from the runtime state, and the quaternion is computed at that
 * moment. Range overloads repeat the single-frame call for each frame from frameSt to frameEd
 * inclusive.
 */
using System;
using SlimDX;


namespace PEPlugin.Vme
{
    public class PEVmeDirectionEventOperator : IPEVmeDirectionEventOperator
    {
        public IPEVmeFrameEvent Event { get; set; }
        public Func<IPEVmeEventState, IPEVmeDirection> StateToProc { get; set; }
        public IPEVmeDirection RefState { get; set; }

        public PEVmeDirectionEventOperator(IPEVmeFrameEvent ev, IPEVmeDirection rs, Func<IPEVmeEventState, IPEVmeDirection> proc)
        {
            Event = ev;
            RefState = rs;
            StateToProc = proc;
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
                // The cast to PEVmeDirectionOperatorOpType matches by underlying integer value, so
                // OpType members must have the same values as their counterparts.
                reference.Set(val, (PEVmeDirectionOperatorOpType)op);
            }), id);
        }

        public void Set(int frameSt, int frameEd, Quaternion q, OpType op = OpType.SET, int id = 0)
        {
            for (int frame = frameSt; frame <= frameEd; ++frame) Set(frame, q, op, id);
        }

        public void Set(int frameSt, int frameEd, StateQuaternionProc proc, OpType op = OpType.SET, int id = 0)
        {
            for (int frame = frameSt; frame <= frameEd; ++frame) Set(frame, proc, op, id);
        }
    }
}
