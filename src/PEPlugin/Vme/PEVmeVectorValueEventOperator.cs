/*
 * Schedules writes to a vector-valued target at chosen frames, on the value channel through Set
 * and on the V and A channels through SetV and SetA. SetV and SetA accept either a Vector3 or a
 * Matrix, each as a constant or as a state-dependent proc. Every call registers a PEVmeEvent with
 * Event at the frame and id. StateToProc and the proc are run only when that event fires. Range
 * overloads repeat the single-frame form over an inclusive frame span.
 */
using System;
using SlimDX;

namespace PEPlugin.Vme
{
    public class PEVmeVectorValueEventOperator : IPEVmeVectorValueEventOperator
    {
        public IPEVmeFrameEvent Event { get; set; }
        public Func<IPEVmeEventState, IPEVmeVectorValue> StateToProc { get; set; }

        public IPEVmeVectorValue RefState { get; set; }

        public PEVmeVectorValueEventOperator(IPEVmeFrameEvent ev, IPEVmeVectorValue rs, Func<IPEVmeEventState, IPEVmeVectorValue> proc)
        {
            Event = ev;
            RefState = rs;
            StateToProc = proc;
        }

        public void SetZero(int frame, int id = 0)
        {
            // The value channel is reset with Vector3.Zero, while the V and A helpers below reset
            // with a matrix.
            Set(frame, st => Vector3.Zero, OpType.SET, id);
        }

        public void SetZeroV(int frame, int id = 0)
        {
            // The lambda returns a Matrix, so overload resolution picks the StateMatrixProc form
            // of SetV, and the channel is set to Matrix.Identity rather than to a zero vector.
            SetV(frame, st => Matrix.Identity, OpType.SET, id);
        }

        public void SetZeroA(int frame, int id = 0)
        {
            SetA(frame, st => Matrix.Identity, OpType.SET, id);
        }

        public void Set(int frame, Vector3 trans, OpType op = OpType.SET, int id = 0)
        {
            Set(frame, st => trans, op, id);
        }

        public void Set(int frame, StateVectorProc proc, OpType op = OpType.SET, int id = 0)
        {
            Event.SetEvent(frame, new PEVmeEvent(state =>
            {
                var reference = StateToProc(state);
                var val = proc(state);
                // Unlike the other operators, op is passed straight through with no enum cast, so
                // the target's Set takes OpType directly.
                reference.Set(val, op);
            }), id);
        }

        public void SetV(int frame, Vector3 v, OpType op = OpType.SET, int id = 0)
        { 
            SetV(frame, st => v, op, id);
        }

        public void SetV(int frame, StateVectorProc proc, OpType op = OpType.SET, int id = 0)
        {
            Event.SetEvent(frame, new PEVmeEvent(state =>
            {
                var reference = StateToProc(state);
                var val = proc(state);
                reference.SetV(val, op);
            }), id);
        }

        public void SetV(int frame, Matrix m, OpType op = OpType.SET, int id = 0)
        {
            // A lambda returning Matrix binds to StateMatrixProc, and one returning Vector3 binds
            // to StateVectorProc. The delegate chosen here decides which SetV overload the target
            // receives.
            SetV(frame, st => m, op, id);
        }

        public void SetV(int frame, StateMatrixProc proc, OpType op = OpType.SET, int id = 0)
        {
            Event.SetEvent(frame, new PEVmeEvent(state =>
            {
                var reference = StateToProc(state);
                var val = proc(state);
                // The target's Matrix overload of SetV is called here. It is distinct from the
                // Vector3 overload used by the StateVectorProc form above.
                reference.SetV(val, op);
            }), id);
        }

        public void SetA(int frame, Vector3 a, OpType op = OpType.SET, int id = 0)
        {
            SetA(frame, st => a, op, id);
        }

        public void SetA(int frame, StateVectorProc proc, OpType op = OpType.SET, int id = 0)
        {
            Event.SetEvent(frame, new PEVmeEvent(state =>
            {
                var reference = StateToProc(state);
                var val = proc(state);
                reference.SetA(val, op);
            }), id);
        }

        public void SetA(int frame, Matrix m, OpType op = OpType.SET, int id = 0)
        {
            SetA(frame, st => m, op, id);
        }

        public void SetA(int frame, StateMatrixProc proc, OpType op = OpType.SET, int id = 0)
        {
            // This is the Matrix counterpart of the A channel, mirroring the Matrix SetV path.
            Event.SetEvent(frame, new PEVmeEvent(state =>
            {
                var reference = StateToProc(state);
                var val = proc(state);
                reference.SetA(val, op);
            }), id);
        }



        public void Set(int frameSt, int frameEd, Vector3 val, OpType op = OpType.SET, int id = 0)
        {
            // One event is scheduled per frame in the inclusive span, all under the same id. For
            // frames 3 to 5 that makes three events; reversed bounds schedule none.
            for (int frame = frameSt; frame <= frameEd; ++frame) Set(frame, val, op, id);
        }

        public void Set(int frameSt, int frameEd, StateVectorProc proc, OpType op = OpType.SET, int id = 0)
        {
            for (int frame = frameSt; frame <= frameEd; ++frame) Set(frame, proc, op, id);
        }

        public void SetV(int frameSt, int frameEd, Vector3 v, OpType op = OpType.SET, int id = 0)
        {
            for (int frame = frameSt; frame <= frameEd; ++frame) SetV(frame, v, op, id);
        }

        public void SetV(int frameSt, int frameEd, StateVectorProc proc, OpType op = OpType.SET, int id = 0)
        {
            for (int frame = frameSt; frame <= frameEd; ++frame) SetV(frame, proc, op, id);
        }

        public void SetV(int frameSt, int frameEd, Matrix m, OpType op = OpType.SET, int id = 0)
        {
            for (int frame = frameSt; frame <= frameEd; ++frame) SetV(frame, m, op, id);
        }

        public void SetV(int frameSt, int frameEd, StateMatrixProc proc, OpType op = OpType.SET, int id = 0)
        {
            for (int frame = frameSt; frame <= frameEd; ++frame) SetV(frame, proc, op, id);
        }

        public void SetA(int frameSt, int frameEd, Vector3 a, OpType op = OpType.SET, int id = 0)
        {
            for (int frame = frameSt; frame <= frameEd; ++frame) SetA(frame, a, op, id);
        }

        public void SetA(int frameSt, int frameEd, StateVectorProc proc, OpType op = OpType.SET, int id = 0)
        {
            for (int frame = frameSt; frame <= frameEd; ++frame) SetA(frame, proc, op, id);
        }

        public void SetA(int frameSt, int frameEd, Matrix m, OpType op = OpType.SET, int id = 0)
        {
            for (int frame = frameSt; frame <= frameEd; ++frame) SetA(frame, m, op, id);
        }

        public void SetA(int frameSt, int frameEd, StateMatrixProc proc, OpType op = OpType.SET, int id = 0)
        {
            // The range overloads for the A channel follow the same inclusive per-frame pattern as
            // SetV, one event for each frame.
            for (int frame = frameSt; frame <= frameEd; ++frame) SetA(frame, proc, op, id);
        }
    }
}
