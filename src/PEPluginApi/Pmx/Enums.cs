namespace PEPlugin.Pmx
{
    /// <summary>
    /// The kind of a morph, numbered as in the PMX file (group 0 to material 8), as is
    /// PMDEditor.PmxMorph.OffsetKind.
    /// </summary>
    public enum MorphKind
    {
        Group,
        Vertex,
        Bone,
        UV,
        UVA1,
        UVA2,
        UVA3,
        UVA4,
        Material,
    }

    /// <summary>
    /// The kind of a joint; values are those of PMDEditor.PmxJoint.Kind.
    /// </summary>
    public enum JointKind
    {
    }

    /// <summary>
    /// How a material's sphere map is applied; values are those of
    /// PMDEditor.PmxMaterial.SphereModeType.
    /// </summary>
    public enum SphereType
    {
    }

    /// <summary>
    /// What PXPmx.ConvertToBase and Normalize work on.
    /// </summary>
    public enum PmxUpdateObject
    {
        None,
        All,
        Vertex,
        Faces,
        Material,
        Bone,
        Morph,
        Body,
        Joint,
    }
}
