/*
 * Schedules position changes for a target resolved from the runtime state. Plain Set calls work
 * one frame at a time. MoveRange and MoveFree write an explicit position on every frame. Move and
 * MoveTo register only two events: one at frameSt stores a per-frame translation matrix in
 * Trans.V, and one at frameEd resets it to identity and writes the final position. Every event
 * goes through Event.SetEvent with the caller's id. Procs run when an event fires, so they see
 * that frame's state.
 */
using System;
using SlimDX;

namespace PEPlugin.Vme
{
    public class PEVmePositionEventOperator : IPEVmePositionEventOperator
    {
        public IPEVmeFrameEvent Event { get; set; }
        public Func<IPEVmeEventState, IPEVmePosition> StateToProc { get; set; }
        public IPEVmePosition RefState { get; set; }

        public PEVmePositionEventOperator(IPEVmeFrameEvent ev, IPEVmePosition rs, Func<IPEVmeEventState, IPEVmePosition> proc)
        {
            Event = ev;
            RefState = rs;
            StateToProc = proc;
        }

        public void Set(int frame, Vector3 pos, OpType op = OpType.SET, int id = 0)
        {
            // The constant overloads wrap the value in a lambda that ignores the state, so all
            // work funnels through the proc-based Set.
            Set(frame, st => pos, op, id);
        }

        public void Set(int frame, StateVectorProc proc, OpType op = OpType.SET, int id = 0)
        {
            Event.SetEvent(frame, new PEVmeEvent(state =>
            {
                var reference = StateToProc(state);
                var val = proc(state);
                // The OpType is cast numerically to PEVmePositionOperatorOpType, so the two enums
                // must agree member by member.
                reference.Set(val, (PEVmePositionOperatorOpType)op);
            }), id);
        }

        
        public void Set(int frameSt, int frameEd, Vector3 pos, OpType op = OpType.SET, int id = 0)
        {
            for (int frame = frameSt; frame <= frameEd; ++frame) Set(frame, pos, op, id);
        }

        public void Set(int frameSt, int frameEd, StateVectorProc proc, OpType op = OpType.SET, int id = 0)
        {
            for (int frame = frameSt; frame <= frameEd; ++frame) Set(frame, proc, op, id);
        }

        public void MoveRange(int frameSt, int frameEd, Vector3 posSt, Vector3 posEd, int id = 0)
        {
            // A span needs at least two frames, so equal or reversed frames schedule nothing; this
            // also keeps frameNum - 1 from being zero.
            if (frameSt >= frameEd) return;

            var frameNum = frameEd - frameSt + 1;

            var poss = new Vector3[frameNum];
            // For frames 10 to 14 with posSt (0,0,0) and posEd (8,0,0): frameNum is 5, so stepVec
            // is (2,0,0) and the positions are 0, 2, 4, 6, 8. Because steps are accumulated, the
            // last entry can differ from posEd by float rounding.
            var stepVec = (posEd - posSt) / (frameNum - 1);
            poss[0] = posSt;
            for (int frame = 1; frame < frameNum; ++frame) poss[frame] = poss[frame - 1] + stepVec;

            for (int frame = 0; frame < frameNum; ++frame) Set(frameSt + frame, poss[frame], OpType.SET, id);
        }

        public void Move(int frameSt, int frameEd, Vector3 posSt, Vector3 posEd, int id = 0)
        {
            Move(frameSt, frameEd, st => posSt, st => posEd, id);
        }

        /// <summary>
        /// Schedules one event at frameSt that sets the position and a per-frame translation
        /// velocity, and one at frameEd that clears the velocity and sets the end position.
        /// Motion in between relies on whatever applies Trans.V on later frames.
        /// </summary>
        public void Move(int frameSt, int frameEd, StateVectorProc procSt, StateVectorProc procEd, int id = 0)
        {
            if (frameSt >= frameEd) return;

            Event.SetEvent(frameSt, new PEVmeEvent(state =>
            {
                // The cast requires StateToProc to return a PEVmePosition instance; any other
                // IPEVmePosition implementation throws InvalidCastException here.
                var reference = (PEVmePosition)StateToProc(state);
                var posSt = procSt(state);
                var posEd = procEd(state);

                reference.P = posSt;

                // The step divides by the frame gap, not the frame count. For frames 0 to 10 and a
                // move of (10,0,0), trans is (1,0,0) per frame.
                var trans = (posEd - posSt) / (frameEd - frameSt);
                reference.Trans.V = Matrix.Translation(trans);
            }), id);

            Event.SetEvent(frameEd, new PEVmeEvent(state =>
            {
                var reference = (PEVmePosition)StateToProc(state);
                reference.Trans.V = Matrix.Identity;
                // procEd runs again here against the end frame's state, so a state-dependent proc
                // can land somewhere other than the target used for the start velocity.
                reference.P = procEd(state);
            }), id);
        }

        public void MoveFree(int frameSt, Vector3[] pos, int id = 0)
        {
            // An empty array schedules nothing; a null array throws at the Length check.
            if (pos.Length <= 0) return;

            var frameNum = pos.Length;
            for (int frame = 0; frame < frameNum; ++frame) Set(frameSt + frame, pos[frame], OpType.SET, id);
        }
        
        public void MoveFree(int frameSt, int frameEd, StateVectorProc proc, int id = 0)
        {
            // Unlike the range Set overloads, a single-frame span (frameSt equal to frameEd) is
            // rejected here.
            if (frameSt >= frameEd) return;

            for (int frame = frameSt; frame <= frameEd; ++frame) Set(frame, proc, OpType.SET, id);
        }

        public void MoveTo(int frameSt, int frameEd, Vector3 pos, int id = 0)
        {
            MoveTo(frameSt, frameEd, st => pos, id);
        }

        public void MoveTo(int frameSt, int frameEd, StateVectorProc proc, int id = 0)
        {
            if (frameSt >= frameEd) return;

            Event.SetEvent(frameSt, new PEVmeEvent(state =>
            {
                var reference = (PEVmePosition)StateToProc(state);
                var pos = proc(state);

                // Unlike Move, the start point is read from reference.P when the frameSt event
                // fires instead of being written. With P at (4,0,0), target (10,0,0) and a gap of
                // 3, trans is (2,0,0).
                var trans = (pos - reference.P) / (frameEd - frameSt);
                reference.Trans.V = Matrix.Translation(trans);
            }), id);

            Event.SetEvent(frameEd, new PEVmeEvent(state =>
            {
                var reference = (PEVmePosition)StateToProc(state);
                reference.Trans.V = Matrix.Identity;
                reference.P = proc(state);
            }), id);
        }
    }
}
