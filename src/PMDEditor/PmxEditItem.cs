namespace PMDEditor
{
    /// <summary>
    /// 編集項目
    /// </summary>
    public enum PmxEditItem
    {
        /// <summary>無効</summary>
        None,

        /// <summary>ヘッダ部</summary>
        Header,
        /// <summary>バージョン</summary>
        Header_Ver,
        /// <summary>エンコード</summary>
        Header_Enc,
        /// <summary>追加UVの数</summary>
        Header_UVACount,

        /// <summary>モデル情報</summary>
        ModelInfo,
        /// <summary>モデルの名称</summary>
        ModelInfo_Name,
        /// <summary>モデルの名称(英)</summary>
        ModelInfo_NameE,
        /// <summary>モデルのコメント</summary>
        ModelInfo_Comment,
        /// <summary>モデルのコメント(英)</summary>
        ModelInfo_CommentE,

        /// <summary>頂点</summary>
        Vertex,
        /// <summary>頂点の座標情報</summary>
        Vertex_Position,
        /// <summary>頂点の座標情報X</summary>
        Vertex_Position_X,
        /// <summary>頂点の座標情報Y</summary>
        Vertex_Position_Y,
        /// <summary>頂点の座標情報Z</summary>
        Vertex_Position_Z,

        /// <summary>頂点の法線情報</summary>
        Vertex_Normal,
        /// <summary>頂点の法線情報X</summary>
        Vertex_Normal_X,
        /// <summary>頂点の法線情報Y</summary>
        Vertex_Normal_Y,
        /// <summary>頂点の法線情報Z</summary>
        Vertex_Normal_Z,

        /// <summary>頂点のUV情報</summary>
        Vertex_UV,
        /// <summary>頂点のUV情報X</summary>
        Vertex_UV_X,
        /// <summary>頂点のUV情報Y</summary>
        Vertex_UV_Y,

        /// <summary>頂点の追加UV情報</summary>
        Vertex_UVA,
        
        /// <summary>頂点の追加UV情報1</summary>
        Vertex_UVA1,
        /// <summary>頂点の追加UV情報1-x</summary>
        Vertex_UVA1_X,
        /// <summary>頂点の追加UV情報1-y</summary>
        Vertex_UVA1_Y,
        /// <summary>頂点の追加UV情報1-z</summary>
        Vertex_UVA1_Z,
        /// <summary>頂点の追加UV情報1-w</summary>
        Vertex_UVA1_W,

        /// <summary>頂点の追加UV情報2</summary>
        Vertex_UVA2,
        /// <summary>頂点の追加UV情報2-x</summary>
        Vertex_UVA2_X,
        /// <summary>頂点の追加UV情報2-y</summary>
        Vertex_UVA2_Y,
        /// <summary>頂点の追加UV情報2-z</summary>
        Vertex_UVA2_Z,
        /// <summary>頂点の追加UV情報2-w</summary>
        Vertex_UVA2_W,

        /// <summary>頂点の追加UV情報3</summary>
        Vertex_UVA3,
        /// <summary>頂点の追加UV情報3-x</summary>
        Vertex_UVA3_X,
        /// <summary>頂点の追加UV情報3-y</summary>
        Vertex_UVA3_Y,
        /// <summary>頂点の追加UV情報3-z</summary>
        Vertex_UVA3_Z,
        /// <summary>頂点の追加UV情報3-w</summary>
        Vertex_UVA3_W,

        /// <summary>頂点の追加UV情報4</summary>
        Vertex_UVA4,
        /// <summary>頂点の追加UV情報4-x</summary>
        Vertex_UVA4_X,
        /// <summary>頂点の追加UV情報4-y</summary>
        Vertex_UVA4_Y,
        /// <summary>頂点の追加UV情報4-z</summary>
        Vertex_UVA4_Z,
        /// <summary>頂点の追加UV情報4-w</summary>
        Vertex_UVA4_W,

        /// <summary>ウエイト変形方式</summary>
        Vertex_DeformType,
        /// <summary> ウエイト</summary>
        Vertex_Weight,
        /// <summary>ウエイト0</summary>
        Vertex_Weight0,
        /// <summary>ウエイト0-ボーン</summary>
        Vertex_Weight0_Bone,
        /// <summary>ウエイト0-値</summary>
        Vertex_Weight0_Value,

        /// <summary>ウエイト1</summary>
        Vertex_Weight1,
        /// <summary>ウエイト1-ボーン</summary>
        Vertex_Weight1_Bone,
        /// <summary>ウエイト1-値</summary>
        Vertex_Weight1_Value,

        /// <summary>ウエイト2</summary>
        Vertex_Weight2,
        /// <summary>ウエイト2-ボーン</summary>
        Vertex_Weight2_Bone,
        /// <summary>ウエイト2-値</summary>
        Vertex_Weight2_Value,

        /// <summary>ウエイト3</summary>
        Vertex_Weight3,
        /// <summary>ウエイト3-ボーン</summary>
        Vertex_Weight3_Bone,
        /// <summary>ウエイト3-値</summary>
        Vertex_Weight3_Value,

        /// <summary>エッジ倍率</summary>
        Vertex_EdgeScale,
        /// <summary>SDEF-C</summary>
        Vertex_SDEF_C,
        /// <summary>SDEF-C-X</summary>
        Vertex_SDEF_C_X,
        /// <summary>SDEF-C-Y</summary>
        Vertex_SDEF_C_Y,
        /// <summary>SDEF-C-Z</summary>
        Vertex_SDEF_C_Z,
        /// <summary>SDEF-R0</summary>
        Vertex_SDEF_R0,
        /// <summary>SDEF-R0-X</summary>
        Vertex_SDEF_R0_X,
        /// <summary>SDEF-R0-Y</summary>
        Vertex_SDEF_R0_Y,
        /// <summary>SDEF-R0-Z</summary>
        Vertex_SDEF_R0_Z,
        /// <summary>SDEF-R1</summary>
        Vertex_SDEF_R1,
        /// <summary>SDEF-R1-X</summary>
        Vertex_SDEF_R1_X,
        /// <summary>SDEF-R1-Y</summary>
        Vertex_SDEF_R1_Y,
        /// <summary>SDEF-R1-Z</summary>
        Vertex_SDEF_R1_Z,

        /// <summary>面</summary>
        Face,
        /// <summary>面の頂点情報</summary>
        Face_V0,
        /// <summary>面の頂点情報</summary>
        Face_V1,
        /// <summary>面の頂点情報</summary>
        Face_V2,

        /// <summary>材質情報</summary>
        Material,
        /// <summary>材質の名称</summary>
        Material_Name,
        /// <summary>材質の名称(英)</summary>
        Material_NameE,

        /// <summary>材質-拡散色(Diffuse)</summary>
        Material_Diffuse,
        /// <summary>材質-拡散色(Diffuse)-R</summary>
        Material_Diffuse_R,
        /// <summary>材質-拡散色(Diffuse)-G</summary>
        Material_Diffuse_G,
        /// <summary>材質-拡散色(Diffuse)-B</summary>
        Material_Diffuse_B,
        /// <summary>材質-拡散色(Diffuse)-A</summary>
        Material_Diffuse_A,

        /// <summary>材質-反射色(Specular)</summary>
        Material_Specular,
        /// <summary>材質-反射色(Specular)-R</summary>
        Material_Specular_R,
        /// <summary>材質-反射色(Specular)-G</summary>
        Material_Specular_G,
        /// <summary>材質-反射色(Specular)-B</summary>
        Material_Specular_B,

        /// <summary>材質-反射色の強さ(Specular)</summary>
        Material_Specular_Power,

        /// <summary>材質-環境色(Ambient)</summary>
        Material_Ambient,
        /// <summary>材質-環境色(Ambient)-R</summary>
        Material_Ambient_R,
        /// <summary>材質-環境色(Ambient)-G</summary>
        Material_Ambient_G,
        /// <summary>材質-環境色(Ambient)-B</summary>
        Material_Ambient_B,

        /// <summary>材質-ライティングにおける拡散色の影響度(DiffuseFactor)</summary>
        Material_DiffuseAmbient,

        /// <summary>材質-描画フラグ(DrawBoth)</summary>
        Material_Flags_DrawBoth,
        /// <summary>材質-描画フラグ(Shadow)</summary>
        Material_Flags_Shadow,
        /// <summary>材質-描画フラグ(SelfShadowMap)</summary>
        Material_Flags_SelfShadowMap,
        /// <summary>材質-描画フラグ(SelfShadow)</summary>
        Material_Flags_SelfShadow,
        /// <summary>材質-描画フラグ(Edge)</summary>
        Material_Flags_Edge,

        /// <summary>材質-エッジサイズ</summary>
        Material_EdgeSize,
        /// <summary>材質-エッジの色</summary>
        Material_EdgeColor,
        /// <summary>材質-エッジの色-R</summary>
        Material_EdgeColor_R,
        /// <summary>材質-エッジの色-G</summary>
        Material_EdgeColor_G,
        /// <summary>材質-エッジの色-B</summary>
        Material_EdgeColor_B,
        /// <summary>材質-エッジの色-A</summary>
        Material_EdgeColor_A,

        /// <summary>材質-対象となる面のカウント</summary>
        Material_FaceCount,

        /// <summary>材質-通常テクスチャ番号</summary>
        Material_Tex,

        /// <summary>材質-スフィアテクスチャ番号</summary>
        Material_Sphere,
        /// <summary>材質-スフィアモード</summary>
        Material_SphereMode,
        /// <summary>材質-Toon</summary>
        Material_Toon,

        /// <summary>材質-メモ</summary>
        Material_Memo,
        
        /// <summary>ボーン情報</summary>
        Bone,
        /// <summary>ボーンの名称</summary>
        Bone_Name,
        /// <summary>ボーンの名称(英)</summary>
        Bone_NameE,

        /// <summary>ボーン-接続方法</summary>
        Bone_Flags_ToBone,
        /// <summary>ボーン-回転可否</summary>
        Bone_Flags_Rotation,
        /// <summary>ボーン-移動可否</summary>
        Bone_Flags_Translation,
        /// <summary>ボーン-表示</summary>
        Bone_Flags_Visible,
        /// <summary>ボーン-操作による影響の可否</summary>
        Bone_Flags_Enable,
        /// <summary>ボーン-IKフラグ</summary>
        Bone_Flags_IK,
        /// <summary>ボーン-付与方法(回転)</summary>
        Bone_Flags_AppendRotation,
        /// <summary>ボーン-付与方法(移動)</summary>
        Bone_Flags_AppendTranslation,
        /// <summary>ボーン-軸固定</summary>
        Bone_Flags_FixAxis,
        /// <summary>ボーン-Local軸</summary>
        Bone_Flags_LocalFrame,
        /// <summary>ボーン-物理後(0:Physics, 1:Deform)</summary>
        Bone_Flags_AfterPhysics,
        /// <summary>ボーン-外部親変形</summary>
        Bone_Flags_ExtParent,
        
        /// <summary>ボーン-親要素</summary>
        Bone_Parent,
        /// <summary>ボーン-接続先</summary>
        Bone_To_Bone,
        /// <summary>ボーン-座標オフセット</summary>
        Bone_To_Offset,
        /// <summary>ボーン-座標オフセットX</summary>
        Bone_To_Offset_X,
        /// <summary>ボーン-座標オフセットY</summary>
        Bone_To_Offset_Y,
        /// <summary>ボーン-座標オフセットZ</summary>
        Bone_To_Offset_Z,

        /// <summary>ボーン-位置</summary>
        Bone_Position,
        /// <summary>ボーン-位置X</summary>
        Bone_Position_X,
        /// <summary>ボーン-位置Y</summary>
        Bone_Position_Y,
        /// <summary>ボーン-位置Z</summary>
        Bone_Position_Z,
        /// <summary>ボーン-変形階層(0-99)</summary>
        Bone_Level,

        /// <summary>ボーン-付与親要素</summary>
        Bone_AppendParent,
        /// <summary>ボーン-付与比率</summary>
        Bone_AppendRatio,

        /// <summary>ボーン-軸固定Axis</summary>
        Bone_Axis,
        /// <summary>ボーン-軸固定AxisX</summary>
        Bone_Axis_X,
        /// <summary>ボーン-軸固定AxisY</summary>
        Bone_Axis_Y,
        /// <summary>ボーン-軸固定AxisZ</summary>
        Bone_Axis_Z,

        /// <summary>ボーン-ローカル座標X軸</summary>
        Bone_LocalX,
        /// <summary>ボーン-ローカル座標X軸X</summary>
        Bone_LocalX_X,
        /// <summary>ボーン-ローカル座標X軸Y</summary>
        Bone_LocalX_Y,
        /// <summary>ボーン-ローカル座標X軸Z</summary>
        Bone_LocalX_Z,
        /// <summary>ボーン-ローカル座標Z軸</summary>
        Bone_LocalZ,
        /// <summary>ボーン-ローカル座標Z軸X</summary>
        Bone_LocalZ_X,
        /// <summary>ボーン-ローカル座標Z軸Y</summary>
        Bone_LocalZ_Y,
        /// <summary>ボーン-ローカル座標Z軸Z</summary>
        Bone_LocalZ_Z,

        /// <summary>ボーン-キー値</summary>
        Bone_ExtKey,

        /// <summary>IK情報</summary>
        IK,
        /// <summary>IK-ターゲットボーン番号</summary>
        IK_Target,

        /// <summary>IK-ループ回数</summary>
        IK_LoopCount,
        /// <summary>IK-単位角</summary>
        IK_Angle,

        /// <summary>IK-影響ボーン数</summary>
        IK_Link,

        /// <summary>IKリンク</summary>
        IKLink,

        /// <summary>IKリンク-影響ボーン番号</summary>
        IKLink_Bone,
        /// <summary>IKリンク-角度制限可否</summary>
        IKLink_IsLimit,

        /// <summary>IKリンク-角度制限下限</summary>
        IKLink_Low,
        /// <summary>IKリンク-角度制限下限-X</summary>
        IKLink_Low_X,
        /// <summary>IKリンク-角度制限下限-Y</summary>
        IKLink_Low_Y,
        /// <summary>IKリンク-角度制限下限-Z</summary>
        IKLink_Low_Z,
        /// <summary>IKリンク-角度制限上限</summary>
        IKLink_High,
        /// <summary>IKリンク-角度制限上限-X</summary>
        IKLink_High_X,
        /// <summary>IKリンク-角度制限上限-Y</summary>
        IKLink_High_Y,
        /// <summary>IKリンク-角度制限上限-Z</summary>
        IKLink_High_Z,

        /// <summary>モーフ情報</summary>
        Morph,
        /// <summary>モーフの名称</summary>
        Morph_Name,
        /// <summary>モーフの名称(英)</summary>
        Morph_NameE,
        /// <summary>操作枠フラグ</summary>
        Morph_Panel,
        /// <summary>モーフ種類</summary>
        Morph_Kind,
        /// <summary>オフセット数</summary>
        Morph_Offset,

        /// <summary>基本モーフ</summary>
        BaseMorph,
        /// <summary>基本モーフ-モーフ番号</summary>
        BaseMorph_BaseIndex,

        /// <summary>頂点モーフ</summary>
        VertexMorph,
        /// <summary>頂点モーフ-頂点モーフ番号</summary>
        VertexMorph_Index,
        /// <summary>頂点モーフ-オフセット</summary>
        VertexMorph_Offset,
        /// <summary>頂点モーフ-オフセットX</summary>
        VertexMorph_Offset_X,
        /// <summary>頂点モーフ-オフセットY</summary>
        VertexMorph_Offset_Y,
        /// <summary>頂点モーフ-オフセットZ</summary>
        VertexMorph_Offset_Z,
        
        /// <summary>UVモーフ</summary>
        UVMorph,
        /// <summary>UVモーフ-UVモーフ番号</summary>
        UVMorph_Index,
        /// <summary>UVモーフ-オフセット</summary>
        UVMorph_Offset,
        /// <summary>UVモーフ-オフセットX</summary>
        UVMorph_Offset_X,
        /// <summary>UVモーフ-オフセットY</summary>
        UVMorph_Offset_Y,
        /// <summary>UVモーフ-オフセットZ</summary>
        UVMorph_Offset_Z,
        /// <summary>UVモーフ-オフセットW</summary>
        UVMorph_Offset_W,

        /// <summary>ボーンモーフ</summary>
        BoneMorph,
        /// <summary>ボーンモーフ-ボーン番号</summary>
        BoneMorph_Index,
        /// <summary>ボーンモーフ-移動量</summary>
        BoneMorph_Translation,
        /// <summary>ボーンモーフ-移動量X</summary>
        BoneMorph_Translation_X,
        /// <summary>ボーンモーフ-移動量Y</summary>
        BoneMorph_Translation_Y,
        /// <summary>ボーンモーフ-移動量Z</summary>
        BoneMorph_Translation_Z,
        /// <summary>ボーンモーフ-回転量</summary>
        BoneMorph_Rotaion,
        /// <summary>ボーンモーフ-回転量X</summary>
        BoneMorph_Rotaion_X,
        /// <summary>ボーンモーフ-回転量Y</summary>
        BoneMorph_Rotaion_Y,
        /// <summary>ボーンモーフ-回転量Z</summary>
        BoneMorph_Rotaion_Z,

        /// <summary>材質モーフ</summary>
        MaterialMorph,
        /// <summary>材質モーフ-モーフ番号</summary>
        MaterialMorph_Index,
        /// <summary>材質モーフ-演算方式</summary>
        MaterialMorph_Op,
        /// <summary>材質モーフ-拡散色(Diffuse)</summary>
        MaterialMorph_Diffuse,
        /// <summary>材質モーフ-拡散色(Diffuse)-R</summary>
        MaterialMorph_Diffuse_R,
        /// <summary>材質モーフ-拡散色(Diffuse)-G</summary>
        MaterialMorph_Diffuse_G,
        /// <summary>材質モーフ-拡散色(Diffuse)-B</summary>
        MaterialMorph_Diffuse_B,
        /// <summary>材質モーフ-拡散色(Diffuse)-A</summary>
        MaterialMorph_Diffuse_A,
        /// <summary>材質モーフ-反射色(Specular)</summary>
        MaterialMorph_Specular,
        /// <summary>材質モーフ-反射色(Specular)-R</summary>
        MaterialMorph_Specular_R,
        /// <summary>材質モーフ-反射色(Specular)-G</summary>
        MaterialMorph_Specular_G,
        /// <summary>材質モーフ-反射色(Specular)-B</summary>
        MaterialMorph_Specular_B,
        /// <summary>材質モーフ-反射色の強さ(Specular)</summary>
        MaterialMorph_Specular_Power,
        /// <summary>材質モーフ-環境色(Ambient)</summary>
        MaterialMorph_Ambient,
        /// <summary>材質モーフ-環境色(Ambient)-R</summary>
        MaterialMorph_Ambient_R,
        /// <summary>材質モーフ-環境色(Ambient)-G</summary>
        MaterialMorph_Ambient_G,
        /// <summary>材質モーフ-環境色(Ambient)-B</summary>
        MaterialMorph_Ambient_B,
        /// <summary>材質モーフ-エッジサイズ</summary>
        MaterialMorph_EdgeSize,
        /// <summary>材質モーフ-エッジの色</summary>
        MaterialMorph_EdgeColor,
        /// <summary>材質モーフ-エッジの色-R</summary>
        MaterialMorph_EdgeColor_R,
        /// <summary>材質モーフ-エッジの色-G</summary>
        MaterialMorph_EdgeColor_G,
        /// <summary>材質モーフ-エッジの色-B</summary>
        MaterialMorph_EdgeColor_B,
        /// <summary>材質モーフ-エッジの色-A</summary>
        MaterialMorph_EdgeColor_A,
        /// <summary>材質モーフ-テクスチャ係数</summary>
        MaterialMorph_Tex,
        /// <summary>材質モーフ-テクスチャ係数-R</summary>
        MaterialMorph_Tex_R,
        /// <summary>材質モーフ-テクスチャ係数-G</summary>
        MaterialMorph_Tex_G,
        /// <summary>材質モーフ-テクスチャ係数-B</summary>
        MaterialMorph_Tex_B,
        /// <summary>材質モーフ-テクスチャ係数-A</summary>
        MaterialMorph_Tex_A,
        /// <summary>材質モーフ-スフィアテクスチャ係数</summary>
        MaterialMorph_Sphere,
        /// <summary>材質モーフ-スフィアテクスチャ係数-R</summary>
        MaterialMorph_Sphere_R,
        /// <summary>材質モーフ-スフィアテクスチャ係数-G</summary>
        MaterialMorph_Sphere_G,
        /// <summary>材質モーフ-スフィアテクスチャ係数-B</summary>
        MaterialMorph_Sphere_B,
        /// <summary>材質モーフ-スフィアテクスチャ係数-A</summary>
        MaterialMorph_Sphere_A,
        /// <summary>材質モーフ-Toonテクスチャ係数</summary>
        MaterialMorph_Toon,
        /// <summary>材質モーフ-ToonテクスチャーR</summary>
        MaterialMorph_Toon_R,
        /// <summary>材質モーフ-ToonテクスチャーG</summary>
        MaterialMorph_Toon_G,
        /// <summary>材質モーフ-ToonテクスチャーB</summary>
        MaterialMorph_Toon_B,
        /// <summary>材質モーフ-ToonテクスチャーA</summary>
        MaterialMorph_Toon_A,

        /// <summary>グループモーフ</summary>
        GroupMorph,
        /// <summary>グループモーフ-モーフ番号</summary>
        GroupMorph_Index,
        /// <summary>グループモーフ-モーフ適用率</summary>
        GroupMorph_Ratio,

        /// <summary>表示枠情報</summary>
        Node,
        /// <summary>表示枠の名称</summary>
        Node_Name,
        /// <summary>表示枠の名称(英)</summary>
        Node_NameE,
        /// <summary>特殊枠フラグ</summary>
        Node_SystemNode,
        /// <summary>要素数</summary>
        Node_Element,

        /// <summary>要素情報</summary>
        NodeElement,
        /// <summary>要素の種類</summary>
        NodeElement_ElementType,
        /// <summary>要素のインデックス番号</summary>
        NodeElement_Index,

        /// <summary>剛体情報</summary>
        Body,
        /// <summary>剛体名称</summary>
        Body_Name,
        /// <summary>剛体名称(英)</summary>
        Body_NameE,
        /// <summary>剛体-物理演算の種類</summary>
        Body_Mode,
        /// <summary>剛体-関連ボーン番号</summary>
        Body_Bone,
        /// <summary>剛体-グループ番号</summary>
        Body_Group,
        /// <summary>剛体-グループ値</summary>
        Body_PassGroup,
        /// <summary>剛体-グループ値</summary>
        Body_PassGroup_1,
        /// <summary>剛体-グループ値</summary>
        Body_PassGroup_2,
        /// <summary>剛体-グループ値</summary>
        Body_PassGroup_3,
        /// <summary>剛体-グループ値</summary>
        Body_PassGroup_4,
        /// <summary>剛体-グループ値</summary>
        Body_PassGroup_5,
        /// <summary>剛体-グループ値</summary>
        Body_PassGroup_6,
        /// <summary>剛体-グループ値</summary>
        Body_PassGroup_7,
        /// <summary>剛体-グループ値</summary>
        Body_PassGroup_8,
        /// <summary>剛体-グループ値</summary>
        Body_PassGroup_9,
        /// <summary>剛体-グループ値</summary>
        Body_PassGroup_10,
        /// <summary>剛体-グループ値</summary>
        Body_PassGroup_11,
        /// <summary>剛体-グループ値</summary>
        Body_PassGroup_12,
        /// <summary>剛体-グループ値</summary>
        Body_PassGroup_13,
        /// <summary>剛体-グループ値</summary>
        Body_PassGroup_14,
        /// <summary>剛体-グループ値</summary>
        Body_PassGroup_15,
        /// <summary>剛体-グループ値</summary>
        Body_PassGroup_16,

        /// <summary>剛体-形状タイプ</summary>
        Body_BoxType,
        /// <summary>剛体-大きさ</summary>
        Body_BoxSize,
        /// <summary>剛体-大きさX</summary>
        Body_BoxSize_X,
        /// <summary>剛体-大きさY</summary>
        Body_BoxSize_Y,
        /// <summary>剛体-大きさZ</summary>
        Body_BoxSize_Z,
        /// <summary>剛体-位置</summary>
        Body_Position,
        /// <summary>剛体-位置X</summary>
        Body_Position_X,
        /// <summary>剛体-位置Y</summary>
        Body_Position_Y,
        /// <summary>剛体-位置Z</summary>
        Body_Position_Z,

        /// <summary>剛体-回転量</summary>
        Body_Rotation,
        /// <summary>剛体-回転量X</summary>
        Body_Rotation_X,
        /// <summary>剛体-回転量Y</summary>
        Body_Rotation_Y,
        /// <summary>剛体-回転量Z</summary>
        Body_Rotation_Z,

        /// <summary>剛体-質量</summary>
        Body_Mass,
        /// <summary>剛体-移動減衰</summary>
        Body_PositionDamping,
        /// <summary>剛体-回転減衰</summary>
        Body_RotationDamping,
        /// <summary>剛体-反発力</summary>
        Body_Restitution,
        /// <summary>剛体-摩擦力</summary>
        Body_Friction,

        /// <summary>Joint情報</summary>
        Joint,
        /// <summary>Jointの名称</summary>
        Joint_Name,
        /// <summary>Jointの名称(英)</summary>
        Joint_NameE,
        /// <summary>Joint種類</summary>
        Joint_Kind,
        /// <summary>Joint-剛体A番号</summary>
        Joint_BodyA,
        /// <summary>Joint-剛体B番号</summary>
        Joint_BodyB,
        /// <summary>Joint位置</summary>
        Joint_Position,
        /// <summary>Joint位置X</summary>
        Joint_Position_X,
        /// <summary>Joint位置Y</summary>
        Joint_Position_Y,
        /// <summary>Joint位置Z</summary>
        Joint_Position_Z,
        /// <summary>Joint回転</summary>
        Joint_Rotation,
        /// <summary>Joint回転X</summary>
        Joint_Rotation_X,
        /// <summary>Joint回転Y</summary>
        Joint_Rotation_Y,
        /// <summary>Joint回転Z</summary>
        Joint_Rotation_Z,
        /// <summary>Joint-移動制限-下限</summary>
        Joint_Limit_MoveLow,
        /// <summary>Joint-移動制限-下限-X</summary>
        Joint_Limit_MoveLow_X,
        /// <summary>Joint-移動制限-下限-Y</summary>
        Joint_Limit_MoveLow_Y,
        /// <summary>Joint-移動制限-下限-Z</summary>
        Joint_Limit_MoveLow_Z,
        /// <summary>Joint-移動制限-上限</summary>
        Joint_Limit_MoveHigh,
        /// <summary>Joint-移動制限-上限-X</summary>
        Joint_Limit_MoveHigh_X,
        /// <summary>Joint-移動制限-上限-Y</summary>
        Joint_Limit_MoveHigh_Y,
        /// <summary>Joint-移動制限-上限-Z</summary>
        Joint_Limit_MoveHigh_Z,
        /// <summary>Joint-角度制限-下限</summary>
        Joint_Limit_AngleLow,
        /// <summary>Joint-角度制限-下限-X</summary>
        Joint_Limit_AngleLow_X,
        /// <summary>Joint-角度制限-下限-Y</summary>
        Joint_Limit_AngleLow_Y,
        /// <summary>Joint-角度制限-下限-Z</summary>
        Joint_Limit_AngleLow_Z,
        /// <summary>Joint-角度制限-上限</summary>
        Joint_Limit_AngleHigh,
        /// <summary>Joint-角度制限-上限-X</summary>
        Joint_Limit_AngleHigh_X,
        /// <summary>Joint-角度制限-上限-Y</summary>
        Joint_Limit_AngleHigh_Y,
        /// <summary>Joint-角度制限-上限-Z</summary>
        Joint_Limit_AngleHigh_Z,
        /// <summary>Joint-バネ定数-移動</summary>
        Joint_SpConst_Move,
        /// <summary>Joint-バネ定数-移動-X</summary>
        Joint_SpConst_Move_X,
        /// <summary>Joint-バネ定数-移動-Y</summary>
        Joint_SpConst_Move_Y,
        /// <summary>Joint-バネ定数-移動-Z</summary>
        Joint_SpConst_Move_Z,
        /// <summary>Joint-バネ定数-回転</summary>
        Joint_SpConst_Rotate,
        /// <summary>Joint-バネ定数-回転-X</summary>
        Joint_SpConst_Rotate_X,
        /// <summary>Joint-バネ定数-回転-Y</summary>
        Joint_SpConst_Rotate_Y,
        /// <summary>Joint-バネ定数-回転-Z</summary>
        Joint_SpConst_Rotate_Z,
    }
}
