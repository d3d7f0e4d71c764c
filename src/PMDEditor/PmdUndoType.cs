namespace PMDEditor
{
    /// <summary>
    /// Undo対象のデータ
    /// </summary>
    public enum PmdUndoType
    {
        /// <summary>未定</summary>
        Null,
        /// <summary>全て</summary>
        All,

        /// <summary>ヘッダ部</summary>
        Header,

        /// <summary>モデル情報</summary>
        ModelInfo,

        /// <summary>頂点</summary>
        Vertex,
        /// <summary>頂点の座標情報(座標を"v"で抽出)</summary>
        Vertexs,
        /// <summary>頂点リスト</summary>
        VertexList,

        /// <summary>面</summary>
        Face,
        /// <summary>面のリスト</summary>
        FaceList,
        /// <summary>面のリストのパーツ(PmxFace以外で使用する)</summary>
        FacePart,

        /// <summary>材質</summary>
        Material,
        /// <summary>材質リスト</summary>
        MaterialList,

        /// <summary>ボーン</summary>
        Bone,
        /// <summary>ボーンリスト</summary>
        BoneList,

        /// <summary>IK</summary>
        IK,

        /// <summary>モーフ</summary>
        Morph,
        /// <summary>モーフリスト</summary>
        MorphList,
        /// <summary>表情リスト</summary>
        ExpList,

        /// <summary>表示枠</summary>
        Node,
        /// <summary>表示枠リスト</summary>
        NodeList,

        /// <summary>剛体</summary>
        Body,
        /// <summary>剛体リスト</summary>
        BodyList,

        /// <summary>Joint</summary>
        Joint,
        /// <summary>Jointリスト</summary>
        JointList,

        /// <summary>材質番号再設定用</summary>
        RemapMaterial,

        /// <summary>ボーン番号再設定用</summary>
        RemapBone,

        /// <summary>モーフ番号再設定用</summary>
        RemapMorph,

        /// <summary>剛体番号再設定用</summary>
        RemapBody,

        /// <summary>関係性のあるグループ</summary>
        Group,

        /// <summary>ユーザコード・リスト操作はGroupを使用</summary>
        User,
    }
}
