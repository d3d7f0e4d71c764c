/*
 * Models animated bones and single-valued animated elements for playback. PEVmeBone owns a
 * PEVmeBoneState holding translation, rotation, position, direction and scale values. It has one
 * event operator per component, each bound to this bone, to that component of the state, and to a
 * selector that pulls the same component out of a state passed to it. Playback calls
 * InitializeFrame once, which sorts frames and clears the values, then NextFrame each frame, which
 * updates T, R and S before the base step. SetTransform decides how the position, direction and
 * scale values are transformed, and GetNeedTransformFlags marks which PMD or PMX bones take part
 * in transform calculation. PEVmeSingleValueElement follows the same pattern with a single value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SlimDX;

namespace PEPlugin.Vme
{
    /// <summary>
    /// VMEボーンアイテム
    /// </summary>
    public class PEVmeBone : PEVmeFrameEvent, IPEVmeBone
    {
        #region データ

        #region メンバ変数
        /// <summary>
        /// 親VMEへの参照
        /// </summary>
        public IPEVmeObject m_extern;

        /// <summary>
        /// 変形を行う(子)であるか(内部用)
        /// </summary>
        public bool m_isTransformed;

        /// <summary>
        /// このボーンを有効にする
        /// </summary>
        public bool m_enable;

        /// <summary>
        /// ボーン名
        /// </summary>
        public string m_name;

        /// <summary>
        /// ボーン状態
        /// </summary>
        public PEVmeBoneState m_boneState;

        /// <summary>
        /// <para>ボーンの平行移動の動きを定義する演算子です。</para>
        /// <para>デフォルト値は「初期移動(1.0, 0.0, 0.0)」です</para>
        /// <para>Official MDL形式のデフォルト再生では、初期移動(0.0, 0.0, 0.0)しか取りませんので、
        /// そちらの方をご使用していただくとVMD形式と互換が取れるはずです</para>
        /// </summary>
        public IPEVmeVectorValueEventOperator m_translate;

        /// <summary>
        /// <para>ボーンの回転の動きを定義する演算子です。</para>
        /// <para>デフォルト値は「初期回転」です</para>
        /// </summary>
        public IPEVmeQuaternionValueEventOperator m_rotate;

        /// <summary>
        /// <para>ボーンの位置の動きを定義する演算子です。</para>
        /// <para>デフォルト値は「現在の移動」です</para>
        /// </summary>
        public IPEVmePositionEventOperator m_position;

        /// <summary>
        /// <para>ボーンの方向の動きを定義する演算子です。</para>
        /// <para>デフォルト値は「現在の回転」です</para>
        /// </summary>
        public IPEVmeDirectionEventOperator m_direction;

        /// <summary>
        /// <para>ボーンの大きさの動きを定義する演算子です。</para>
        /// <para>デフォルト値は「単位スケール」です</para>
        /// <para>VMD形式では未対応ですので、
        /// 拡張VMD形式でエクスポートされた場合のみ正しく有効になります</para>
        /// <para>内部的に負の値は0.0に圧縮されます</para>
        /// </summary>
        public IPEVmeScalingEventOperator m_scale;
        #endregion

        #region プロパティ
        #region IPEVmeBone
        /// <summary>
        /// 親VME参照
        /// </summary>
        public IPEVmeObject Extern
        {
            get { return m_extern; }
            set { m_extern = value; }
        }

        /// <summary>
        /// 変形を行う(子)であるか(内部用)
        /// </summary>
        public bool IsTransformed
        {
            get { return m_isTransformed; }
            set { m_isTransformed = value; }
        }

        /// <summary>
        /// このボーンを有効にする
        /// </summary>
        public bool Enable
        {
            get { return m_enable; }
            set { m_enable = value; }
        }

        /// <summary>
        /// ボーン名
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        #endregion

        /// <summary>
        /// <para>初期位置を設定・取得する</para>
        /// <para>初期位置の移動(右手系初期位置(左手系なら初期位置*(1.0, 1.0, -1.0))
        /// をTransformした結果がここで取得できる</para>
        /// </summary>
        public Vector3 InitialPosition
        {
            // The getter reads the initial position held by the state's position value. The setter
            // goes through PEVmePosition.SetInitialPosition, so it relies on BoneState.P being a
            // PEVmePosition, which holds while InnerP is the instance built by PEVmeBoneState.
            get { return BoneState.P.IP; }
            set { ((PEVmePosition)BoneState.P).SetInitialPosition(value); }
        }

        /// <summary>
        /// ボーン状態
        /// </summary>
        public PEVmeBoneState BoneState
        {
            get { return m_boneState; }
            set { m_boneState = value; }
        }
        
        /// <summary>
        /// ボーン状態(IPE)
        /// </summary>
        public IPEVmeBoneState BS
        {
            get { return BoneState; }
        }
        #endregion

        #region OverrideプロパティとInterface実装
        #region Override
        /// <summary>
        /// 状態をキャストして返す
        /// </summary>
        public override IPEVmeEventState State
        {
            // Exposes the bone state through the base class's State, so code written against
            // PEVmeFrameEvent sees this bone's PEVmeBoneState.
            get { return BoneState; }
        }
        #endregion

        #region IPEVmeBone
        /// <summary>
        /// <para>ボーンの平行移動の動きを定義する演算子です。</para>
        /// <para>デフォルト値は「初期移動(1.0, 0.0, 0.0)」です</para>
        /// <para>Official MDL形式のデフォルト再生では、初期移動(0.0, 0.0, 0.0)しか取りませんので、
        /// そちらの方をご使用していただくとVMD形式と互換が取れるはずです</para>
        /// </summary>
        public IPEVmeVectorValueEventOperator T
        {
            // T is the settable form and Translate is a read-only alias returning it; R/Rotate,
            // P/Position, D/Direction and S/Scale are paired the same way.
            get { return m_translate; }
            set { m_translate = value; }
        }
        /// <summary>
        /// <para>ボーンの平行移動の動きを定義する演算子です。</para>
        /// <para>デフォルト値は「初期移動(1.0, 0.0, 0.0)」です</para>
        /// <para>Official MDL形式のデフォルト再生では、初期移動(0.0, 0.0, 0.0)しか取りませんので、
        /// そちらの方をご使用していただくとVMD形式と互換が取れるはずです</para>
        /// </summary>
        public IPEVmeVectorValueEventOperator Translate
        {
            get { return T; }
        }

        /// <summary>
        /// <para>ボーンの回転の動きを定義する演算子です。</para>
        /// <para>デフォルト値は「初期回転」です</para>
        /// </summary>
        public IPEVmeQuaternionValueEventOperator R
        {
            get { return m_rotate; }
            set { m_rotate = value; }
        }
        /// <summary>
        /// <para>ボーンの回転の動きを定義する演算子です。</para>
        /// <para>デフォルト値は「初期回転」です</para>
        /// </summary>
        public IPEVmeQuaternionValueEventOperator Rotate
        {
            get { return R; }
        }

        /// <summary>
        /// <para>ボーンの位置の動きを定義する演算子です。</para>
        /// <para>デフォルト値は「現在の移動」です</para>
        /// </summary>
        public IPEVmePositionEventOperator P
        {
            get { return m_position; }
            set { m_position = value; }
        }
        /// <summary>
        /// <para>ボーンの位置の動きを定義する演算子です。</para>
        /// <para>デフォルト値は「現在の移動」です</para>
        /// </summary>
        public IPEVmePositionEventOperator Position
        {
            get { return P; }
        }

        /// <summary>
        /// <para>ボーンの方向の動きを定義する演算子です。</para>
        /// <para>デフォルト値は「現在の回転」です</para>
        /// </summary>
        public IPEVmeDirectionEventOperator D
        {
            get { return m_direction; }
            set { m_direction = value; }
        }
        /// <summary>
        /// <para>ボーンの方向の動きを定義する演算子です。</para>
        /// <para>デフォルト値は「現在の回転」です</para>
        /// </summary>
        public IPEVmeDirectionEventOperator Direction
        {
            get { return D; }
        }

        /// <summary>
        /// <para>ボーンの大きさの動きを定義する演算子です。</para>
        /// <para>デフォルト値は「単位スケール」です</para>
        /// <para>VMD形式では未対応ですので、
        /// 拡張VMD形式でエクスポートされた場合のみ正しく有効になります</para>
        /// <para>内部的に負の値は0.0に圧縮されます</para>
        /// </summary>
        public IPEVmeScalingEventOperator S
        {
            get { return m_scale; }
            set { m_scale = value; }
        }
        /// <summary>
        /// <para>ボーンの大きさの動きを定義する演算子です。</para>
        /// <para>デフォルト値は「単位スケール」です</para>
        /// <para>VMD形式では未対応ですので、
        /// 拡張VMD形式でエクスポートされた場合のみ正しく有効になります</para>
        /// <para>内部的に負の値は0.0に圧縮されます</para>
        /// </summary>
        public IPEVmeScalingEventOperator Scale
        {
            get { return S; }
        }
        #endregion
        #endregion
        #endregion

        #region 関数
        #region IPEVmeBone関数
        /// <summary>
        /// ボーン状態にキャスト
        /// </summary>
        public IPEVmeBoneState ToBoneState(IPEVmeEventState state)
        { return ToBS(state); }
        /// <summary>
        /// ボーン状態にキャスト(IPE)
        /// </summary>
        public IPEVmeBoneState ToBS(IPEVmeEventState state)
        { return state as IPEVmeBoneState; }
        #endregion
        #endregion

        #region 生成
        #region 初期化
        /// <summary>
        /// VMEボーンアイテムを初期化して生成する
        /// </summary>
        /// <param name="parent"></param>
        public PEVmeBone(IPEVme parent)
        {
            // Extern is set first because the new state copies it two lines below.
            Extern = parent;

            // The state must exist before the operators, since each operator is handed one
            // component of it.
            BoneState = new PEVmeBoneState();
            BoneState.Extern = Extern;

            // Each operator gets this bone, the current state's component, and a selector
            // returning the same component from a given state. The selector casts with as, so a
            // state that is not a PEVmeBoneState yields null and reading its component throws
            // NullReferenceException.
            T = new PEVmeVectorValueEventOperator(
                this, BoneState.T, (state) => { return (state as PEVmeBoneState).T; });
            R = new PEVmeQuaternionValueEventOperator(
                this, BoneState.R, (state) => { return (state as PEVmeBoneState).R; });
            P = new PEVmePositionEventOperator(
                this, BoneState.P, (state) => { return (state as PEVmeBoneState).P; });
            D = new PEVmeDirectionEventOperator(
                this, BoneState.D, (state) => { return (state as PEVmeBoneState).D; });
            S = new PEVmeScalingEventOperator(
                this, BoneState.S, (state) => { return (state as PEVmeBoneState).S; });
            // New bones start enabled.
            Enable = true;

            // With its defaults this marks the bone as not transformed and sets the position,
            // direction and scale values to Self, with no procedure and no bone.
            SetTransform();
        }
        #endregion
        #endregion

        #region OverrideメソッドとInterface実装
        #region PEVmeEventElementインターフェース

        /// <summary>
        /// そのほか再生時に必要な初期化処理
        /// </summary>
        public override void InitializeFrame(int begin = 0)
        {
            // Frames are sorted before the base initialization at frame begin. The T, R and S
            // values are cleared last, so playback starts from cleared values wherever a previous
            // run stopped.
            SortFrame();
            base.InitializeFrame(begin);
            BoneState.Clear();
        }
        #endregion

        #region PEVmeEventインターフェース
        /// <summary>
        /// 1フレーム進行時の処理
        /// </summary>
        public override void NextFrame()
        {
            (BoneState.T as PEVmeVectorValue).Update();
            (BoneState.R as PEVmeQuaternionValue).Update();
            (BoneState.S as PEVmeScale).Update();
            // Only T, R and S are updated above; P and D have no update of their own here and were
            // built over InnerT and InnerR in PEVmeBoneState. The base step runs after these
            // updates.
            base.NextFrame();
        }
        #endregion
        #endregion

        #region その他の関数
        /// <summary>
        /// 変形関連設定
        /// </summary>
        public void SetTransform(bool trans = false, Action transProc = null, PMDEditor.TransformBoneData transBone = null)
        {
            // IsTransformed simply mirrors trans.
            IsTransformed = trans;
            PEVmeTransformType transType = PEVmeTransformType.Transform;
            // When trans is false the procedure is dropped and the type becomes Self, but
            // transBone is still stored as passed. For example, SetTransform(false, proc, bone)
            // leaves Self, null and bone on each value.
            if (!trans)
            {
                transProc = null;
                transType = PEVmeTransformType.Self;
            }
            // Only the position, direction and scale values receive these settings; InnerT and
            // InnerR are not touched.
            BoneState.InnerP.TransformType = transType;
            BoneState.InnerP.TransformProc = transProc;
            BoneState.InnerP.TransformBone = transBone;
            BoneState.InnerD.TransformType = transType;
            BoneState.InnerD.TransformProc = transProc;
            BoneState.InnerD.TransformBone = transBone;
            BoneState.InnerS.TransformType = transType;
            BoneState.InnerS.TransformProc = transProc;
            BoneState.InnerS.TransformBone = transBone;
        }

        /// <summary>
        /// ボーン変形計算時に必要なフラグ配列
        /// </summary>
        public static bool[] GetNeedTransformFlags(PEPlugin.Pmd.IPEPmd pmd)
        {
            // One flag per bone, all false at first. A flag turns true when the bone is a child,
            // is a parent of some bone, or takes part in an IK, knee or follow relation.
            int boneCnt = pmd.Bone.Count;
            bool[] boneFlags = new bool[boneCnt];
            for (int i = 0; i < boneCnt; i++)
            {
                var b = pmd.Bone[i];
                // A Parent below 0 means no parent. For example, bone 3 with Parent 1 sets flags 3
                // and 1.
                if (b.Parent >= 0)
                {
                    boneFlags[i] = true;
                    boneFlags[b.Parent] = true;
                }
                // For the IK-related kinds, both the bone and the bone at its IKParent index are
                // marked.
                if (b.Kind == PEPlugin.Pmd.BoneKind.IK || b.Kind == PEPlugin.Pmd.BoneKind.IKEffected || b.Kind == PEPlugin.Pmd.BoneKind.KneeMoving)
                {
                    boneFlags[i] = true;
                    boneFlags[b.IKParent] = true;
                }
                // KneeConnected marks the bone and its Parent index.
                if (b.Kind == PEPlugin.Pmd.BoneKind.KneeConnected)
                {
                    boneFlags[i] = true;
                    boneFlags[b.Parent] = true;
                }
                // SomethingFollow marks the bone and the bone at index To.
                if (b.Kind == PEPlugin.Pmd.BoneKind.SomethingFollow)
                {
                    boneFlags[i] = true;
                    boneFlags[b.To] = true;
                }
            }
            // A root bone of any other kind stays false unless some other bone names it as parent,
            // IK parent or follow target.
            return boneFlags;
        }

        /// <summary>
        /// ボーン変形計算時に必要なフラグ配列
        /// </summary>
        public static bool[] GetNeedTransformFlags(PEPlugin.Pmx.IPXPmx pmx)
        {
            int boneCnt = pmx.Bone.Count;
            bool[] boneFlags = new bool[boneCnt];
            // Maps each bone object in the list to its index, so bone references (parent, append
            // parent, IK target, IK links) can be turned into flag positions.
            Dictionary<PEPlugin.Pmx.IPXBone, int> boneTable = new Dictionary<PEPlugin.Pmx.IPXBone, int>();
            for (int i = 0; i < pmx.Bone.Count; i++) boneTable.Add(pmx.Bone[i], i);

            // Every lookup below is guarded by ContainsKey, so a referenced bone that is not in
            // this model's list is skipped instead of throwing.
            for (int i = 0; i < boneCnt; i++)
            {
                var b = pmx.Bone[i];
                if (b != null)
                {
                    // A bone with a parent marks itself and that parent.
                    if (b.Parent != null)
                    {
                        if(boneTable.ContainsKey(b)) boneFlags[boneTable[b]] = true;
                        if(b.Parent != null && boneTable.ContainsKey(b.Parent)) boneFlags[boneTable[b.Parent]] = true;
                    }
                    // A bone with append rotation or append translation marks itself and its
                    // append parent.
                    if (b.IsAppendRotation || b.IsAppendTranslation)
                    {
                        if(boneTable.ContainsKey(b)) boneFlags[boneTable[b]] = true;
                        if(b.AppendParent != null && boneTable.ContainsKey(b.AppendParent)) boneFlags[boneTable[b.AppendParent]] = true;
                    }
                    // An IK bone marks itself, its target and the bone of every link. For example,
                    // an IK with its target at index 5 and links at 4 and 3 sets flags 5, 4 and 3
                    // as well as its own.
                    if (b.IsIK)
                    {
                        if (boneTable.ContainsKey(b)) boneFlags[boneTable[b]] = true;
                        if (b.IK.Target != null && boneTable.ContainsKey(b.IK.Target)) boneFlags[boneTable[b.IK.Target]] = true;
                        for (int j = 0; j < b.IK.Links.Count; j++)
                        {
                            var bl = b.IK.Links[j].Bone;
                            if (bl != null && boneTable.ContainsKey(bl)) boneFlags[boneTable[bl]] = true;
                        }
                    }
                }
            }
            return boneFlags;
        }
        #endregion
    }

    /// <summary>
    /// VMEボーン状態
    /// </summary>
    public class PEVmeBoneState : PEVmeEventState, IPEVmeBoneState, ICloneable
    {
        #region データ

        #region メンバ変数
        /// <summary>
        /// 変形された平行移動
        /// </summary>
        public PEVmeVectorValue m_innerT;     // Tr

        /// <summary>
        /// 変形された回転
        /// </summary>
        public PEVmeQuaternionValue m_innerR;     // Rt

        /// <summary>
        /// 変形された位置
        /// </summary>
        public PEVmePosition m_innerP;        // Ps

        /// <summary>
        /// 変形された方向
        /// </summary>
        public PEVmeDirection m_innerD;       // Di

        /// <summary>
        /// 変形された大きさ
        /// </summary>
        public PEVmeScale m_innerS;          // Sc
        #endregion

        #region プロパティ
        /// <summary>
        /// 平行移動
        /// </summary>
        public PEVmeVectorValue InnerT
        {
            get { return m_innerT; }
            set { m_innerT = value; }
        }

        /// <summary>
        /// 回転
        /// </summary>
        public PEVmeQuaternionValue InnerR
        {
            get { return m_innerR; }
            set { m_innerR = value; }
        }

        /// <summary>
        /// 位置
        /// </summary>
        public PEVmePosition InnerP
        {
            get { return m_innerP; }
            set { m_innerP = value; }
        }

        /// <summary>
        /// 方向
        /// </summary>
        public PEVmeDirection InnerD
        {
            get { return m_innerD; }
            set { m_innerD = value; }
        }

        /// <summary>
        /// 大きさ
        /// </summary>
        public PEVmeScale InnerS
        {
            get { return m_innerS; }
            set { m_innerS = value; }
        }

        #region IPEVmeBoneState
        /// <summary>
        /// 平行移動
        /// </summary>
        public IPEVmeVectorValue T
        {
            // The interface properties T, R, P, D and S return the inner values typed as
            // interfaces. Translation, Rotation, Position, Direction and Scale are longer aliases
            // of them.
            get { return InnerT; }
        }

        /// <summary>
        /// 回転
        /// </summary>
        public IPEVmeQuaternionValue R
        {
            get { return InnerR; }
        }

        /// <summary>
        /// 位置
        /// </summary>
        public IPEVmePosition P
        {
            get { return InnerP; }
        }

        /// <summary>
        /// 方向
        /// </summary>
        public IPEVmeDirection D
        {
            get { return InnerD; }
        }

        /// <summary>
        /// 大きさ
        /// </summary>
        public IPEVmeScale S
        {
            get { return InnerS; }
        }

        /// <summary>
        /// 平行移動
        /// </summary>
        public IPEVmeVectorValue Translation
        {
            get { return T; }
        }

        /// <summary>
        /// 回転
        /// </summary>
        public IPEVmeQuaternionValue Rotation
        {
            get { return R; }
        }

        /// <summary>
        /// 位置
        /// </summary>
        public IPEVmePosition Position
        {
            get { return P; }
        }

        /// <summary>
        /// 方向
        /// </summary>
        public IPEVmeDirection Direction
        {
            get { return D; }
        }

        /// <summary>
        /// 大きさ
        /// </summary>
        public IPEVmeScale Scale
        {
            get { return S; }
        }
        #endregion
        #endregion
        #endregion

        #region 生成
        #region 初期化
        /// <summary>
        /// 初期化して作成
        /// </summary>
        public PEVmeBoneState()
        {
            // T and R are created first because the position value is built over InnerT and the
            // direction value over InnerR.
            InnerT = new PEVmeVectorValue();
            InnerR = new PEVmeQuaternionValue();
            InnerP = new PEVmePosition(InnerT);
            InnerD = new PEVmeDirection(InnerR);
            InnerS = new PEVmeScale();
            // A new state starts with its values cleared.
            Clear();
        }

        /// <summary>
        /// 状態をコピーして初期化して作成
        /// </summary>
        public PEVmeBoneState(PEVmeBoneState state)
        { FromState(state); }
        #endregion
        #region IPEイベント状態
        /// <summary>
        /// 指定された状態をコピーする
        /// </summary>
        public void FromState(PEVmeBoneState state)
        {
            // Only Frame is taken from the base part of the source; StartFrame and Extern are left
            // as they are on this object.
            Frame = state.Frame;
            // T, R and S are cloned. The position and direction values are then rebuilt over the
            // cloned T and R, using the source's IP and ID, so the copy's P and D follow the
            // copy's own T and R rather than the source's.
            InnerT = state.InnerT.Clone();
            InnerR = state.InnerR.Clone();
            InnerP = new PEVmePosition(InnerT, state.InnerP.IP);
            InnerD = new PEVmeDirection(InnerR, state.InnerD.ID);
            InnerS = state.InnerS.Clone();
        }

        /// <summary>
        /// 状態のクリア
        /// </summary>
        public void Clear()
        {
            // Resets T, R and S only; P and D are not cleared directly. InitializeFrame calls this
            // at the start of playback.
            InnerT.Clear();
            InnerR.Clear();
            InnerS.Clear();
        }
        #endregion
        #region ICloneable
        /// <summary>
        /// オブジェクトのコピーを作り出します
        /// </summary>
        object ICloneable.Clone()
        { return Clone(); }

        /// <summary>
        /// 自身のコピーを作り出します
        /// </summary>
        public PEVmeBoneState Clone()
        { return new PEVmeBoneState(this); }
        #endregion
        #endregion
    }

    /// <summary>
    /// VMEシングル値ボーンアイテム
    /// </summary>
    public class PEVmeSingleValueElement : PEVmeFrameEvent, IPEVmeSingleValueElement
    {
        #region データ

        #region メンバ変数
        /// <summary>
        /// 親VMEへの参照
        /// </summary>
        public IPEVmeObject m_extern;

        /// <summary>
        /// このボーンを有効にする
        /// </summary>
        public bool m_enable;

        /// <summary>
        /// ボーン名
        /// </summary>
        public string m_name;

        /// <summary>
        /// ボーン状態
        /// </summary>
        public PEVmeSingleValueState m_valueState;

        /// <summary>
        /// <para>値の動きを定義する演算子です。</para>
        /// </summary>
        public IPEVmeSingleValueEventOperator m_value;
        #endregion

        #region プロパティ
        #region IPEVmeBone
        /// <summary>
        /// 親VME参照
        /// </summary>
        public IPEVmeObject Extern
        {
            get { return m_extern; }
            set { m_extern = value; }
        }

        /// <summary>
        /// このボーンを有効にする
        /// </summary>
        public bool Enable
        {
            get { return m_enable; }
            set { m_enable = value; }
        }

        /// <summary>
        /// ボーン名
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        #endregion

        /// <summary>
        /// ボーン状態
        /// </summary>
        public PEVmeSingleValueState ValueState
        {
            get { return m_valueState; }
            set { m_valueState = value; }
        }

        /// <summary>
        /// 値状態(IPE)
        /// </summary>
        public IPEVmeSingleValueState VS
        {
            get { return ValueState; }
        }
        #endregion

        #region OverrideプロパティとInterface実装
        #region Override
        /// <summary>
        /// 状態をキャストして返す
        /// </summary>
        public override IPEVmeEventState State
        {
            // The base class's State returns this element's value state.
            get { return ValueState; }
        }
        #endregion

        #region IPEVmeSingleValueElement
        /// <summary>
        /// <para>値の動きを定義する演算子です。</para>
        /// </summary>
        public IPEVmeSingleValueEventOperator V
        {
            get { return m_value; }
            set { m_value = value; }
        }
        /// <summary>
        /// <para>値の動きを定義する演算子です。</para>
        /// </summary>
        public IPEVmeSingleValueEventOperator Value
        {
            get { return V; }
        }
        #endregion
        #endregion
        #endregion

        #region 関数
        #region IPEVmeBone関数
        /// <summary>
        /// 値状態にキャスト
        /// </summary>
        public IPEVmeSingleValueState ToValueState(IPEVmeEventState state)
        { return ToVS(state); }
        /// <summary>
        /// 値状態にキャスト(IPE)
        /// </summary>
        public IPEVmeSingleValueState ToVS(IPEVmeEventState state)
        { return state as IPEVmeSingleValueState; }
        #endregion
        #endregion

        #region 生成
        #region 初期化
        /// <summary>
        /// VMEボーンアイテムを初期化して生成する
        /// </summary>
        /// <param name="parent"></param>
        public PEVmeSingleValueElement(IPEVme parent)
        {
            // Same construction order as PEVmeBone: Extern is set before the state that copies it,
            // and the state is created before the operator bound to its V component. That
            // operator's selector casts to PEVmeSingleValueState.
            Extern = parent;

            ValueState = new PEVmeSingleValueState();
            ValueState.Extern = Extern;

            V = new PEVmeSingleValueEventOperator(
                this, ValueState.V, (state) => { return (state as PEVmeSingleValueState).V; });
            // Starts enabled; unlike PEVmeBone there is no transform setup.
            Enable = true;
        }
        #endregion
        #endregion

        #region OverrideメソッドとInterface実装
        #region PEVmeEventElementインターフェース

        /// <summary>
        /// そのほか再生時に必要な初期化処理
        /// </summary>
        public override void InitializeFrame(int begin = 0)
        {
            // Sorts frames, runs the base initialization at begin, then clears the value state.
            SortFrame();
            base.InitializeFrame(begin);
            ValueState.Clear();
        }
        #endregion

        #region PEVmeEventインターフェース
        /// <summary>
        /// 1フレーム進行時の処理
        /// </summary>
        public override void NextFrame()
        {
            (ValueState.V as PEVmeSingleValue).Update();
            // The single value is updated before the base step runs.
            base.NextFrame();
        }
        #endregion
        #endregion
    }
}
