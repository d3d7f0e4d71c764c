/*
 * Keeps undo and redo history for one Pmx model as stacks of buffers, each holding a type tag, a
 * copied piece of model state and an index. A caller records the current state through SetUndo
 * before editing; this clears the redo stack and may trim old entries once MaxUndoSize is reached.
 * Undo and Redo each pop a buffer and first capture the model's present state of the same kind
 * into the opposite stack through GetRedoBuffer. Only then does UpdatePMD write the popped data
 * back. Group buffers nest other buffers and are captured and applied recursively. Events report
 * stack changes, completed undo/redo steps, and requests to build buffers of the User type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Collections;

using PEPlugin;
using PEPlugin.Pmd;
using PEPlugin.Pmx;

namespace PMDEditor
{
    /// <summary>
    /// Undo/Redo用の情報を保持するバッファです
    /// </summary>
    public class PmdUndoBuffer
    {
        /// <summary>
        /// Selects how Data is read in UpdatePMD: a whole model, a single element, a list copy, an
        /// IndexArrayData, a remap buffer or an array of nested buffers.
        /// </summary>
        public PmdUndoType Type;
        public object Data;
        /// <summary>
        /// Meaning depends on Type: the element position for single-element types, the element
        /// count for Group, 0 for Vertexs, and -1 when ConvertUndoBuffer gets no index.
        /// </summary>
        public int Index;

        public PmdUndoBuffer() { }
        public PmdUndoBuffer(PmdUndoType type, object data, int index)
        {
            this.Type = type;
            this.Data = data;
            this.Index = index;
        }

        /// <summary>
        /// インデックス配列のリストを持つバッファの取得
        /// </summary>
        /// <returns></returns>
        public IndexArrayData GetIndexArrayData()
        {
            // For any other Data, the fallback is a default struct whose Indexs and Array are both
            // null.
            if (this.Data is IndexArrayData) { return (IndexArrayData)this.Data; }
            return new IndexArrayData();
        }

        /// <summary>
        /// Indexs and Array are parallel, so Array[i] holds the saved element for model position
        /// Indexs[i].
        /// </summary>
        public struct IndexArrayData
        {
            public int[] Indexs;
            public object Array;
        }
    }
}

namespace PMDEditor
{
    /// <summary>
    /// Undo機能管理クラス
    /// </summary>
    public class PmdUndoManager
    {
        #region Value
        /// <summary>
        /// 現在参照してるPMXデータ
        /// </summary>
        public Pmx m_pmx;

        /// <summary>
        /// Undo情報
        /// </summary>
        public Stack<PmdUndoBuffer> m_undo = new Stack<PmdUndoBuffer>();

        /// <summary>
        /// Redo情報
        /// </summary>
        public Stack<PmdUndoBuffer> m_redo = new Stack<PmdUndoBuffer>();
        #endregion

        #region Event
        /// <summary>
        /// Undoのスタックが変更されたイベント
        /// </summary>
        public event EventHandler UndoChanged;
        /// <summary>
        /// Redoのスタックが変更されたイベント
        /// </summary>
        public event EventHandler RedoChanged;

        /// <summary>
        /// Undoの実行要求時に発生
        /// </summary>
        public event EventHandler<PmdUndoEventArgs> UndoProc;
        /// <summary>
        /// Redoの実行要求時に発生
        /// </summary>
        public event EventHandler<PmdUndoEventArgs> RedoProc;
        /// <summary>
        /// 条件に合致する時に発生させる事で自前Undo型をこのマネージャにて追加できます
        /// </summary>
        public event EventHandler<PmdUndoEventArgs> UserConvert;
        #endregion

        #region Property
        /// <summary>
        /// Undoのスタック数
        /// </summary>
        public int UndoCount
        {
            get
            {
                if (m_undo == null) { return 0; }
                return m_undo.Count;
            }
        }
        /// <summary>
        /// Redoのスタック数
        /// </summary>
        public int RedoCount
        {
            get
            {
                if (m_redo == null) { return 0; }
                return m_redo.Count;
            }
        }
        /// <summary>
        /// Undo機能の保存可能な最大数
        /// </summary>
        public int MaxUndoSize { get; set; }
        /// <summary>
        /// 保存上限数に達してCountDown中であるか(Undo時に取り出した分は考慮してない為正しくない)
        /// </summary>
        public bool IsCutDown { get; set; }
        /// <summary>
        /// CountDown発生時に保存しておく最大数
        /// </summary>
        public int CutDownSize { get; set; }
        #endregion

        #region Method
        public PmdUndoManager(Pmx pmx)
        {
            // A negative limit disables trimming, because RepairUndoSize returns early when either
            // MaxUndoSize or CutDownSize is below zero.
            MaxUndoSize = -1;
            CutDownSize = -1;
            IsCutDown = false;

            // No handlers can be attached yet during construction, so the change events raised by
            // Clear inside SetPMX reach nobody here.
            SetPMX(pmx);
        }

        /// <summary>
        /// マネージャが参照するPMXをセットして初期化します
        /// </summary>
        /// <param name="pmx"></param>
        public void SetPMX(Pmx pmx)
        {
            // Clearing comes first because stored buffers refer to positions and data of the
            // previous model and would be wrong to apply to a new one.
            Clear();
            m_pmx = pmx;
        }

        /// <summary>
        /// スタックをクリアします
        /// </summary>
        public void Clear()
        {
            m_undo.Clear();
            m_redo.Clear();
            IsCutDown = false;

            if (UndoChanged != null) UndoChanged(this, EventArgs.Empty);
            if (RedoChanged != null) RedoChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Undoにバッファを積み上げます
        /// </summary>
        /// <param name="buf">Undo情報</param>
        public void SetUndo(PmdUndoBuffer buf)
        {
            // A newly recorded edit starts a new branch of history, so the redo entries are
            // dropped after the push.
            PushUndo(buf);

            m_redo.Clear();
            if (RedoChanged != null) RedoChanged(this, EventArgs.Empty);
        }

        public void SetUndo(params PmdUndoBuffer[] buf)
        {
            // An empty call records nothing; a single buffer is pushed as-is, because
            // CreateGroupBuffer returns it unwrapped.
            if (buf.Length <= 0) { return;}
            SetUndo(CreateGroupBuffer(buf));
        }

        /// <summary>
        /// Undoにバッファを積み上げます
        /// </summary>
        /// <param name="type">Undo種類</param>
        /// <param name="index">Index</param>
        public void SetUndo(PmdUndoType type, int index)
        {
            // The buffer copies the model as it is now, so this has to be called before the edit
            // it is meant to undo.
            PmdUndoBuffer buf = ConvertUndoBuffer(type, index);
            
            SetUndo(buf);
        }

        /// <summary>
        /// タイプとインデックスからUndoBufferを生成する
        /// </summary>
        /// <param name="type"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public PmdUndoBuffer ConvertUndoBuffer(PmdUndoType type, int index = -1)
        {
            // List and whole-model types ignore index. Single-element types use it as a list
            // position, so the default -1 is only valid for those list and whole-model types.
            PmdUndoBuffer buf = new PmdUndoBuffer();
            buf.Type = type;
            buf.Index = index;

            switch (type)
            {
                case PmdUndoType.All:
                    buf.Data = new Pmx(m_pmx); break;
                case PmdUndoType.Header:
                    buf.Data = m_pmx.Header.Clone(); break;
                case PmdUndoType.ModelInfo:
                    buf.Data = m_pmx.ModelInfo.Clone(); break;

                case PmdUndoType.Vertex:
                    buf.Data = m_pmx.VertexList[index].Clone(); break;
                case PmdUndoType.VertexList:
                    buf.Data = PmdProc.CloneList(m_pmx.VertexList); break;
                case PmdUndoType.Face:
                    // Face entries are plain ints, so the value itself is the copy and no Clone is
                    // needed.
                    buf.Data = m_pmx.FaceList[index]; break;
                case PmdUndoType.FaceList:
                // FacePart keeps a copy of the whole face list, exactly like FaceList.
                case PmdUndoType.FacePart:
                    buf.Data = PmdProc.CloneList_ValueType(m_pmx.FaceList); break;
                case PmdUndoType.Material:
                    buf.Data = m_pmx.MaterialList[index].Clone(); break;
                case PmdUndoType.MaterialList:
                    buf.Data = PmdProc.CloneList(m_pmx.MaterialList); break;
                case PmdUndoType.Bone:
                // IK shares the Bone path: the whole bone at index is copied.
                case PmdUndoType.IK:
                    buf.Data = m_pmx.BoneList[index].Clone(); break;
                case PmdUndoType.BoneList:
                    buf.Data = PmdProc.CloneList(m_pmx.BoneList); break;
                case PmdUndoType.Morph:
                    buf.Data = m_pmx.MorphList[index].Clone(); break;
                case PmdUndoType.MorphList:
                    buf.Data = PmdProc.CloneList(m_pmx.MorphList); break;
                case PmdUndoType.ExpList:
                    // Without an expression node, a bare object is stored; UpdatePMD's "as
                    // PmxNode" then yields null and restores nothing.
                    if (m_pmx.ExpNode != null) { buf.Data = m_pmx.ExpNode.Clone(); }
                    else { buf.Data = new object(); }
                    break;
                case PmdUndoType.Node:
                    buf.Data = m_pmx.NodeList[index].Clone(); break;
                case PmdUndoType.NodeList:
                    buf.Data = PmdProc.CloneList(m_pmx.NodeList); break;
                case PmdUndoType.Body:
                    buf.Data = m_pmx.BodyList[index].Clone(); break;
                case PmdUndoType.BodyList:
                    buf.Data = PmdProc.CloneList(m_pmx.BodyList); break;
                case PmdUndoType.Joint:
                    buf.Data = m_pmx.JointList[index].Clone(); break;
                case PmdUndoType.JointList:
                    buf.Data = PmdProc.CloneList(m_pmx.JointList); break;

                case PmdUndoType.RemapMaterial:
                    // Remap types replace the plain buffer with a subclass built from the model,
                    // keeping the caller's index and setting Type explicitly.
                    buf = new PmdRemapMaterialUndoBuffer(m_pmx) { Type = PmdUndoType.RemapMaterial, Index = buf.Index };
                    break;
                case PmdUndoType.RemapBone:
                    buf = new PmdRemapBoneUndoBuffer(m_pmx) { Type = PmdUndoType.RemapBone, Index = buf.Index };
                    break;
                case PmdUndoType.RemapMorph:
                    buf = new PmdRemapMorphUndoBuffer(m_pmx) { Type = PmdUndoType.RemapMorph, Index = buf.Index };
                    break;
                case PmdUndoType.RemapBody:
                    buf = new PmdRemapBodyUndoBuffer(m_pmx) { Type = PmdUndoType.RemapBody, Index = buf.Index };
                    break;

                // 明示的にユーザー変換のタイプが来た場合の処理
                case PmdUndoType.User:
                    // The buffer is handed to UserConvert handlers and then returned; with no
                    // handler attached its Data stays null.
                    if (UserConvert != null)
                    {
                        PmdUndoEventArgs e = new PmdUndoEventArgs(buf, null);
                        UserConvert(this, e);
                    }
                    break;
            }

            return buf;
        }

        /// <summary>
        /// バッファを纏めて処理できるバッファにします
        /// </summary>
        /// <param name="bufs"></param>
        /// <returns></returns>
        public PmdUndoBuffer CreateGroupBuffer(params PmdUndoBuffer[] bufs)
        {
            // An empty input becomes a Null-typed buffer, and UpdatePMD has no case for that type,
            // so applying it changes nothing.
            if (bufs.Length <= 0) { return new PmdUndoBuffer(PmdUndoType.Null, null, 0); }
            // A single buffer is returned unchanged rather than wrapped, so a one-element group
            // never appears on the stack.
            if (bufs.Length == 1) { return bufs[0]; }

            PmdUndoBuffer buf = new PmdUndoBuffer();
            int count = bufs.Length;
            List<PmdUndoBuffer> list = new List<PmdUndoBuffer>();
            for (int i = 0; i < count; i++) { list.Add(bufs[i]); }
            buf.Type = PmdUndoType.Group;
            // UpdatePMD loops by this count, while GetRedoBuffer loops by the array length; the
            // two match because both are set from bufs.Length here.
            buf.Index = count;
            buf.Data = list.ToArray();

            return buf;
        }

        /// <summary>
        /// Undo上の末尾のデータを最新のバッファと共にまとめたバッファにして置き換えます
        /// </summary>
        /// <param name="add">追加する</param>
        public void AppendGroup_UndoBuffer(PmdUndoBuffer add)
        {
            // Peek throws on an empty stack, so at least one undo entry must already exist before
            // appending.
            PmdUndoBuffer first = m_undo.Peek();
            // An existing group is extended rather than nested; for example, a group of 2 plus add
            // becomes a flat group of 3. Any other top entry is paired with add in a new 2-element
            // group.
            if (first.Type == PmdUndoType.Group)
            {
                int count = first.Index;
                PmdUndoBuffer[] bufs = (PmdUndoBuffer[])first.Data;
                PmdUndoBuffer[] bufs_n = new PmdUndoBuffer[count + 1];
                for (int i = 0; i < count; i++) { bufs_n[i] = bufs[i]; }
                bufs_n[count] = add;
                PmdUndoBuffer newBf = CreateGroupBuffer(bufs_n);
                m_undo.Pop();
                m_undo.Push(newBf);
            }
            else
            {
                PmdUndoBuffer newBf = CreateGroupBuffer(first, add);
                m_undo.Pop();
                m_undo.Push(newBf);
            }

            // Only UndoChanged is raised, and redo is left untouched, unlike SetUndo; the stack
            // depth stays the same because the top is replaced.
            if (UndoChanged != null) UndoChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// 特定の位置の頂点群を保存したバッファを生成
        /// </summary>
        /// <param name="indices"></param>
        /// <returns></returns>
        public PmdUndoBuffer CreateVertexsBuffer(int[] indices)
        {
            PmdUndoBuffer buf = new PmdUndoBuffer();
            int count = indices.Length;

            PmdUndoBuffer.IndexArrayData data;
            // The caller's array itself is kept, so changing it afterwards also changes which
            // positions this buffer restores.
            data.Indexs = indices;

            var vxList = m_pmx.VertexList;
            var array = new PmxVertex[count];
            // Each listed vertex is cloned in the order given; for example, indices {5, 2} store
            // clones of vertex 5 and then vertex 2 at Array[0] and Array[1].
            for (int i = 0; i < count; i++) { array[i] = vxList[indices[i]].Clone(); }
            data.Array = array;

            buf.Type = PmdUndoType.Vertexs;
            buf.Index = 0;
            buf.Data = data;

            return buf;
        }
        /// <summary>
        /// 特定の位置の頂点群を保存したバッファを生成
        /// </summary>
        /// <param name="vxList">指定の頂点群</param>
        /// <param name="indices"></param>
        /// <returns></returns>
        public PmdUndoBuffer CreateVertexsBuffer(List<PmxVertex> vxList, int[] indices)
        {
            PmdUndoBuffer buf = new PmdUndoBuffer();
            int count = indices.Length;

            PmdUndoBuffer.IndexArrayData data;
            data.Indexs = indices;

            var array = new PmxVertex[count];
            // Same as the other overload, but vertices are read from the given list instead of
            // m_pmx, so the indices must be valid for that list.
            for (int i = 0; i < count; i++) { array[i] = vxList[indices[i]].Clone(); }
            data.Array = array;

            buf.Type = PmdUndoType.Vertexs;
            buf.Index = 0;
            buf.Data = data;

            return buf;
        }

        /// <summary>
        /// Undo用の情報をスタックに積む
        /// </summary>
        /// <param name="buf">積む情報</param>
        public void PushUndo(PmdUndoBuffer buf)
        {
            // Trimming runs before the push, so after a cut the stack holds CutDownSize entries
            // plus the new one.
            RepairUndoSize();

            m_undo.Push(buf);
            if (UndoChanged != null) UndoChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Undoの保存数が上限に達していれば保存数を切り詰めます
        /// </summary>
        public void RepairUndoSize()
        {
            if (MaxUndoSize < 0) { return; }
            if (CutDownSize < 0) { return; }
            int nowsize = m_undo.Count;
            // Trimming only starts once the count has reached MaxUndoSize; for example, with a
            // maximum of 100 and 99 entries, nothing happens.
            if (nowsize < MaxUndoSize) { return; }

            // ToArray lists entries top first, so copying the first CutDownSize keeps the newest
            // ones; for example, with 100 entries and CutDownSize 50, entries 0 to 49 are kept.
            var dataAry = m_undo.ToArray();
            int size = CutDownSize;
            var dataArySize = new PmdUndoBuffer[size];
            Array.Copy(dataAry, 0, dataArySize, 0, Math.Min(dataAry.Length, size));
            // The Stack constructor pushes items in array order, so reversing puts the oldest kept
            // entry at the bottom and the newest back on top.
            Array.Reverse(dataArySize);
            // The field now holds a new stack instance, so code that kept the old m_undo reference
            // no longer sees the history.
            m_undo = new Stack<PmdUndoBuffer>(dataArySize);

            IsCutDown = true;
        }

        /// <summary>
        /// Writes a buffer's stored data back into m_pmx. Single-element types put the buffer's own
        /// object into the list without cloning it, so that object becomes part of the model.
        /// </summary>
        public void UpdatePMD(PmdUndoBuffer buf)
        {
            switch (buf.Type)
            {
                case PmdUndoType.All:
                    PmxEdit.UpdateAll(m_pmx, buf.Data as Pmx); break;
                case PmdUndoType.Header:
                    PmxEdit.UpdateHeader(m_pmx, buf.Data as PmxHeader); break;
                case PmdUndoType.ModelInfo:
                    PmxEdit.UpdateModelInfo(m_pmx, buf.Data as PmxModelInfo); break;

                case PmdUndoType.Vertex:
                    m_pmx.VertexList[buf.Index] = (PmxVertex)buf.Data; break;
                case PmdUndoType.Vertexs:
                {
                    // Each saved vertex goes back to its recorded position; positions are used as
                    // stored and are not checked against the current list size.
                    var indx = buf.GetIndexArrayData();
                    int count = indx.Indexs.Length;
                    var array = (PmxVertex[])indx.Array;
                    for (int i = 0; i < count; i++ )
                    {
                        m_pmx.VertexList[indx.Indexs[i]] = array[i];
                    }
                }
                    break;
                case PmdUndoType.VertexList:
                    PmxEdit.UpdateVertexList(m_pmx, buf.Data as List<PmxVertex>); break;
                case PmdUndoType.Face:
                    m_pmx.FaceList[buf.Index] = (int)buf.Data; break;
                case PmdUndoType.FaceList:
                case PmdUndoType.FacePart:
                    PmxEdit.UpdateFaceList(m_pmx, buf.Data as List<int>); break;
                case PmdUndoType.Material:
                    m_pmx.MaterialList[buf.Index] = (PmxMaterial)buf.Data; break;
                case PmdUndoType.MaterialList:
                    PmxEdit.UpdateMaterialList(m_pmx, buf.Data as List<PmxMaterial>); break;
                case PmdUndoType.Bone:
                case PmdUndoType.IK:
                    m_pmx.BoneList[buf.Index] = (PmxBone)buf.Data; break;
                case PmdUndoType.BoneList:
                    PmxEdit.UpdateBoneList(m_pmx, buf.Data as List<PmxBone>); break;
                case PmdUndoType.Morph:
                    m_pmx.MorphList[buf.Index] = (PmxMorph)buf.Data; break;
                case PmdUndoType.MorphList:
                    PmxEdit.UpdateMorphList(m_pmx, buf.Data as List<PmxMorph>); break;
                case PmdUndoType.ExpList:
                    // Only the element list of the existing expression node is replaced, so the
                    // node object the model refers to stays the same.
                    if (m_pmx.ExpNode != null)
                    {
                        var node = buf.Data as PmxNode;
                        if (node != null)
                        {
                            m_pmx.ExpNode.ElementList.Clear();
                            m_pmx.ExpNode.ElementList.AddRange(node.ElementList);
                        }
                    }
                    break;
                case PmdUndoType.Node:
                    m_pmx.NodeList[buf.Index] = (PmxNode)buf.Data;
                    // After any node change the model's system nodes are refreshed from the
                    // updated node list.
                    m_pmx.UpdateSystemNode();
                    break;
                case PmdUndoType.NodeList:
                    PmxEdit.UpdateNodeList(m_pmx, buf.Data as List<PmxNode>);
                    m_pmx.UpdateSystemNode();
                    break;
                case PmdUndoType.Body:
                    m_pmx.BodyList[buf.Index] = (PmxBody)buf.Data; break;
                case PmdUndoType.BodyList:
                    PmxEdit.UpdateBodyList(m_pmx, buf.Data as List<PmxBody>); break;
                case PmdUndoType.Joint:
                    m_pmx.JointList[buf.Index] = (PmxJoint)buf.Data; break;
                case PmdUndoType.JointList:
                    PmxEdit.UpdateJointList(m_pmx, buf.Data as List<PmxJoint>); break;

                case PmdUndoType.RemapMaterial:
                    PmdRemapMaterialUndoBuffer.ResetIndex((PmdRemapMaterialUndoBuffer)buf, m_pmx);
                    break;
                case PmdUndoType.RemapBone:
                    PmdRemapBoneUndoBuffer.ResetIndex((PmdRemapBoneUndoBuffer)buf, m_pmx);
                    break;
                case PmdUndoType.RemapMorph:
                    PmdRemapMorphUndoBuffer.ResetIndex((PmdRemapMorphUndoBuffer)buf, m_pmx);
                    break;
                case PmdUndoType.RemapBody:
                    PmdRemapBodyUndoBuffer.ResetIndex((PmdRemapBodyUndoBuffer)buf, m_pmx);
                    break;
                
                // グループタイプは再帰的に処理
                case PmdUndoType.Group:
                {
                    // Entries are applied last to first, reversing the order they were recorded.
                    // When two entries touch the same data, the earliest-recorded one is written
                    // last and its state wins.
                    int count = buf.Index;
                    var bufs = (PmdUndoBuffer[])buf.Data;
                    for(int i = count - 1; i >= 0; i--)
                    {
                        UpdatePMD(bufs[i]);
                    }
                }
                    break;
            }
        }

        /// <summary>
        /// Undo処理を行なう
        /// </summary>
        public void Undo()
        {
            // An empty stack makes Undo a no-op with no events.
            if (m_undo.Count <= 0) { return; }

            var buf = m_undo.Pop();
            if (UndoChanged != null) UndoChanged(this, EventArgs.Empty);

            // Redo情報の作成
            var rdobf = GetRedoBuffer(buf);
            PushRedu(rdobf);

            // 取得したBufferに置き換える
            UpdatePMD(buf);

            if (UndoProc != null)
            {
                // Handlers get the applied undo buffer together with the redo buffer that was just
                // recorded.
                PmdUndoEventArgs e = new PmdUndoEventArgs(buf, rdobf);
                UndoProc(this, e);
            }
        }

        /// <summary>
        /// Redo情報を得ます
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        public PmdUndoBuffer GetRedoBuffer(PmdUndoBuffer buf)
        {
            // Without a model nothing can be copied, so null is returned, and Undo and Redo would
            // push that null onto the opposite stack.
            if (m_pmx == null) { return null; }
            PmdUndoBuffer rdobf = null;

            // グループタイプ
            if (buf.Type == PmdUndoType.Group)
            {
                List<PmdUndoBuffer> bufList = new List<PmdUndoBuffer>();
                var bufs = (PmdUndoBuffer[])buf.Data;
                // Each member is captured in the same order, so the redo group mirrors the undo
                // group's structure and is applied in the same reverse order.
                for (int i = 0; i < bufs.Length; i++) { bufList.Add(GetRedoBuffer(bufs[i])); }
                rdobf = CreateGroupBuffer(bufList.ToArray());
            }
            else if(buf.Type == PmdUndoType.Vertexs)
            {
                var data = buf.GetIndexArrayData();
                // The same vertex positions are copied again from the current model.
                rdobf = CreateVertexsBuffer(data.Indexs);
            }
            else
            {
                // Other types are re-captured through ConvertUndoBuffer with the same type and
                // index; for User this raises UserConvert again.
                rdobf = ConvertUndoBuffer(buf.Type, buf.Index);
            }

            return rdobf;
        }

        /// <summary>
        /// Redo用の情報をスタックに積む
        /// </summary>
        /// <param name="buf">積む情報</param>
        public void PushRedu(PmdUndoBuffer buf)
        {
            // The redo stack has no size limit; it is only cleared by SetUndo and Clear.
            m_redo.Push(buf);
            if (RedoChanged != null) RedoChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Redo処理を行なう
        /// </summary>
        public void Redo()
        {
            if (m_redo.Count <= 0) { return; }

            var buf = m_redo.Pop();
            if (RedoChanged != null) RedoChanged(this, EventArgs.Empty);

            // Undo情報の作成
            var udobf = GetRedoBuffer(buf);
            // PushUndo is used instead of SetUndo so that the remaining redo entries survive; it
            // may still trim the undo stack.
            PushUndo(udobf);

            // 取得したBufferに置き換える
            UpdatePMD(buf);

            if (RedoProc != null)
            {
                // The argument order matches UndoProc, undo buffer first, so here the first is the
                // newly recorded undo state and the second is the applied redo buffer.
                PmdUndoEventArgs e = new PmdUndoEventArgs(udobf, buf);
                RedoProc(this, e);
            }
        }

        #endregion

    }
}
