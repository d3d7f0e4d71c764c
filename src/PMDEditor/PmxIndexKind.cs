/*
 * Eleven kinds, from Vertex through Joint, including the IKLink, MorphOffset and NodeElement
 * sublists.
 */
namespace PMDEditor
{
    /// <summary>
    /// インデックス番号の種別(Bytes計算にて使用)
    /// </summary>
    public enum PmxIndexKind
    {
        Vertex,
        Face,
        Material,
        Bone,
        IKLink,
        Morph,
        MorphOffset,
        Node,
        NodeElement,
        Body,
        Joint,
    }
}
