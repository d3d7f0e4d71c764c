namespace PEPlugin.Pmd
{
    /// <summary>
    /// The PMD bone kind. Values are those of PMDEditor.PMD_Bone.KindType of the same meaning
    /// (IK 2, under IK 4, under rotation 5, IK target 6, twist 8, rotation ratio 9), so a kind
    /// converts to and from it by a cast. Several names stand for one kind: rotation ratio bones
    /// hold the followed bone in To and the ratio in IKParent. KneeConnected and TwistDisable are
    /// never produced from a PMD kind.
    /// </summary>
    public enum BoneKind
    {
        IK = 2,
        IKEffected = 4,
        KneeMoving = 4,
        Appendant = 5,
        KnockedByIK = 6,
        TwistEnable = 8,
        Sync = 9,
        IK2Pair = 9,
        回転付与 = 9,
        SomethingFollow = 9,
        KneeConnected = 10,
        TwistDisable = 11,
    }

    /// <summary>
    /// The physics mode of a rigid body; values are those of PMDEditor.PmxBody.ModeType.
    /// </summary>
    public enum BodyMode
    {
    }

    /// <summary>
    /// The shape of a rigid body; values are those of PMDEditor.PmxBody.BoxKind.
    /// </summary>
    public enum BodyBoxKind
    {
    }

    /// <summary>
    /// The panel of a PMD expression, the PMD skin category as a number.
    /// </summary>
    public enum ExpressionCategory
    {
    }

    /// <summary>
    /// What PEPmd.UpdatePmx writes back to the model.
    /// </summary>
    public enum UpdateObject
    {
        None,
        All,
        ModelInfo,
        Vertex,
        Face,
        Material,
        Toon,
        Bone,
        Ik,
        Expression,
        FrameExpression,
        FrameBone,
        Body,
        Joint,
    }
}
