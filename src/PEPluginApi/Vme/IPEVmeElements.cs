using System;

namespace PEPlugin.Vme
{
    public interface IPEVmeBone : IPEVmeEventElement
    {
        IPEVmeBoneState BS { get; }

        IPEVmeVectorValueEventOperator T { get; }

        IPEVmeQuaternionValueEventOperator R { get; }

        IPEVmeScalingEventOperator S { get; }
    }

    /// <summary>
    /// The state of a bone (and of a camera point): translation, rotation, position, scale.
    /// </summary>
    public interface IPEVmeBoneState
    {
        IPEVmeVectorValue T { get; }

        IPEVmeQuaternionValue R { get; }

        IPEVmePosition P { get; }

        IPEVmeScale S { get; }
    }

    /// <summary>
    /// A morph, or the camera's field of view: one value.
    /// </summary>
    public interface IPEVmeSingleValueElement : IPEVmeEventElement
    {
        IPEVmeSingleValueState VS { get; }

        IPEVmeSingleValueEventOperator V { get; }
    }

    public interface IPEVmeSingleValueState : ICloneable
    {
        IPEVmeSingleValue V { get; }
    }

    /// <summary>
    /// The camera: position, target, up vector and field of view.
    /// </summary>
    public interface IPEVmeCamera
    {
        IPEVmeCameraPosition Pos { get; }

        IPEVmeCameraPosition Tgt { get; }

        IPEVmeCameraPosition Up { get; }

        IPEVmeSingleValueElement FOV { get; }

        bool Enable { get; }
    }

    /// <summary>
    /// One point of the camera, moved like a bone.
    /// </summary>
    public interface IPEVmeCameraPosition : IPEVmeEventElement
    {
        IPEVmeBoneState CS { get; }

        IPEVmePositionEventOperator P { get; }
    }

    /// <summary>
    /// The light: colour and direction.
    /// </summary>
    public interface IPEVmeLight
    {
        IPEVmeLightState LS { get; }

        IPEVmeVectorValueEventOperator C { get; }

        IPEVmeVectorValueEventOperator D { get; }
    }

    public interface IPEVmeLightState : ICloneable
    {
        IPEVmeVectorValue C { get; }

        IPEVmeVectorValue D { get; }
    }

    /// <summary>
    /// Elements gathered to be given events together.
    /// </summary>
    public interface IPEVmeGroup
    {
    }

    public interface IPEVmeGroupBone : IPEVmeGroup
    {
    }

    public interface IPEVmeGroupMorph : IPEVmeGroup
    {
    }

    /// <summary>
    /// A path through points, for positions and directions along it.
    /// </summary>
    public interface IPEVmePath
    {
    }
}
