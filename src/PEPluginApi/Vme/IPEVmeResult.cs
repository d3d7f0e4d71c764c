/*
 * A read-only view of a computed VME. The Enable flags and counts describe what it holds, the name
 * arrays list its bones and morphs, and the Get methods return the state at a given frame.
 */
using System;
using SlimDX;

namespace PEPlugin.Vme
{
    /// <summary>
    /// The result of running a VME: per frame, the state of each bone and morph, the camera and
    /// the light.
    /// </summary>
    public interface IPEVmeResult
    {
        bool EnableBone { get; }

        bool EnableMorph { get; }

        bool EnableCamera { get; }

        bool EnableLight { get; }

        int BoneCount { get; }

        int MorphCount { get; }

        string[] GetBoneNames();

        string[] GetMorphNames();

        int StartFrame { get; }

        int FrameCount { get; }

        /// <summary>
        /// Bones and morphs are addressed by frame and index, while the camera and the light are
        /// addressed by frame alone.
        /// </summary>
        IPEVmeBoneResult GetBoneResult(int frame, int boneIndex);

        IPEVmeMorphResult GetMorphResult(int frame, int morphIndex);

        IPEVmeCameraResult GetCameraResult(int frame);

        IPEVmeLightResult GetLightResult(int frame);
    }

    public interface IPEVmeBoneResult : ICloneable
    {
        Vector3 T { get; }

        Quaternion R { get; }

        Vector3 S { get; }
    }

    public interface IPEVmeMorphResult : ICloneable
    {
        float V { get; }
    }

    public interface IPEVmeCameraResult : ICloneable
    {
        Vector3 Pos { get; }

        Vector3 Tgt { get; }

        Vector3 Up { get; }

        /// <summary>
        /// A float here, whereas a VMD camera key stores its FOV as an int.
        /// </summary>
        float FOV { get; }
    }

    public interface IPEVmeLightResult : ICloneable
    {
        Vector3 C { get; }

        Vector3 D { get; }
    }
}
