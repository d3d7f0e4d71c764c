/*
 * Interfaces through which a plugin schedules values on a VME element. Each Set takes a frame, the
 * value, how it combines with the current state, and the id under which the event is kept.
 */
using SlimDX;

namespace PEPlugin.Vme
{
    /// <summary>
    /// Registers events that set a vector value of an element at frames.
    /// </summary>
    public interface IPEVmeVectorValueEventOperator
    {
        void Set(int frame, Vector3 trans, OpType op = OpType.SET, int id = 0);
    }

    public interface IPEVmeScalingEventOperator : IPEVmeVectorValueEventOperator
    {
    }

    public interface IPEVmeQuaternionValueEventOperator
    {
        void Set(int frame, Quaternion q, OpType op = OpType.SET, int id = 0);
    }

    public interface IPEVmePositionEventOperator
    {
        void Set(int frame, Vector3 pos, OpType op = OpType.SET, int id = 0);
    }

    public interface IPEVmeDirectionEventOperator
    {
        void Set(int frame, Quaternion q, OpType op = OpType.SET, int id = 0);
    }

    public interface IPEVmeSingleValueEventOperator
    {
        /// <summary>
        /// The single-value operator has its own enum, whose only member, Fix, equals OpType.SET.
        /// </summary>
        void Set(int frame, float off, PEVmeSingleValueOperatorOpType op = PEVmeSingleValueOperatorOpType.Fix, int id = 0);
    }
}
