using System;
using SlimDX;

namespace PEPlugin.Vme
{
    /// <summary>
    /// A value of type T (float, Vector3) with velocity and acceleration.
    /// </summary>
    public interface IPEVmePrimaryValue<T>
    {
    }

    /// <summary>
    /// A value with velocity and acceleration.
    /// </summary>
    public interface IPEVmeSingleValue
    {
        float PV { get; }

        void Set(float v, OpType op = OpType.Overwrite);

        void SetV(float v, OpType op = OpType.Overwrite);

        void SetA(float v, OpType op = OpType.Overwrite);
    }

    public interface IPEVmeSingleValueOperator
    {
    }

    /// <summary>
    /// A vector with velocity and acceleration, these as matrices.
    /// </summary>
    public interface IPEVmeVectorValue
    {
        Vector3 PV { get; set; }

        Matrix V { set; }

        void Set(Vector3 v, OpType op = OpType.Overwrite);

        void SetV(Vector3 v, OpType op = OpType.Overwrite);

        void SetV(Matrix m, OpType op = OpType.Overwrite);

        void SetA(Vector3 v, OpType op = OpType.Overwrite);

        void SetA(Matrix m, OpType op = OpType.Overwrite);
    }

    public interface IPEVmeVectorValueOperator
    {
    }

    /// <summary>
    /// A rotation with angular velocity and acceleration.
    /// </summary>
    public interface IPEVmeQuaternionValue : ICloneable
    {
        Quaternion PV { get; set; }

        void Set(Quaternion q, PEVmeQuaternionValueOperatorOpType op = PEVmeQuaternionValueOperatorOpType.Fix);

        void SetV(Quaternion q, PEVmeQuaternionValueOperatorOpType op = PEVmeQuaternionValueOperatorOpType.Fix);

        void SetA(Quaternion q, PEVmeQuaternionValueOperatorOpType op = PEVmeQuaternionValueOperatorOpType.Fix);
    }

    public interface IPEVmeQuaternionValueOperator
    {
    }

    /// <summary>
    /// A position, reached through the translation from the initial position IP.
    /// </summary>
    public interface IPEVmePosition : ICloneable
    {
        Vector3 PV { get; }

        Vector3 IP { get; }

        void Set(Vector3 p, PEVmePositionOperatorOpType op = PEVmePositionOperatorOpType.Fix);
    }

    public interface IPEVmePositionOperator
    {
    }

    /// <summary>
    /// A direction, reached through the rotation.
    /// </summary>
    public interface IPEVmeDirection : ICloneable
    {
        void Set(Quaternion q, PEVmeDirectionOperatorOpType op = PEVmeDirectionOperatorOpType.Fix);
    }

    public interface IPEVmeDirectionOperator
    {
    }

    /// <summary>
    /// A scale vector.
    /// </summary>
    public interface IPEVmeScale : IPEVmeVectorValue
    {
        void SetGS(Vector3 v, PEVmeScalingOperatorOpType op = PEVmeScalingOperatorOpType.Fix);
    }

    public interface IPEVmeScalingOperator
    {
    }
}
