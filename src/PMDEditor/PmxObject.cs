namespace PMDEditor
{
    /// <summary>
    /// PMXにて使用されるオブジェクト
    /// </summary>
    public enum PmxObject
    {
        /// <summary>無し</summary>
        None,
        /// <summary>PMX</summary>
        Pmx,
        /// <summary>ヘッダ部</summary>
        Header,
        /// <summary>モデル情報</summary>
        ModelInfo,
        /// <summary>頂点</summary>
        Vertex,
        /// <summary>面</summary>
        Face,
        /// <summary>材質</summary>
        Material,
        /// <summary>テクスチャ</summary>
        TexTable,
        /// <summary>ボーン</summary>
        Bone,
        /// <summary>IK</summary>
        IK,
        /// <summary>IKリンク</summary>
        IKLink,
        /// <summary>モーフ</summary>
        Morph,
        /// <summary>基本モーフ</summary>
        BaseMorph,
        /// <summary>頂点モーフ</summary>
        VertexMorph,
        /// <summary>UVモーフ</summary>
        UVMorph,
        /// <summary>ボーンモーフ</summary>
        BoneMorph,
        /// <summary>マテリアルモーフ</summary>
        MaterialMorph,
        /// <summary>グループモーフ</summary>
        GroupMorph,
        /// <summary>表示枠</summary>
        Node,
        /// <summary>表示枠内の要素</summary>
        NodeElement,
        /// <summary>剛体</summary>
        Body,
        /// <summary>Joint</summary>
        Joint,
    }
}
