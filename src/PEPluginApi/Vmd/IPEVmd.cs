using System;
using System.Collections.Generic;

namespace PEPlugin.Vmd
{
    /// <summary>
    /// A VMD motion: key lists, with bones and morphs named through index tables.
    /// </summary>
    public interface IPEVmd
    {
        IList<IPEVmdBoneKey> Bone { get; }

        IList<IPEVmdCameraKey> Camera { get; }

        int GetBoneIndex(string name);

        int GetMorphIndex(string name);
    }

    /// <summary>
    /// What every key has: its frame, by which keys sort.
    /// </summary>
    public interface IPEVmdFrameKey : IComparable<IPEVmdFrameKey>, ICloneable
    {
        int FrameIndex { get; set; }
    }

    public interface IPEVmdBoneKey : IPEVmdFrameKey, IComparable<IPEVmdBoneKey>
    {
        int BoneIndex { get; }

        IPEVector3 Translation { get; }

        IPEQuaternion Rotation { get; }

        IPEVmdIPL IplX { get; }

        IPEVmdIPL IplY { get; }

        IPEVmdIPL IplZ { get; }

        IPEVmdIPL IplR { get; }
    }

    public interface IPEVmdMorphKey : IPEVmdFrameKey, IComparable<IPEVmdMorphKey>
    {
        int MorphIndex { get; }

        float Value { get; }
    }

    public interface IPEVmdCameraKey : IPEVmdFrameKey, IComparable<IPEVmdCameraKey>
    {
        float Distance { get; }

        IPEVector3 Position { get; }

        IPEVector3 Angle { get; set; }

        int FOV { get; }

        bool IsPers { get; }

        IPEVmdIPL IplX { get; }

        IPEVmdIPL IplY { get; }

        IPEVmdIPL IplZ { get; }

        IPEVmdIPL IplR { get; }

        IPEVmdIPL IplD { get; }

        IPEVmdIPL IplFOV { get; }
    }

    public interface IPEVmdLightKey : IPEVmdFrameKey, IComparable<IPEVmdLightKey>
    {
        IPEVector3 Color { get; }

        IPEVector3 Direction { get; }
    }

    public interface IPEVmdSelfShadowKey : IPEVmdFrameKey, IComparable<IPEVmdSelfShadowKey>
    {
        int Mode { get; }

        float Distance { get; }
    }

    /// <summary>
    /// The interpolation curve of a key: a cubic Bezier from (0,0) to (127,127) through the
    /// control points (X1,Y1) and (X2,Y2).
    /// </summary>
    public interface IPEVmdIPL : ICloneable
    {
        int X1 { get; }

        int Y1 { get; }

        int X2 { get; }

        int Y2 { get; }
    }

    /// <summary>
    /// The pose of one bone sampled from a motion.
    /// </summary>
    public interface IPEVmdBonePoseState
    {
    }
}
