/*
 * Holds a motion-editing scene of bones, morphs, a camera and a light, keyed by frame, and runs it
 * frame by frame into result tables. Init or InitFromPmx clears the scene, builds one bone per
 * model bone bound by index to a TransformModel, adds one morph per model morph, and then locks
 * bone edits. InitializeRun prepares each element's frame state, the result buffers and the sorted
 * id list; RunStep then advances one frame, running each id's events in ascending id order before
 * copying element states into StepResult and, when requested, Result. Run wraps both steps, SetVmd
 * and SetVmeResult import keyframes, and Preview hands the scene to the static viewer connector.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PEPlugin.SDX;

namespace PEPlugin.Vme
{
    /// <summary>
    /// Vmeを扱うクラスです
    /// </summary>
    public class PEVme : IPEVme
    {
        //========================================================================================

        public PEVme()
        {
            // When the editor library reports it is locked, construction stops before Clear, so
            // the lists, groups, camera and light stay null.
            if( PMDEditor.PMDEditorLibClass.IsLocked() ) return;
            Clear();
        }

        //========================================================================================

        #region IPEVme メンバ

        /// <summary> ボーン一覧の取得 </summary>
        public List<IPEVmeBone> m_boneList;
        /// <summary>
        /// Returns the same list object as m_boneList, so callers that edit it change the scene
        /// directly; its index order is the order used for Transform and for the bone columns of
        /// the result tables.
        /// </summary>
        public IList<IPEVmeBone> Bone { get { return m_boneList; } }
        /// <summary> モーフ一覧の取得 </summary>
        public List<IPEVmeSingleValueElement> m_morphList;
        /// <summary>
        /// Returns the same list object as m_morphList; its order fixes the morph columns of the
        /// result tables.
        /// </summary>
        public IList<IPEVmeSingleValueElement> Morph { get { return m_morphList; } }

        /// <summary> ボーングループの取得・設定 </summary>
        public IPEVmeGroupBone GroupBone { get; set; }
        /// <summary> モーフグループの取得・設定 </summary>
        public IPEVmeGroupMorph GroupMorph { get; set; }

        /// <summary> カメラの取得・設定 </summary>
        public IPEVmeCamera Camera { get; set; }
        /// <summary> ライトの取得・設定 </summary>
        public IPEVmeLight Light { get; set; }

        /// <summary> PEPmdの参照を更新する際に更新する物か判断する為のフラグ </summary>
        public bool EnablePmd { get; set; }
        /// <summary> 初期化しているPEPmdオブジェクトの取得 </summary>
        public Pmd.IPEPmd Pmd { get; set; }
        /// <summary> PXPmxの参照を更新する際に更新する物か判断する為のフラグ </summary>
        public bool EnablePmx { get; set; }
        /// <summary>初期化しているIPXPmxオブジェクトの取得</summary>
        public Pmx.IPXPmx Pmx { get; set; }
        /// <summary> 変形クラスの取得・設定. </summary>
        public PMDEditor.TransformModel Transform { get; set; }

        /// <summary>
        /// Raised at the end of each RunStep, after that frame's outputs are written and before
        /// CurrentRunIndex advances.
        /// </summary>
        public event EventHandler RunFrameCall;

        /// <summary> RunStepで実行した周期数を取得・設定する </summary>
        public int CurrentRunIndex { get; set; }
        /// <summary> Run時の開始フレームを取得・設定する </summary>
        public int BeginRunFrame { get; set; }
        /// <summary> Run時の終了フレームを取得・設定する </summary>
        public int EndRunFrame { get; set; }
        /// <summary> RunStepのため結果を保持するクラスを取得・設定する </summary>
        public PEVmeResultClass StepResult { get; set; }
        /// <summary> Runの結果を保持するクラスを取得・設定する </summary>
        public PEVmeResultClass Result { get; set; }
        /// <summary> Runを行う時に、結果を出力するか </summary>
        public bool UseResult { get; set; }

        /// <summary>アニメーションが存在する最大フレームを取得する</summary>
        public int LastFrame
        {
            // Takes the maximum last keyed frame over the camera's four channels when the camera
            // is enabled, the light when enabled, and each enabled bone; morph tracks do not
            // count, and with nothing enabled the value is 0.
            get
            {
                int ret = 0;
                if( Camera.Enable )
                {
                    ret = Math.Max( ret, Camera.Pos.LastFrame );
                    ret = Math.Max( ret, Camera.Tgt.LastFrame );
                    ret = Math.Max( ret, Camera.Up.LastFrame );
                    ret = Math.Max( ret, Camera.FOV.LastFrame );
                }
                if( ( Light as PEVmeLight ).Enable ) ret = Math.Max( ret, ( Light as PEVmeLight ).LastFrame );
                for( int i = 0; i < Bone.Count; i++ )
                {
                    if( Bone[i].Enable ) ret = Math.Max( ret, Bone[i].LastFrame );
                }
                return ret;
            }
        }

        /// <summary> Runで使用するIDリストを取得・設定する </summary>
        public int[] m_id = new int[0];

        /// <summary>ボーンを追加する</summary>
        public IPEVmeBone AddBone( string name, SlimDX.Vector3 pos )
        {
            // Once a model is loaded, the bone count is tied to Transform, so either flag blocks
            // adds; Init and InitFromPmx call this before setting their flag, which is why their
            // own adds succeed.
            if( EnablePmd || EnablePmx ) throw new Exception( "PMD初期化状態により追加できません." );
            if( string.IsNullOrEmpty( name ) ) throw new Exception( "名前を空文字にはできません." );
            var bone = new PEVmeBone( this ) { Name = name, InitialPosition = pos };
            m_boneList.Add( bone );
            // The all-bones group is rebuilt on each add so that GroupBone includes the new bone.
            GroupBone = CreateGroupBone();
            return bone;
        }
        /// <summary>ボーンを削除する</summary>
        public void RemoveBone( IPEVmeBone bone )
        {
            if( EnablePmd || EnablePmx ) throw new Exception( "PMD初期化状態により削除できません." );
            m_boneList.Remove( bone );
        }

        /// <summary>
        /// Builds the transform from the PEPmd's bones and IK lists only: they are copied into an
        /// empty MMD_Pmd, which is converted to PMX form for TransformModel, so Transform[i]
        /// corresponds to the model's bone i.
        /// </summary>
        public void InitiliazeTransform( Pmd.IPEPmd pe )
        {
            var pmd = new PMDEditor.MMD_Pmd();
            PEPlugin.Pmd.PEPmdConvert.UpdatePmd_BoneList( pe as Pmd.PEPmd, pmd );
            PEPlugin.Pmd.PEPmdConvert.UpdatePmd_IKList( pe as Pmd.PEPmd, pmd );
            Transform = new PMDEditor.TransformModel( PMDEditor.PmxConvert.PmdToPmx( pmd ) );
        }
        /// <summary>
        /// The PXPmx's base data is refreshed through ConvertToBase before TransformModel is built
        /// over it.
        /// </summary>
        public void InitiliazeTransform( Pmx.IPXPmx pmx )
        {
            ( pmx as Pmx.PXPmx ).ConvertToBase( PEPlugin.Pmx.PmxUpdateObject.All, new int[] { -1 }, false );
            Transform = new PMDEditor.TransformModel( pmx as Pmx.PXPmx );
        }
        public void UpdateTransform()
        {
            // Without a loaded model there is no transform, and this call does nothing.
            if( Transform == null ) return;
            // Bone i feeds Transform[i], so this relies on the bone list mirroring the model's
            // bone order as built by Init or InitFromPmx.
            for( int i = 0; i < Bone.Count; i++ )
            {
                var bone = Bone[i] as PEVmeBone;
                // The inner scale, translation and rotation of each bone's state are passed by ref
                // to the matching transform bone.
                SlimDX.Vector3 s = bone.BoneState.InnerS.PV, t = bone.BoneState.InnerT.PV;
                SlimDX.Quaternion r = bone.BoneState.InnerR.PV;
                Transform[i].SetTransform( ref s, ref t, ref r );
            }
            // The whole hierarchy is recomputed in one pass, only after every bone has been set.
            Transform.TransformBone();
        }

        /// <summary>モーフを追加する</summary>
        public IPEVmeSingleValueElement AddMorph( string name )
        {
            if( EnablePmd ) throw new Exception( "PMD初期化状態により追加できません." );
            if( string.IsNullOrEmpty( name ) ) throw new Exception( "名前を空文字にはできません." );
            var morph = new PEVmeSingleValueElement( this ) { Name = name };
            m_morphList.Add( morph );
            GroupMorph = CreateGroupMorph();
            return morph;
        }
        /// <summary>モーフを削除する</summary>
        public void RemoveMorph( IPEVmeSingleValueElement morph )
        {
            if( EnablePmd ) throw new Exception( "PMD初期化状態により削除できません." );
            m_morphList.Remove( morph );
        }

        /// <summary>ボーングループを作成する</summary>
        public IPEVmeGroupBone CreateGroupBone( bool all = true )
        {
            var gb = new PEVmeGroupBone();
            // With all set to false, the group is returned empty.
            if( all )
            {
                gb.GroupList.Capacity = Bone.Count;
                foreach( var item in Bone ) gb.AddBone( item );
            }
            return gb;
        }
        /// <summary>指定したインデックスに一致するボーンのみのグループを作成する</summary>
        public IPEVmeGroupBone CreateGroupBone( params int[] index )
        {
            var gb = new PEVmeGroupBone();
            gb.GroupList.Capacity = index.Length;
            for( int i = 0; i < index.Length; i++ )
            {
                var b = index[i];
                // Out-of-range indices are skipped silently; with 3 bones, indices {2, 5, -1} give
                // a group holding only bone 2.
                if( b < 0 || Bone.Count <= b ) continue;
                gb.AddBone( Bone[b] );
            }
            return gb;
        }
        /// <summary>モーフグループを作成する</summary>
        public IPEVmeGroupMorph CreateGroupMorph( bool all = true )
        {
            var gm = new PEVmeGroupMorph();
            if( all )
            {
                gm.GroupList.Capacity = Morph.Count;
                foreach( var item in Morph ) gm.AddMorph( item );
            }
            return gm;
        }
        /// <summary>指定したインデックスに一致するモーフのみのグループを作成する</summary>
        public IPEVmeGroupMorph CreateGroupMorph( params int[] index )
        {
            var gm = new PEVmeGroupMorph();
            gm.GroupList.Capacity = index.Length;
            for( int i = 0; i < index.Length; i++ )
            {
                var m = index[i];
                // Indices outside 0 to Morph.Count - 1 are skipped, as for bones.
                if( m < 0 || Morph.Count <= m ) continue;
                gm.AddMorph( Morph[m] );
            }
            return gm;
        }

        /// <summary>初期化を行う</summary>
        public void Clear()
        {
            // Fresh lists replace the old ones, so an IList previously returned by Bone or Morph
            // no longer reflects this instance.
            m_boneList = new List<IPEVmeBone>();
            m_morphList = new List<IPEVmeSingleValueElement>();
            GroupBone = CreateGroupBone();
            GroupMorph = CreateGroupMorph();
            Camera = new PEVmeCamera( this );
            Light = new PEVmeLight( this );
            // Dropping Transform and clearing both flags lets bones and morphs be added and
            // removed again.
            Transform = null;
            EnablePmd = false;
            EnablePmx = false;
        }

        /// <summary>PEPmdの情報を参照して初期化する</summary>
        public void Init( Pmd.IPEPmd pmd = null )
        {
            // Clear runs first, so Init with null just empties the scene; the Pmd property is not
            // reset by Clear and keeps its earlier value.
            Clear();
            if( pmd == null ) return;
            Pmd = pmd;

            // Transform has to exist before the loop, because each new bone is bound to
            // Transform[i].
            InitiliazeTransform( Pmd );
            // One flag per model bone, indexed in step with pmd.Bone.
            var flags = PEVmeBone.GetNeedTransformFlags( pmd );
            m_boneList.Capacity = pmd.Bone.Count;
            for( int i = 0; i < pmd.Bone.Count; i++ )
            {
                var bone = AddBone( pmd.Bone[i].Name, new PEPlugin.SDX.V3( pmd.Bone[i].Position ) ) as PEVmeBone;
                // Each bone receives its flag, UpdateTransform as its callback, and the transform
                // bone with the same index.
                bone.SetTransform( flags[i], UpdateTransform, Transform[i] );
            }
            GroupBone = CreateGroupBone();
            // Pushes every bone's initial state into the transform once, before any run.
            UpdateTransform();

            m_morphList.Capacity = pmd.Expression.Count;
            for( int i = 0; i < pmd.Expression.Count; i++ )
            {
                // Morphs are added to the list directly rather than through AddMorph, so
                // GroupMorph is built once after the loop.
                var morph = new PEVmeSingleValueElement( this ) { Name = pmd.Expression[i].Name };
                m_morphList.Add( morph );
            }
            GroupMorph = CreateGroupMorph();

            // The flag is set last, so the lock on adds and removes takes effect only after the
            // model's own elements are in place.
            EnablePmd = true;
        }
        /// <summary>PXPmxの情報を参照して初期化する</summary>
        public void InitFromPmx( Pmx.IPXPmx pmx = null )
        {
            Clear();
            if( pmx == null ) return;
            Pmx = pmx;

            // Same sequence as Init, driven by the PXPmx's bones and morphs.
            InitiliazeTransform( Pmx );
            var flags = PEVmeBone.GetNeedTransformFlags( pmx );
            m_boneList.Capacity = pmx.Bone.Count;
            for( int i = 0; i < pmx.Bone.Count; i++ )
            {
                var bone = AddBone( pmx.Bone[i].Name, new PEPlugin.SDX.V3( pmx.Bone[i].Position ) ) as PEVmeBone;
                bone.SetTransform( flags[i], UpdateTransform, Transform[i] );
            }
            GroupBone = CreateGroupBone();
            UpdateTransform();

            m_morphList.Capacity = pmx.Morph.Count;
            for( int i = 0; i < pmx.Morph.Count; i++ )
            {
                var morph = new PEVmeSingleValueElement( this ) { Name = pmx.Morph[i].Name };
                m_morphList.Add( morph );
            }
            GroupMorph = CreateGroupMorph();

            // Only EnablePmd is checked by the morph add and remove guards, so a PMX-initialized
            // instance still lets morphs be added or removed.
            EnablePmx = true;
        }

        /// <summary> Runの初期化を行う。 </summary>
        /// <param name="begin"> Runする開始フレーム </param>
        /// <param name="end"> Runする終了フレーム </param>
        /// <param name="useResult"> Runを行う時に、結果を出力するか </param>
        public void InitializeRun( int begin, int end, bool useResult )
        {
            // ボーンのフレーム初期化
            int boneNum = Bone.Count;
            // Names are captured in list order so that result column i matches Bone[i].
            var boneNames = new string[boneNum];
            for( int i = 0; i < boneNum; i++ ) boneNames[i] = Bone[i].Name;
            // モーフのフレーム初期化
            int morphNum = Morph.Count;
            var morphNames = new string[morphNum];
            for( int i = 0; i < morphNum; i++ ) morphNames[i] = Morph[i].Name;
            // ライトの有無
            bool lightFlg = ( Light as PEVmeLight ).EventCount > 0;

            // Runの出力を行うか
            UseResult = useResult;
            // 結果配列確保
            StepResult = new PEVmeResultClass( 0, 0, boneNames, morphNames, Camera.Enable, lightFlg );
            // RunStep only ever uses slot 0 of StepResult, while Result spans begin to end and is
            // indexed from 0 by CurrentRunIndex; light columns are allocated when the light has
            // any events, regardless of its Enable flag.
            if( useResult ) Result = new PEVmeResultClass( begin, end, boneNames, morphNames, Camera.Enable, lightFlg );
            else Result = null;

            // ボーン初期化
            for( int i = 0; i < m_boneList.Count; i++ )
            {
                var bone = (PEVmeBone)m_boneList[i];
                // Each element's frame cursor is reset to begin, and its state records begin as
                // its start frame.
                bone.InitializeFrame( begin );
                bone.BoneState.StartFrame = begin;
            }
            // モーフ初期化
            for( int i = 0; i < m_morphList.Count; i++ )
            {
                var morph = (PEVmeSingleValueElement)m_morphList[i];
                morph.InitializeFrame( begin );
                morph.ValueState.StartFrame = begin;
            }
            // カメラ初期化
            ( Camera as PEVmeCamera ).InitializeRun( begin, end );
            // ライト初期化
            ( Light as PEVmeLight ).InitializeFrame( begin );
            ( Light as PEVmeLight ).LightState.StartFrame = begin;

            // m_id is rebuilt only here, so events added after this call are not run until the
            // next InitializeRun.
            CalcIDRange();

            // With the index at 0, step = CurrentRunIndex + BeginRunFrame walks from begin to end.
            CurrentRunIndex = 0;
            BeginRunFrame = begin;
            EndRunFrame = end;
        }

        /// <summary>ボーン・モーフ・カメラ・ライトのプロパティを参照してid範囲を作る</summary>
        public void CalcIDRange()
        {
            // The list keeps the collected ids for sorting, while the dictionary serves only as a
            // set that drops repeats across bones, morphs, camera and light.
            var idList = new List<int>();
            var tableDic = new Dictionary<int, int>();
            // ボーン範囲
            for( int i = 0; i < m_boneList.Count; i++ )
            {
                foreach( var id in ( (PEVmeBone)m_boneList[i] ).IDTable.Keys )
                {
                    if( tableDic.ContainsKey( id ) ) continue;
                    tableDic.Add( id, 0 );
                    idList.Add( id );
                }
            }
            // モーフ範囲
            for( int i = 0; i < m_morphList.Count; i++ )
            {
                foreach( var id in ( (PEVmeSingleValueElement)m_morphList[i] ).IDTable.Keys )
                {
                    if( tableDic.ContainsKey( id ) ) continue;
                    tableDic.Add( id, 0 );
                    idList.Add( id );
                }
            }
            // カメラ範囲
            ( Camera as PEVmeCamera ).CalcIDRange( idList, tableDic );
            // ライト範囲
            foreach( int id in ( Light as PEVmeLight ).IDTable.Keys )
            {
                if( tableDic.ContainsKey( id ) ) continue;
                tableDic.Add( id, 0 );
                idList.Add( id );
            }

            // id昇順ソート
            idList.Sort();
            // Example: bone ids {0, 3}, morph ids {3, 1} and light ids {0} give m_id = [0, 1, 3].
            m_id = idList.ToArray();
        }

        /// <summary> 進行度に合わせた結果を作る。 </summary>
        public void RunStep()
        {
            // Once the last frame is done, further calls return at once.
            if( IsRunFinish ) return;

            int boneCnt = m_boneList.Count;
            int morphCnt = m_morphList.Count;

            // step is the absolute frame; with begin 10 and CurrentRunIndex 2, the events for
            // frame 12 run.
            int step = CurrentRunIndex + BeginRunFrame;
            var _light = Light as PEVmeLight;
            // id毎に処理を行う(同じid毎の姿勢を決定する)
            for( int i = 0; i < m_id.Length; i++ )
            {
                // Ids run in ascending order, and within one id the order is morphs, then bones,
                // then the transform update, then camera and light.
                int id = m_id[i];
                // vme形状表情情報の更新
                for( int j = 0; j < morphCnt; j++ )
                {
                    PEVmeSingleValueElement morph = (PEVmeSingleValueElement)m_morphList[j];
                    if( morph.Enable && morph.IDTable.ContainsKey( id ) )
                    {
                        morph.RunEvent( step, id );
                    }
                }

                // vme形状ボーン情報の更新
                for( int j = 0; j < boneCnt; j++ )
                {
                    PEVmeBone bone = (PEVmeBone)m_boneList[j];
                    if( bone.Enable && bone.IDTable.ContainsKey( id ) )
                    {
                        bone.RunEvent( step, id );
                    }
                }
                // Recomputing here means the transform reflects this id's bone changes before the
                // camera and light run and before the next id's events.
                UpdateTransform();
                // カメラ情報の更新
                if( Camera.Enable ) ( Camera as PEVmeCamera ).RunStep( step, id );
                // ライト情報の更新
                if( _light.Enable && _light.IDTable.ContainsKey( id ) ) _light.RunEvent( step, id );
            }

            // 出力情報の取得
            // ボーン
            for( int i = 0; i < boneCnt; i++ )
            {
                PEVmeBone bone = (PEVmeBone)m_boneList[i];
                // A disabled bone gets its output slots cleared instead of keeping a stale pose,
                // and its frame cursor is not advanced.
                if( !bone.Enable )
                {
                    StepResult.R_Bone[i][0].Clear();
                    if( UseResult ) Result.R_Bone[i][CurrentRunIndex].Clear();
                    continue;
                }
                StepResult.R_Bone[i][0].Set( bone );
                // Result stores a clone because StepResult's slot 0 is overwritten on the next
                // step.
                if( UseResult ) Result.R_Bone[i][CurrentRunIndex] = StepResult.R_Bone[i][0].Clone();
                // The bone moves on to the following frame only after its state has been recorded.
                bone.NextFrame();
            }
            // モーフ
            for( int i = 0; i < morphCnt; i++ )
            {
                PEVmeSingleValueElement morph = (PEVmeSingleValueElement)m_morphList[i];
                if( !morph.Enable )
                {
                    StepResult.R_Morph[i][0].Clear();
                    if( UseResult ) Result.R_Morph[i][CurrentRunIndex].Clear();
                    continue;
                }
                StepResult.R_Morph[i][0].Set( morph );
                if( UseResult ) Result.R_Morph[i][CurrentRunIndex] = StepResult.R_Morph[i][0].Clone();
                morph.NextFrame();
            }
            // カメラ
            if( Camera.Enable )
            {
                PEVmeCamera cam = (PEVmeCamera)Camera;
                StepResult.R_Camera[0].Set( cam );
                // The camera is recorded only while enabled; nothing is cleared when it is
                // disabled.
                if( UseResult ) Result.R_Camera[CurrentRunIndex] = StepResult.R_Camera[0].Clone();
                cam.NextFrame();
            }
            // ライト
            if( _light.EventCount > 0 )
            {
                // The light is recorded based on EventCount, the same test used for lightFlg when
                // the result tables were allocated.
                StepResult.R_Light[0].Set( _light );
                if( UseResult ) Result.R_Light[CurrentRunIndex] = StepResult.R_Light[0].Clone();
                _light.NextFrame();
            }
            if( RunFrameCall != null ) RunFrameCall( this, EventArgs.Empty );

            // Advancing last makes IsRunFinish true once the next step would pass EndRunFrame.
            CurrentRunIndex++;
        }

        /// <summary> 実行が終了しているか </summary>
        public bool IsRunFinish { get { return CurrentRunIndex + BeginRunFrame > EndRunFrame; } }

        /// <summary>指定範囲のシミュレーション結果を作る</summary>
        public PEPlugin.Vme.IPEVmeResult Run( int begin, int end )
        {
            // Any exception during setup or stepping is shown in a warning dialog, and the method
            // then returns null instead of throwing.
            try
            {
                InitializeRun( begin, end, true );
                // The loop runs end - begin + 1 times; for begin 10 and end 12 that is steps 10,
                // 11 and 12, stored in Result slots 0 to 2, and if end < begin no step runs.
                for( int i = begin; i <= end; i++ ) RunStep();

                return Result;
            }
            catch( Exception e )
            {
                MessageBox.Show( "イベント実行に失敗しました." + Environment.NewLine + "> " + e.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Warning );
            }
            return null;
        }
        /// <summary>可能な限りのフレームのシミュレーション結果を作る</summary>
        public PEPlugin.Vme.IPEVmeResult Run()
        {
            // Covers frames 0 through LastFrame, the latest keyed frame of the enabled camera,
            // light and bones.
            return Run( 0, LastFrame );
        }

        /// <summary>
        /// VMDモーションの情報をVmeに設定します.
        /// </summary>
        /// <param name="ve"> VMDモーション </param>
        public void SetVmd( Vmd.IPEVmd ve )
        {
            // A motion model is built from Pmd, so the call returns at once when Pmd is null.
            if( Pmd == null ) return;

            // とりあえずある情報からトランスフォームを作る
            var mmd = ( Pmd as Pmd.PEPmd ).ToPmd();
            // The VmdModelMotion is built from the PMD in PMX form, so its bone indices line up
            // with mmd.BoneList.
            var trans = new PMDEditor.VmdModelMotion( PMDEditor.PmxConvert.PmdToPmx( mmd ) );
            var vmd = ( ve as Vmd.PEVmdClass ).ToVmd();

            // 変形をもとにデータを格納
            // ボーン・モーフ
            trans.SetVmd( vmd );
            if( trans.ExistMotions )
            {
                // Sampling uses every other motion frame: vme frame k reads motion frame 2k, so
                // for a motion LastFrame of 61, lastKeyframe is 30 and frames 0 to 30 read motion
                // frames 0, 2, …, 60.
                int lastKeyframe = trans.LastFrame / 2;
                for( int i = 0; i < Bone.Count; i++ )
                {
                    string name = Bone[i].Name;
                    // Unnamed bones cannot be matched by name and are skipped.
                    if( string.IsNullOrEmpty( name ) ) continue;
                    int index = ve.GetBoneIndex( name );
                    // Bones are matched by name to the model's bone index (the motion's own name
                    // table), and that index is then used on mmd.BoneList and trans.BoneKeys.
                    if( index < 0 || !trans.m_boneNameTable.TryGetValue( name, out index ) || trans.BoneKeys.Length <= index ) continue;
                    var boneKeys = trans.BoneKeys[index];
                    var category = mmd.BoneList[index].Kind;
                    // IK and rotate-move bones receive both position and rotation; other kinds
                    // receive rotation only, and their T track is left as it was.
                    bool poseFlg = category == PMDEditor.PMD_Bone.KindType.IK || category == PMDEditor.PMD_Bone.KindType.RotateMove;
                    for( int frame = 0; frame <= lastKeyframe; frame++ )
                    {
                        int frame_f = frame * 2;
                        if( poseFlg )
                        {
                            SlimDX.Vector3 pos;
                            SlimDX.Quaternion rot;
                            boneKeys.GetPose( frame_f, out pos, out rot );
                            Bone[i].T.Set( frame, pos );
                            Bone[i].R.Set( frame, rot );
                        }
                        else
                        {
                            SlimDX.Quaternion rot = boneKeys.GetRotate( frame_f );
                            Bone[i].R.Set( frame, rot );
                        }
                    }
                }
                for( int i = 0; i < Morph.Count; i++ )
                {
                    string name = Morph[i].Name;
                    if( string.IsNullOrEmpty( name ) ) continue;
                    int index = ve.GetMorphIndex( name );
                    // Morphs use the same name lookup as bones and the same halved sampling,
                    // writing into V.
                    if( index < 0 || !trans.m_skinNameTable.TryGetValue( name, out index ) || trans.SkinKeys.Length <= index ) continue;
                    var skinKeys = trans.SkinKeys[index];
                    for( int frame = 0; frame <= lastKeyframe; frame++ )
                    {
                        int frame_f = frame * 2;
                        Morph[i].V.Set( frame, skinKeys.GetSkinValue( frame_f ) );
                    }
                }
            }
            // カメラ
            var camMotionTrans = new PMDEditor.VmdCameraMotion();
            // Camera and light motions are read from the same VMD, independently of whether it
            // holds model motion, and each is sampled with the same halving.
            camMotionTrans.SetVmd( vmd );
            if( camMotionTrans.ExistMotions )
            {
                int lastKeyframe = camMotionTrans.LastFrame / 2;
                for( int frame = 0; frame <= lastKeyframe; frame++ )
                {
                    int frame_f = frame * 2;
                    SlimDX.Vector3 pos, tgt, up;
                    int fov;
                    camMotionTrans.GetCameraState( frame_f, out pos, out tgt, out up, out fov );
                    Camera.Pos.P.Set( frame, pos );
                    Camera.Tgt.P.Set( frame, tgt );
                    Camera.Up.P.Set( frame, up );
                    // The integer field of view from the motion is stored as a float.
                    Camera.FOV.V.Set( frame, (float)fov );
                }
            }
            // ライト
            var lightMotionTrans = new PMDEditor.VmdLightMotion();
            lightMotionTrans.SetVmd( vmd );
            if( lightMotionTrans.ExistMotions )
            {
                int lastKeyframe = lightMotionTrans.LastFrame / 2;
                for( int frame = 0; frame <= lastKeyframe; frame++ )
                {
                    int frame_f = frame * 2;
                    SlimDX.Color3 C;
                    SlimDX.Vector3 dir;
                    lightMotionTrans.GetLightState( frame_f, out C, out dir );
                    // The color is copied into a V3 before being set.
                    Light.C.Set( frame, new V3( (V3)C ) );
                    Light.D.Set( frame, dir );
                }
            }
        }

        /// <summary>
        /// IPEVmeResultのインスタンスからVMEの情報を書き込みます.
        /// </summary>
        public void SetVmeResult( IPEVmeResult result )
        {
            // A null result, or one with no frames, leaves the scene unchanged.
            if( result == null ) return;
            if( result.FrameCount <= 0 ) return;
            // Frames are written at absolute positions StartFrame + j, so a result from Run(10,
            // 12) refills frames 10 to 12.
            int st = result.StartFrame;

            // ボーン
            if( result.EnableBone && result.BoneCount > 0 && Bone.Count > 0 )
            {
                // resultの名前を取得
                string[] rdName = result.GetBoneNames();
                // ボーン名から番号を調べるディクショナリ
                var idIndex = new Dictionary<string, int>( Bone.Count );
                // Bones are matched by name, and a repeated name in Bone makes Dictionary.Add
                // throw ArgumentException.
                for( int i = 0; i < Bone.Count; i++ ) idIndex.Add( Bone[i].Name, i );

                for( int i = 0; i < result.BoneCount; i++ )
                {
                    // resultの同じ名前のボーンを見る
                    string rdname = rdName[i];
                    // Result bones with no scene bone of the same name are ignored.
                    if( idIndex.ContainsKey( rdname ) )
                    {
                        // 同じ名前のボーン情報の番号を取得
                        int boneIndex = idIndex[rdname];

                        // 対応する周期に変形情報を書き込む
                        for( int j = 0; j < result.FrameCount; j++ )
                        {
                            int frame = j + st;
                            IPEVmeBoneResult r = result.GetBoneResult( frame, i );
                            // Frames with no bone entry in the result are skipped, leaving that
                            // frame's existing keys.
                            if( r == null ) continue;

                            Bone[boneIndex].T.Set( frame, r.T );
                            Bone[boneIndex].R.Set( frame, r.R );
                            Bone[boneIndex].S.Set( frame, r.S );
                        }
                    }
                }
            }
            // モーフ
            if( result.EnableMorph && result.MorphCount > 0 && Morph.Count > 0 )
            {
                // resultの名前を取得
                string[] rdName = result.GetMorphNames();
                // モーフ名から番号を調べるディクショナリ
                var idIndex = new Dictionary<string, int>( Morph.Count );
                // Same name matching as for bones, with the same rule for repeated names.
                for( int i = 0; i < Morph.Count; i++ ) idIndex.Add( Morph[i].Name, i );

                for( int i = 0; i < result.MorphCount; i++ )
                {
                    // resultの同じ名前のモーフを見る
                    string rdname = rdName[i];
                    if( idIndex.ContainsKey( rdname ) )
                    {
                        // 同じ名前のモーフ情報の番号を取得
                        int morphIndex = idIndex[rdname];

                        // 対応する周期に変形情報を書き込む
                        for( int j = 0; j < result.FrameCount; j++ )
                        {
                            int frame = j + st;
                            IPEVmeMorphResult r = result.GetMorphResult( frame, i );
                            if( r == null ) continue;

                            Morph[morphIndex].V.Set( frame, r.V );
                        }
                    }
                }
            }

            // カメラ
            if( result.EnableCamera )
            {
                // Camera and light are copied frame by frame only when the result reports that
                // they were recorded.
                for( int i = 0; i < result.FrameCount; i++ )
                {
                    int frame = i + st;
                    IPEVmeCameraResult r = result.GetCameraResult( frame );
                    if( r == null ) continue;

                    Camera.Pos.P.Set( frame, r.Pos );
                    Camera.Tgt.P.Set( frame, r.Tgt );
                    Camera.Up.P.Set( frame, r.Up );
                    Camera.FOV.V.Set( frame, r.FOV );
                }
            }

            // ライト
            if( result.EnableLight )
            {
                for( int i = 0; i < result.FrameCount; i++ )
                {
                    int frame = i + st;
                    IPEVmeLightResult r = result.GetLightResult( frame );
                    if( r == null ) continue;

                    Light.C.Set( frame, r.C );
                    Light.D.Set( frame, r.D );
                }
            }
        }

        /// <summary>
        /// 3DViewにおけるビューワ部を起動させます.
        /// </summary>
        public bool Preview( PEVmePreviewOption option = null )
        {
            // The viewer model is chosen by the flag set by the last Init or InitFromPmx; with
            // neither flag set, false is returned.
            if( EnablePmd ) return Preview( Pmd, option );
            else if( EnablePmx ) return Preview( Pmx, option );
            else return false;
        }
        /// <summary>
        /// 3DViewにおけるビューワ部を起動させます.
        /// </summary>
        /// <param name="pmd">使用するモデル.nullの場合は初期化していたモデル</param>
        /// <returns>ビューワが接続されていない場合はfalse</returns>
        public bool Preview( Pmd.IPEPmd pmd, PEVmePreviewOption option = null )
        {
            // Returns false when no viewer is connected.
            if( ViewConnector == null ) return false;
            if( option == null ) option = new PEVmePreviewOption( 0, LastFrame, false );
            // A null model falls back to the one stored by Init.
            if( pmd == null ) pmd = Pmd;

            int st = 0;
            // A non-positive begin means 0 and a non-positive end means LastFrame; an option end
            // of 0 on a scene keyed up to frame 120 previews 0 to 120.
            if( option.BeginFrame > 0 ) st = option.BeginFrame;
            int ed = 0;
            if( option.EndFrame > 0 ) ed = option.EndFrame;
            else ed = LastFrame;

            Preview( pmd, this, st, ed, option );
            return true;
        }
        /// <summary>
        /// 3DViewにおけるビューワ部を起動させます.
        /// </summary>
        /// <param name="pmx">使用するモデル.nullの場合は初期化していたモデル</param>
        /// <returns>ビューワが接続されていない場合はfalse</returns>
        public bool Preview( Pmx.IPXPmx pmx, PEVmePreviewOption option = null )
        {
            // Same flow as the PMD overload, for a PMX model.
            if( ViewConnector == null ) return false;
            if( option == null ) option = new PEVmePreviewOption( 0, LastFrame, false );
            if( pmx == null ) pmx = Pmx;

            int st = 0;
            if( option.BeginFrame > 0 ) st = option.BeginFrame;
            int ed = 0;
            if( option.EndFrame > 0 ) ed = option.EndFrame;
            else ed = LastFrame;

            Preview( pmx, this, st, ed, option );
            return true;
        }

        public static void Preview( Pmd.IPEPmd pmd, IPEVme vme, int begin, int end, PEVmePreviewOption option )
        {
            if( ViewConnector == null ) return;
            GC.Collect();
            // The viewer is booted with the model first, then given the vme and frame range and
            // the bone-display option, and only then started.
            ViewConnector.BootupVmdView( pmd, null );
            ViewConnector.SetVmeEvent( vme, begin, end );
            ViewConnector.ShowBoneVmdView = option.ShowBone;
            ViewConnector.PlayVmdView();
        }
        public static void Preview( Pmx.IPXPmx pmx, IPEVme vme, int begin, int end, PEVmePreviewOption option )
        {
            if( ViewConnector == null ) return;
            GC.Collect();
            ViewConnector.BootupVmdView( pmx, null );
            ViewConnector.SetVmeEvent( vme, begin, end );
            ViewConnector.ShowBoneVmdView = option.ShowBone;
            ViewConnector.PlayVmdView();
        }

        /// <summary>
        /// Static, so one connector is shared by every instance, and each Preview does nothing or
        /// returns false while it is null.
        /// </summary>
        public static View.IPEPMDViewConnector ViewConnector { get; set; }
        #endregion

        //========================================================================================
    }
}
