/*
 * Carries out edits on a loaded PMX model. An instance holds the model and a
 * PmxObjectIndexManager, whose index-to-reference table SetPmx and UpdatePmxTable rebuild. The
 * static methods work on any Pmx passed in: they replace whole lists, and insert, remove, swap or
 * join materials, bones, morphs, display nodes, bodies and joints. The UpdateItem_ methods copy
 * one field, picked by a PmxEditItem, from a source object onto a target. Most editing methods
 * check their input and return false first. They then push undo buffers to the optional
 * PmdUndoManager before changing anything, and call updateProc only on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PEPlugin;
using SlimDX;

namespace PMDEditor
{
    /// <summary>
    /// An instance only keeps a model and its index table. The editing operations are static and
    /// take the Pmx to change as their first argument, so they work on any model, not only the one
    /// held here.
    /// </summary>
    public class PmxEdit
    {
        /// <summary>
        /// Mainフォームで管理しているPmxデータ
        /// </summary>
        public Pmx Pmx { get { return this.pmx; } set { this.pmx = value; } }
        /// <summary>
        /// Backing field of the Pmx property. Writing this field or the property does not rebuild
        /// ObjectIndexManager; only SetPmx does that.
        /// </summary>
        public Pmx pmx;

        /// <summary>
        /// Pmxデータのインデックス管理
        /// Pmx内の各オブジェクト間の参照は「Index {set;get;}」でリンク保持
        /// 必要なインデックスはPmxEditで管理
        /// </summary>
        public PmxObjectIndexManager ObjectIndexManager { get { return this.objIndexMgr; } set { this.objIndexMgr = value; } }
        /// <summary>
        /// Backing field of ObjectIndexManager. SetPmx replaces it with a new manager on every
        /// call, so code still holding an earlier manager keeps that manager's old table.
        /// </summary>
        public PmxObjectIndexManager objIndexMgr;

        /// <summary>
        /// Pmxの編集実施系統
        /// </summary>
        public PmxEdit(Pmx pmx)
        {
            // Goes through SetPmx, so constructing and later reassigning a model follow the same
            // path: store the model, create a new index manager, build the full table.
            this.SetPmx(pmx);

        }

        /// <summary>
        /// The order matters. The model has to be stored and the new manager created before
        /// UpdatePmxTable runs, because that call builds the manager's table from this.Pmx.
        /// </summary>
        public void SetPmx(Pmx pmx)
        {
            this.Pmx = pmx;
            this.ObjectIndexManager = new PmxObjectIndexManager();
            // ObjectType.All builds the table for every object kind in one call, so the new
            // manager starts complete.
            this.UpdatePmxTable(PmxObjectIndexManager.ObjectType.All);
        }

        /// <summary>
        /// Builds the index-to-reference table on the current manager for the chosen kind. A caller
        /// can pass a single ObjectType after changing one list; the default covers all kinds. A
        /// manager must already exist, which the constructor ensures through SetPmx.
        /// </summary>
        public void UpdatePmxTable(PmxObjectIndexManager.ObjectType obj = PmxObjectIndexManager.ObjectType.All)
        {
            this.ObjectIndexManager.CreateTable_IxToRef(this.Pmx, obj);
        }

        /// <summary>
        /// 全リストを複製
        /// </summary>
        public static void UpdateAll(Pmx pmx, Pmx src)
        {
            // Loads src into the existing pmx object through FromPmx. The target instance itself
            // is kept, so anything else holding this Pmx sees the new content.
            pmx.FromPmx(src);
        }

        /// <summary>
        /// 編集メニューのPmdItem直接操作
        /// </summary>
        public static void UpdateHeader(Pmx pmx, PmxHeader header)
        {
            // Only the Header object inside pmx is updated through FromHeader; the Header
            // reference itself is not replaced.
            pmx.Header.FromHeader(header);
        }

        /// <summary>
        /// Sets exactly four fields: ModelName, ModelNameE, Comment and CommentE. Every other
        /// member of pmx.ModelInfo stays as it was.
        /// </summary>
        public static void UpdateModelInfo(Pmx pmx, PmxModelInfo info)
        {
            pmx.ModelInfo.ModelName = info.ModelName;
            pmx.ModelInfo.ModelNameE = info.ModelNameE;
            pmx.ModelInfo.Comment = info.Comment;
            pmx.ModelInfo.CommentE = info.CommentE;
        }

        /// <summary>
        /// Replaces the contents in place rather than swapping in a new List object, so anything
        /// holding pmx.VertexList sees the change. The seven list methods below follow the same
        /// Clear, Capacity, AddRange pattern. None of them rebuilds the index table; callers that
        /// need it refreshed call UpdatePmxTable.
        /// </summary>
        public static void UpdateVertexList(Pmx pmx, List<PmxVertex> list)
        {
            pmx.VertexList.Clear();
            // Capacity is set after Clear because setting it below Count throws. With Count at
            // zero any size is accepted, and sizing it to list.Count lets AddRange fill the
            // backing array without growing it again.
            pmx.VertexList.Capacity = list.Count;
            pmx.VertexList.AddRange(list);
        }

        /// <summary>
        /// The face list is a flat list of vertex indices held as plain ints. This is the same
        /// layout that UpdateItem_Face writes at fx, fx + 1 and fx + 2.
        /// </summary>
        public static void UpdateFaceList(Pmx pmx, List<int> list)
        {
            pmx.FaceList.Clear();
            pmx.FaceList.Capacity = list.Count;
            pmx.FaceList.AddRange(list);
        }

        public static void UpdateMaterialList(Pmx pmx, List<PmxMaterial> list)
        {
            pmx.MaterialList.Clear();
            pmx.MaterialList.Capacity = list.Count;
            pmx.MaterialList.AddRange(list);
        }

        /// <summary>
        /// Replacing bones this way changes neither the morph offsets, IK links nor node elements
        /// that refer to bones by index, nor the index table. Use InsertBone or RemoveBones when
        /// those must follow.
        /// </summary>
        public static void UpdateBoneList(Pmx pmx, List<PmxBone> list)
        {
            pmx.BoneList.Clear();
            pmx.BoneList.Capacity = list.Count;
            pmx.BoneList.AddRange(list);
        }

        public static void UpdateMorphList(Pmx pmx, List<PmxMorph> list)
        {
            pmx.MorphList.Clear();
            pmx.MorphList.Capacity = list.Count;
            pmx.MorphList.AddRange(list);
        }

        public static void UpdateNodeList(Pmx pmx, List<PmxNode> list)
        {
            pmx.NodeList.Clear();
            pmx.NodeList.Capacity = list.Count;
            pmx.NodeList.AddRange(list);
        }

        public static void UpdateBodyList(Pmx pmx, List<PmxBody> list)
        {
            pmx.BodyList.Clear();
            pmx.BodyList.Capacity = list.Count;
            pmx.BodyList.AddRange(list);
        }

        public static void UpdateJointList(Pmx pmx, List<PmxJoint> list)
        {
            pmx.JointList.Clear();
            pmx.JointList.Capacity = list.Count;
            pmx.JointList.AddRange(list);
        }

        /// <summary>
        /// 複数の材質を結合
        /// </summary>
        public static bool JoinMaterials(Pmx pmx, int[] ix, PmdUndoManager m = null, Action updateProc = null)
        {
            // Zero or one index leaves nothing to join, so false is returned before any undo entry
            // is made.
            if (ix.Length <= 1) return false;

            // The material remap, face part and material list buffers are captured before
            // PmdProc.JoinMaterials changes the model, and are pushed as one group. A single undo
            // step then covers all three.
            if (m != null)
            {
                PmdUndoBuffer buf = m.ConvertUndoBuffer(PmdUndoType.RemapMaterial);
                PmdUndoBuffer buf2 = m.ConvertUndoBuffer(PmdUndoType.FacePart);
                PmdUndoBuffer buf3 = m.ConvertUndoBuffer(PmdUndoType.MaterialList);
                m.SetUndo(m.CreateGroupBuffer(buf, buf2, buf3));
            }
            PmdProc.JoinMaterials(pmx, ix);
            // As in every editing method here, updateProc runs only on the success path, just
            // before true is returned. The early-return paths skip it.
            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// 色が同じ材質を結合
        /// </summary>
        public static bool JoinSameMaterial(Pmx pmx, float col, bool msg = true, PmdUndoManager m = null, Action updateProc = null)
        {
            // The undo group is built before the join but pushed only once at least one material
            // was joined. A search that finds nothing therefore leaves the undo history untouched.
            PmdUndoBuffer undoBuf = null;
            if (m != null)
            {
                PmdUndoBuffer buf = m.ConvertUndoBuffer(PmdUndoType.RemapMaterial);
                PmdUndoBuffer buf2 = m.ConvertUndoBuffer(PmdUndoType.FacePart);
                PmdUndoBuffer buf3 = m.ConvertUndoBuffer(PmdUndoType.MaterialList);
                undoBuf = m.CreateGroupBuffer(buf, buf2, buf3);
            }
            // col is passed unchanged to PmdProc.JoinSameMaterials. num is that call's result, and
            // zero or less counts as nothing found.
            int num = PmdProc.JoinSameMaterials(pmx, col);
            if (num <= 0)
            {
                // The dialog appears only when msg is true, so batch callers can suppress it.
                // False is returned either way.
                if (msg) MessageBox.Show("同一材質は見付かりませんでした.", "結果",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
            else
            {
                // Reached only when num is positive, so the buffer captured before the join is
                // recorded only for a join that actually happened.
                if (m != null && undoBuf != null) m.SetUndo(undoBuf);
            }
            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// 指定した材質を含む複数の材質と頂点を削除
        /// </summary>
        public static bool RemoveMaterials(Pmx pmx, int[] ix, bool msg = true, PmdUndoManager m = null, Action updateProc = null)
        {
            // An empty array returns false. Unlike JoinMaterials, a single index is enough here.
            if (ix.Length <= 0) return false;

            // The undo records PmdUndoType.All, one entry for the whole model, before RemoveParts
            // runs, rather than separate list buffers.
            if (m != null) m.SetUndo(PmdUndoType.All, -1);
            int num = 0;
            // num comes back through the out parameter. When it is positive and msg is true, a
            // dialog reports that many morphs were removed as well.
            PmdProc.RemoveParts(pmx, ix, out num);
            if (msg && num > 0) MessageBox.Show(num + " 件のモーフも削除されました.", "結果", MessageBoxButtons.OK);
            if (updateProc != null) updateProc();
            return true;
        }

        // 材質を移動
        public static bool SwapMaterial(Pmx pmx, int ix1, int ix2, PmdUndoManager m = null, Action updateProc = null)
        {
            // Both indices must lie inside MaterialList, otherwise false is returned without an
            // undo entry. Equal indices pass the check.
            if (!PmdProc.IsInRange(pmx.MaterialList, ix1)) return false;
            if (!PmdProc.IsInRange(pmx.MaterialList, ix2)) return false;

            // Only the two swapped material slots are saved individually, together with the
            // material remap and face part buffers, all before PmdProc.SwapMaterial runs.
            if (m != null)
            {
                PmdUndoBuffer buf = m.ConvertUndoBuffer(PmdUndoType.RemapMaterial);
                PmdUndoBuffer buf2 = m.ConvertUndoBuffer(PmdUndoType.FacePart);
                PmdUndoBuffer buf3 = m.ConvertUndoBuffer(PmdUndoType.Material, ix1);
                PmdUndoBuffer buf4 = m.ConvertUndoBuffer(PmdUndoType.Material, ix2);
                m.SetUndo(m.CreateGroupBuffer(buf, buf2, buf3, buf4));
            }
            PmdProc.SwapMaterial(pmx, ix1, ix2);
            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// ボーン挿入
        /// </summary>
        public static bool InsertBone(Pmx pmx, PmxBone bone, int index, PmdUndoManager m = null, Action updateProc = null)
        {
            // A null bone returns false before anything is recorded. The index is not checked
            // here.
            if (bone == null) return false;

            // RemapBone and BoneList are captured first, before the index adjustment and the
            // insertion change the model, so one undo step reverses both.
            if (m != null)
            {
                PmdUndoBuffer buf = m.ConvertUndoBuffer(PmdUndoType.RemapBone);
                PmdUndoBuffer buf2 = m.ConvertUndoBuffer(PmdUndoType.BoneList);
                m.SetUndo(m.CreateGroupBuffer(buf, buf2));
            }

            // ボーンインデックス自動調整
            if (pmx.BoneList.Count > 0) BoneIndexAdjust.AutoAdjustBoneIndex(pmx, BoneEditType.Add, index);

            // List.Insert accepts positions 0 through Count, so an index equal to BoneList.Count
            // appends the bone. The adjustment above is skipped for an empty list, where 0 is the
            // only valid position.
            pmx.BoneList.Insert(index, bone);

            // IK種別判別更新をする
            pmx.UpdateBoneIKKind();

            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// 指定した位置のボーンを削除
        /// </summary>
        public static bool RemoveBones(Pmx pmx, int[] ix, bool transWeight = true, PmdUndoManager m = null, Action updateProc = null)
        {
            // An empty selection returns false before any undo entry or change.
            if (ix.Length <= 0) return false;

            // A model with no bones has nothing to remove, so the method stops here as well.
            if (pmx.BoneList.Count <= 0) return false;

            // Undo buffers are collected in this order: node list and bone remap first, then one
            // entry per bone morph that loses offsets, and the bone list last. Each is taken
            // before its data changes, and all are pushed as one group.
            List<PmdUndoBuffer> buflist = null;
            if (m != null)
            {
                buflist = new List<PmdUndoBuffer>();
                buflist.Add(m.ConvertUndoBuffer(PmdUndoType.NodeList));
                buflist.Add(m.ConvertUndoBuffer(PmdUndoType.RemapBone));
            }

            // The removal loop inside EditWithRefIndex calls RemoveAt on each entry of ix in the
            // order returned here, so that order must keep an earlier removal from shifting a
            // later position. The same ix drives the weight-transfer walk below.
            ix = PmdProc.SortIndexForRemove(ix);

            // 対象のインデックスをテーブル化
            // 検索テーブルも作ると重くなる
            var rtbl = new Dictionary<int, int>(ix.Length);
            // rtbl turns ix into a lookup set for scanning morph offsets. Dictionary.Add throws if
            // the array still contains the same index twice.
            for (int i = 0; i < ix.Length; i++) rtbl.Add(ix[i], i);

            // モーフから削除するインデックスの参照を削除
            var morph_t = new Dictionary<int, int>();
            // Only bone morphs are scanned. Every offset whose Index is a bone being removed is
            // dropped from its morph. A morph left with no offsets stays in the list.
            for (int i = 0; i < pmx.MorphList.Count; i++)
            {
                var morph = pmx.MorphList[i];
                if (morph.Kind == PmxMorph.OffsetKind.Bone)
                {
                    // 逆順列挙
                    for (int j = morph.OffsetList.Count - 1; j >= 0; j--)
                    {
                        var bmorph = morph.OffsetList[j] as PmxBoneMorph;
                        if (rtbl.ContainsKey(bmorph.Index))
                        {
                            // morph_t records each changed morph once, so only those morphs get an
                            // undo entry, taken before the first of their offsets is dropped.
                            if (!morph_t.ContainsKey(i))
                            {
                                morph_t.Add(i, 0);
                                if (m != null) buflist.Add(m.ConvertUndoBuffer(PmdUndoType.Morph, i));
                            }
                            morph.OffsetList.RemoveAt(j);
                        }
                    }
                }
            }
            // The bone-list snapshot goes last in the group. It is taken here, after the morph
            // edits but still before any bone is removed.
            if (m != null)
            {
                buflist.Add(m.ConvertUndoBuffer(PmdUndoType.BoneList));
                m.SetUndo(m.CreateGroupBuffer(buflist.ToArray()));
            }

            // 削除対象のBone参照ボーンを除去する
            // 参照インデックスはここでは無視
            var mapTable = new Dictionary<PmxBone, PmxBone>();
            // The removal runs inside EditWithRefIndex with ObjectType.Bone. Within the lambda,
            // the mapping works on bone object references (RefBone, RefParent, RefAppendParent)
            // rather than on integer indices.
            pmx.EditWithRefIndex((Pmx pmxEv) =>
            {
                // 削除対象ボーンのウェイト転写対象探索
                if (transWeight)
                {
                    // 削除を行うインデックスは-1, 削除を行わないインデックスは元の値のリストに変換
                    var saveTable = Enumerable.Range(0, pmxEv.BoneList.Count).ToArray();
                    // saveTable maps each position to itself, or to -1 when that bone is being
                    // removed. With six bones and ix {2, 3}, saveTable is [0, 1, -1, -1, 4, 5].
                    foreach (var x in ix) saveTable[x] = -1;
                    // ix: 削除しようとしているボーンインデックス
                    for (int i = 0; i < ix.Length; i++)
                    {
                        // data: 削除しようとしているボーンインデックスの値
                        int data = ix[i];

                        // 変換先ボーンの情報を１マス前から取得（データを破壊しない）
                        PmxBone mapBone = null;

                        // 変換元となる参照ボーンを取得      
                        if (!pmxEv.ObjectIndexManager.IxBoneTable.ContainsKey(data)) break;
                        // Each removed bone maps to the nearest kept bone below it, because the
                        // do-while steps down past every -1 entry. With the table above, bone 3
                        // steps to 2 (removed) and then to 1, and bone 2 steps to 1, so both map
                        // to bone 1. Removing bone 0 walks to -1; if IxBoneTable has no entry
                        // there, that bone maps to null. A removed index missing from IxBoneTable
                        // ends the whole loop through break.
                        mapBone = pmxEv.ObjectIndexManager.IxBoneTable[data];

                        // 削除対象ではないボーンが見つかるまで
                        do
                        {
                            // 変換先マスを1マス前へ推移
                            data--;
                        } while (data >= 0 && saveTable[data] < 0);

                        // 移動した変換先ボーンをインデックステーブルから検索し あればMapBoneに代入
                        // なければ存在しないので null が代入される
                        if (pmxEv.ObjectIndexManager.IxBoneTable.ContainsKey(data))
                            mapTable.Add(mapBone, pmxEv.ObjectIndexManager.IxBoneTable[data]);
                        else
                            mapTable.Add(mapBone, null);
                    }

                    // 変換するウェイトを順次追加
                    foreach (var vert in pmxEv.VertexList)
                    {
                        // Every weight slot that references a removed bone is redirected to that
                        // bone's mapped bone, which is null when no kept bone lies below it. Slots
                        // pointing at kept bones, or already null, are left alone.
                        for (int w = 0; w < vert.Weight.Length; w++)
                        {
                            if (vert.Weight[w].RefBone != null && mapTable.ContainsKey(vert.Weight[w].RefBone))
                                vert.Weight[w].RefBone = mapTable[vert.Weight[w].RefBone];
                        }
                    }
                    // Parent links follow the same mapping. A child of a removed bone is
                    // re-parented to the nearest kept bone below it, or to null.
                    foreach (var bone in pmxEv.BoneList)
                    {
                        if (bone.RefParent != null && mapTable.ContainsKey(bone.RefParent))
                            bone.RefParent = mapTable[bone.RefParent];
                        // When the append parent is being removed and itself has an append parent
                        // that is not, the link moves one level up to that bone. Other links are
                        // left as they are.
                        if (bone.RefAppendParent != null && mapTable.ContainsKey(bone.RefAppendParent) && bone.RefAppendParent.RefAppendParent != null && !mapTable.ContainsKey(bone.RefAppendParent.RefAppendParent))
                            bone.RefAppendParent = bone.RefAppendParent.RefAppendParent;
                    }
                }

                // 不要ボーンの削除
                for (int i = 0; i < ix.Length; i++) pmxEv.BoneList.RemoveAt(ix[i]);

            }, PmxObjectIndexManager.ObjectType.Bone);

            // IKボーンを探索 リンク参照が不正状態である場合削除
            for (int i = 0; i < pmx.BoneList.Count; i++)
            {
                // Only bones carrying the IK flag are checked. Links of other bones are left as
                // they are.
                PmxBone bone = pmx.BoneList[i];
                if (bone.GetFlag(PmxBone.BoneFlags.IK))
                {
                    // IK links store plain integer bone indices, and a negative value is treated
                    // here as a link to a bone that no longer exists. Walking from the end keeps
                    // RemoveAt from skipping the element that slides into the freed slot.
                    for (int j = bone.IK.LinkList.Count - 1; j >= 0; j--)
                        if (bone.IK.LinkList[j].Bone < 0) bone.IK.LinkList.RemoveAt(j);
                }
            }

            // 全てのボーンが存在しなくなったら初期化
            if (pmx.BoneList.Count <= 0)
                pmx.InitializeBone();


            // ウェイトスクリーニング　足りないウェイトを調整する
            for (int i = 0; i < pmx.VertexList.Count; i++) pmx.VertexList[i].NormalizeWeight(false);


            // 表示枠データ削除
            for (int i = 0; i < pmx.NodeList.Count; i++)
            {
                // Display nodes are cleaned the same way: Bone elements with a negative Index are
                // deleted, scanning each element list from its end. Before this loop, an emptied
                // bone list has been reinitialised and every vertex has had NormalizeWeight(false)
                // applied.
                PmxNode node = pmx.NodeList[i];
                // 末尾から確認
                for (int j = node.ElementList.Count - 1; j >= 0; j--)
                {
                    // Type:Boneで 参照ボーンのインデックス値が負の物を検出
                    if (node.ElementList[j].ElementType == PmxNode.ElementType.Bone &&
                        node.ElementList[j].Index < 0)
                    {
                        // 該当するインデックスを削除
                        node.ElementList.RemoveAt(j);
                    }
                }
            }

            // If the root node lost every element while bones remain, bone 0 is added back, so
            // this removal does not leave the root node empty. When the bone list is empty,
            // nothing is added here.
            if (pmx.RootNode != null &&
                pmx.RootNode.ElementList.Count <= 0 &&
                pmx.BoneList.Count > 0)
            {
                // 参照がなくなった場合、1番めのインデックスを追加
                pmx.RootNode.ElementList.Add(new PmxNode.NodeElement()
                {
                    Index = 0,
                    ElementType = PmxNode.ElementType.Bone
                });
            }


            // IK種別判別更新をする
            pmx.UpdateBoneIKKind();

            // The IK kind is refreshed before updateProc, so callers redrawing from updateProc see
            // bone kinds that match the pruned IK links.
            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// ボーン移動
        /// </summary>
        public static bool SwapBone(Pmx pmx, int ix1, int ix2, PmdUndoManager m = null, Action updateProc = null)
        {
            // Both indices must be inside BoneList, otherwise false is returned without an undo
            // entry.
            if (!PmdProc.IsInRange(pmx.BoneList, ix1)) return false;
            if (!PmdProc.IsInRange(pmx.BoneList, ix2)) return false;


            // Only the bone remap and the two swapped slots are saved, all before
            // AutoAdjustBoneIndex_Swap and the exchange change anything.
            if (m != null)
            {
                PmdUndoBuffer buf = m.ConvertUndoBuffer(PmdUndoType.RemapBone);
                PmdUndoBuffer buf2 = m.ConvertUndoBuffer(PmdUndoType.Bone, ix1);
                PmdUndoBuffer buf3 = m.ConvertUndoBuffer(PmdUndoType.Bone, ix2);
                m.SetUndo(m.CreateGroupBuffer(buf, buf2, buf3));
            }

            // ボーンインデックス自動編集
            BoneIndexAdjust.AutoAdjustBoneIndex_Swap(pmx, ix1, ix2);

            // The index adjustment runs before the two list entries are exchanged. When ix1 equals
            // ix2, the exchange leaves the list unchanged.
            var bone1 = pmx.BoneList[ix1];
            pmx.BoneList[ix1] = pmx.BoneList[ix2];
            pmx.BoneList[ix2] = bone1;

            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// 複数のボーンにPmdボーン種別をセット
        /// </summary>
        public static bool SetFromPmdBoneKind(Pmx pmx, int[] ix, PMD_Bone.KindType kind, PmdUndoManager m = null, Action updateProc = null)
        {
            // An empty selection returns false without changes.
            if (ix.Length <= 0) return false;

            // One undo buffer is made per in-range bone, and out-of-range indices are skipped. If
            // none is in range, false is returned before any change. A single buffer is pushed on
            // its own rather than wrapped in a group. Without an undo manager this check is not
            // made, and the loop below then changes nothing.
            if (m != null)
            {
                List<PmdUndoBuffer> buflist = new List<PmdUndoBuffer>();
                for (int i = 0; i < ix.Length; i++) if (PmdProc.IsInRange(pmx.BoneList, ix[i]))
                        buflist.Add(m.ConvertUndoBuffer(PmdUndoType.Bone, ix[i]));
                if (buflist.Count <= 0) return false;
                else if (buflist.Count == 1) m.SetUndo(buflist[0]);
                else m.SetUndo(m.CreateGroupBuffer(buflist.ToArray()));
            }

            for (int i = 0; i < ix.Length; i++) if (PmdProc.IsInRange(pmx.BoneList, ix[i]))
                {
                    var bone = pmx.BoneList[ix[i]];
                    // The fourth argument depends on the kind. For RotateRatio it is AppendRatio
                    // scaled to a whole percentage and truncated, so 0.5 becomes 50 and 0.257
                    // becomes 25. For every other kind it repeats AppendParent.
                    PmxConvert.SetPmxBoneFromKind(bone, kind, bone.AppendParent, kind == PMD_Bone.KindType.RotateRatio ? (int)(bone.AppendRatio * 100f) : bone.AppendParent);
                    // This applies when the bone's nearest PMD kind is now Twist, it has the
                    // ToBone flag, and To_Bone is in range. Axis then becomes the direction from
                    // the bone to that target. A bone at (0, 10, 0) with a target at (0, 10, 3)
                    // gives (0, 0, 3), which normalises to (0, 0, 1).
                    if (PmxConvert.GetNearPmdBoneKind(bone) == PMD_Bone.KindType.Twist &&
                        bone.GetFlag(PmxBone.BoneFlags.ToBone) && PmdProc.IsInRange(pmx.BoneList, bone.To_Bone))
                    {
                        // PMDねじれ回避ボーンの場合、親ボーンと同一軸を向かせる為補正
                        bone.Axis = pmx.BoneList[bone.To_Bone].Position - bone.Position;
                        bone.Axis.Normalize();
                    }
                }

            // IK種別判別更新をする
            pmx.UpdateBoneIKKind();

            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// 指定したボーンのIKリンク削除
        /// </summary>
        public static bool RemoveIKLinks(Pmx pmx, int boneIx, int[] ix, PmdUndoManager m = null, Action updateProc = null)
        {
            // The owning bone must exist and at least one link index must be given; otherwise
            // false is returned without an undo entry.
            if (!PmdProc.IsInRange(pmx.BoneList, boneIx)) return false;
            if (ix.Length <= 0) return false;

            // The undo saves the one bone that owns the links, taken before any link is removed.
            if (m != null) m.SetUndo(PmdUndoType.Bone, boneIx);

            var bone = pmx.BoneList[boneIx];
            ix = PmdProc.SortIndexForRemove(ix);
            // Link indices outside the list are skipped silently, and true is returned even if
            // none matched.
            for (int i = 0; i < ix.Length; i++) if (PmdProc.IsInRange(bone.IK.LinkList, ix[i]))
                    bone.IK.LinkList.RemoveAt(ix[i]);

            // IK種別判別更新をする
            pmx.UpdateBoneIKKind();

            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// 指定したボーンのIKリンク移動
        /// </summary>
        public static bool SwapIKLink(Pmx pmx, int boneIx, int ix1, int ix2, PmdUndoManager m = null, Action updateProc = null)
        {
            // All three indices are checked before the undo entry is pushed, so a failed check
            // leaves the history alone.
            if (!PmdProc.IsInRange(pmx.BoneList, boneIx)) return false;
            var bone = pmx.BoneList[boneIx];
            if (!PmdProc.IsInRange(bone.IK.LinkList, ix1)) return false;
            if (!PmdProc.IsInRange(bone.IK.LinkList, ix2)) return false;
            if (m != null) m.SetUndo(PmdUndoType.Bone, boneIx);

            // Plain three-step exchange within one bone's link list. No other bone is touched.
            var tmp = bone.IK.LinkList[ix1];
            bone.IK.LinkList[ix1] = bone.IK.LinkList[ix2];
            bone.IK.LinkList[ix2] = tmp;

            // IK種別判別更新をする
            pmx.UpdateBoneIKKind();

            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// インデックス指定で指定したボーンにリンク追加
        /// </summary>
        public static bool AddIKLinkFromIndex(Pmx pmx, int boneIx, int[] ix, PmdUndoManager m = null, Action updateProc = null)
        {
            if (!PmdProc.IsInRange(pmx.BoneList, boneIx)) return false;
            if (ix.Length <= 0) return false;

            if (m != null) m.SetUndo(PmdUndoType.Bone, boneIx);

            var bone = pmx.BoneList[boneIx];
            // Bones without the IK flag are rejected here, and no link is added.
            if (!bone.GetFlag(PmxBone.BoneFlags.IK)) return false;
            // The keys of table are the Bone index of every existing link, built by
            // PmdProc.ListToTable with the selector shown.
            var table = PmdProc.ListToTable(bone.IK.LinkList, linkIx => bone.IK.LinkList[linkIx].Bone);
            // Each new index is added to table as soon as its link is created. As a result,
            // indices already linked and repeats inside ix both end up with a single link. ix
            // values are not checked against BoneList.
            for (int i = 0; i < ix.Length; i++)
            {
                if (!table.ContainsKey(ix[i]))
                {
                    // A new link gets only its Bone set; every other IKLink field keeps its
                    // default.
                    var link = new PmxIK.IKLink() { Bone = ix[i] };
                    bone.IK.LinkList.Add(link);
                    // After the loop the list is sorted by Bone, highest first, because the
                    // comparison is r.Bone - l.Bone. Links on bones 3 and 7 plus ix {5, 7} give 3,
                    // 7, 5 before sorting and 7, 5, 3 after.
                    table.Add(ix[i], 0);
                }
            }

            // Boneのインデックスで逆順ソート
            bone.IK.LinkList.Sort((l, r) => r.Bone - l.Bone);

            // IK種別判別更新をする
            pmx.UpdateBoneIKKind();

            // IK種別判別更新をする
            pmx.UpdateBoneIKKind();

            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// 指定したモーフを挿入
        /// </summary>
        public static bool InsertMorph(Pmx pmx, PmxMorph morph, int index, PmdUndoManager m = null, Action updateProc = null)
        {
            // A null morph returns false before anything is recorded. The index is not checked
            // here.
            if (morph == null) return false;

            // The morph remap and the morph list are both captured before the insertion, so one
            // undo step covers them.
            if (m != null)
            {
                PmdUndoBuffer buf = m.ConvertUndoBuffer(PmdUndoType.RemapMorph);
                PmdUndoBuffer buf2 = m.ConvertUndoBuffer(PmdUndoType.MorphList);
                m.SetUndo(m.CreateGroupBuffer(buf, buf2));
            }

            // Insertion goes through EditWithRefIndex with ObjectType.Morph, the same wrapper used
            // for morph removal and duplication. InsertNode and InsertJoint, by contrast, insert
            // into their lists directly.
            pmx.EditWithRefIndex((Pmx pmxEv) =>
            {
                pmxEv.MorphList.Insert(index, morph);
            }, PmxObjectIndexManager.ObjectType.Morph);

            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// 指定した材質モーフにグループモーフを生成して結合
        /// </summary>
        public static bool JoinToGroupMorph(Pmx pmx, int[] ix, PmdUndoManager m = null, Action updateProc = null)
        {
            if (ix.Length <= 0) return false;

            // Out-of-range indices and morphs that are already groups are dropped, and the rest
            // keep their order from ix. For example, ix {2, 5, 9} where morph 5 is a group yields
            // offsets for morphs 2 and 9 only.
            List<int> ixlist = new List<int>(ix.Length);
            for (int i = 0; i < ix.Length; i++) if (PmdProc.IsInRange(pmx.MorphList, ix[i]))
                {
                    var morph = pmx.MorphList[ix[i]];
                    if (!morph.IsGroup) ixlist.Add(ix[i]);
                }
            // If every index was filtered out, false is returned before any morph is created or
            // undo entry recorded.
            if (ixlist.Count <= 0) return false;

            // The new morph gets its name from GetNewMorphName, the Group kind, and one offset per
            // kept morph at ratio 1.0. It is fully built before the undo entry, which saves only
            // the morph list.
            PmxMorph morphNew = new PmxMorph();
            morphNew.Name = PmdProc.GetNewMorphName(pmx.MorphList);
            morphNew.Kind = PmxMorph.OffsetKind.Group;
            for (int i = 0; i < ixlist.Count; i++)
                morphNew.OffsetList.Add(new PmxGroupMorph() { Index = ixlist[i], Ratio = 1.0f });
            if (m != null) m.SetUndo(PmdUndoType.MorphList, -1);

            // The new morph is appended at the end, so existing morph indices, including those its
            // offsets point at, keep their positions.
            pmx.MorphList.Add(morphNew);

            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// 複数の材質モーフを結合
        /// </summary>
        public static int JoinMorph(Pmx pmx, int[] ix, bool add = true, PmdUndoManager m = null, Action updateProc = null)
        {
            // Returns 0 for an empty selection. Otherwise the count from PmdProc.JoinMorph is
            // returned unchanged, and updateProc runs even when that count is 0.
            if (ix.Length <= 0) return 0;

            // The node list and the morph list are both saved before the join and pushed as one
            // group.
            if (m != null)
            {
                PmdUndoBuffer buf = m.ConvertUndoBuffer(PmdUndoType.NodeList);
                PmdUndoBuffer buf2 = m.ConvertUndoBuffer(PmdUndoType.MorphList);
                m.SetUndo(m.CreateGroupBuffer(buf, buf2));
            }

            int num = PmdProc.JoinMorph(pmx, ix, add);

            if (updateProc != null) updateProc();
            return num;
        }

        /// <summary>
        /// 指定したモーフを複製
        /// </summary>
        public static bool DuplicateMorph(Pmx pmx, int index, PmdUndoManager m = null, Action updateProc = null)
        {
            // An index outside MorphList returns false before any undo entry.
            if (!PmdProc.IsInRange(pmx.MorphList, index)) return false;

            if (m != null)
            {
                PmdUndoBuffer buf = m.ConvertUndoBuffer(PmdUndoType.NodeList);
                PmdUndoBuffer buf2 = m.ConvertUndoBuffer(PmdUndoType.MorphList);
                m.SetUndo(m.CreateGroupBuffer(buf, buf2));
            }

            // The copy is taken from the morph still at index and then placed at index + 1 through
            // EditWithRefIndex, so the original keeps its position and the copy follows it.
            var morphCl = new PmxMorph(pmx.MorphList[index], false);
            pmx.EditWithRefIndex((Pmx pmxEv) =>
            {
                pmxEv.MorphList.Insert(index + 1, morphCl);
            }, PmxObjectIndexManager.ObjectType.Morph);

            // 表示枠
            for (int i = 0; i < pmx.NodeList.Count; i++)
            {
                // Each display node that lists the original morph gets the copy as well, directly
                // after it. A fresh element list is built for every node, but a node's list is
                // replaced only when at least one copy was added. For example, elements [Morph 3,
                // Bone 0] with index 3 become [Morph 3, Morph 4, Bone 0].
                PmxNode node = pmx.NodeList[i];
                int num = 0;
                List<PmxNode.NodeElement> list = new List<PmxNode.NodeElement>();
                for (int j = 0; j < node.ElementList.Count; j++)
                {
                    list.Add(node.ElementList[j]);
                    PmxNode.NodeElement el = node.ElementList[j];
                    if (el.ElementType == PmxNode.ElementType.Morph && el.Index == index)
                    {
                        // The new element is copied from the matching one and then pointed at
                        // index + 1, the copy's position.
                        PmxNode.NodeElement elnew = new PmxNode.NodeElement(node.ElementList[j]);
                        elnew.Index = index + 1;
                        list.Add(elnew);
                        num++;
                    }
                }
                if (num > 0)
                {
                    node.ElementList.Clear();
                    node.ElementList.AddRange(list);
                }
            }

            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// 複数の材質モーフを削除
        /// </summary>
        public static bool RemoveMorphs(Pmx pmx, int[] ix, PmdUndoManager m = null, Action updateProc = null)
        {
            // An empty selection returns false before any undo entry.
            if (ix.Length <= 0) return false;

            // The node list is saved along with the morph list because display-node elements are
            // pruned after the removal.
            if (m != null)
            {
                PmdUndoBuffer buf = m.ConvertUndoBuffer(PmdUndoType.NodeList);
                PmdUndoBuffer buf2 = m.ConvertUndoBuffer(PmdUndoType.MorphList);
                m.SetUndo(m.CreateGroupBuffer(buf, buf2));
            }

            // As in RemoveBones, the removal loop relies on the order returned here to keep
            // earlier removals from shifting later positions.
            ix = PmdProc.SortIndexForRemove(ix);
            pmx.EditWithRefIndex((Pmx pmxEv) =>
            {
                for (int i = 0; i < ix.Length; i++) pmxEv.MorphList.RemoveAt(ix[i]);
            }, PmxObjectIndexManager.ObjectType.Morph);

            // 表示枠から削除
            for (int i = 0; i < pmx.NodeList.Count; i++)
            {
                // Morph elements with a negative Index are treated as pointing at removed morphs
                // and deleted. Scanning from the end keeps RemoveAt from skipping entries. Bone
                // elements are not touched here.
                PmxNode node = pmx.NodeList[i];
                // 末尾から確認
                for (int j = node.ElementList.Count - 1; j >= 0; j--)
                {
                    // Type:Morphで 参照Morphのインデックス値が負の物を検出
                    if (node.ElementList[j].ElementType == PmxNode.ElementType.Morph &&
                        node.ElementList[j].Index < 0)
                    {
                        // 該当するインデックスを削除
                        node.ElementList.RemoveAt(j);
                    }
                }
            }

            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// 指定したモーフを交換
        /// </summary>
        public static bool SwapMorph(Pmx pmx, int ix1, int ix2, PmdUndoManager m = null, Action updateProc = null)
        {
            // Both indices must be inside MorphList, otherwise false is returned without an undo
            // entry.
            if (!PmdProc.IsInRange(pmx.MorphList, ix1)) return false;
            if (!PmdProc.IsInRange(pmx.MorphList, ix2)) return false;

            if (m != null)
            {
                PmdUndoBuffer buf = m.ConvertUndoBuffer(PmdUndoType.RemapMorph);
                PmdUndoBuffer buf2 = m.ConvertUndoBuffer(PmdUndoType.Morph, ix1);
                PmdUndoBuffer buf3 = m.ConvertUndoBuffer(PmdUndoType.Morph, ix2);
                m.SetUndo(m.CreateGroupBuffer(buf, buf2, buf3));
            }

            // AutoAdjustMorphIndex_Swap runs before the two list entries are exchanged, the same
            // order SwapBone and SwapBody use.
            MorphIndexAdjust.AutoAdjustMorphIndex_Swap(pmx, ix1, ix2);

            var morph1 = pmx.MorphList[ix1];
            pmx.MorphList[ix1] = pmx.MorphList[ix2];
            pmx.MorphList[ix2] = morph1;

            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// 指定したモーフの要素を削除
        /// </summary>
        public static bool RemoveMorphOffsets(Pmx pmx, int morphIx, int[] ix, PmdUndoManager m = null, Action updateProc = null)
        {
            // The morph must exist and at least one offset index must be given.
            if (!PmdProc.IsInRange(pmx.MorphList, morphIx)) return false;
            if (ix.Length <= 0) return false;

            // The undo saves the whole morph before its offsets are removed.
            if (m != null) m.SetUndo(PmdUndoType.Morph, morphIx);

            var morph = pmx.MorphList[morphIx];
            ix = PmdProc.SortIndexForRemove(ix);
            // Offset indices outside the list are skipped silently, and true is still returned.
            for (int i = 0; i < ix.Length; i++) if (PmdProc.IsInRange(morph.OffsetList, ix[i]))
                    morph.OffsetList.RemoveAt(ix[i]);

            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// 指定したモーフの要素を交換
        /// </summary>
        public static bool SwapMorphOffset(Pmx pmx, int morphIx, int ix1, int ix2, PmdUndoManager m = null, Action updateProc = null)
        {
            // The morph index and both offset indices are checked before the undo entry, so a
            // failed check records nothing.
            if (!PmdProc.IsInRange(pmx.MorphList, morphIx)) return false;
            var morph = pmx.MorphList[morphIx];
            if (!PmdProc.IsInRange(morph.OffsetList, ix1)) return false;
            if (!PmdProc.IsInRange(morph.OffsetList, ix2)) return false;
            if (m != null) m.SetUndo(PmdUndoType.Morph, morphIx);

            var tmp = morph.OffsetList[ix1];
            morph.OffsetList[ix1] = morph.OffsetList[ix2];
            morph.OffsetList[ix2] = tmp;

            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// インデックス指定で指定したモーフの要素を追加
        /// </summary>
        public static bool AddMorphOffsetFromIndex(Pmx pmx, int morphIx, int[] ix, int kind, PmdUndoManager m = null, Action updateProc = null)
        {
            // The morph must exist and at least one index must be given, otherwise false is
            // returned before any undo entry.
            if (!PmdProc.IsInRange(pmx.MorphList, morphIx)) return false;
            if (ix.Length <= 0) return false;

            var morph = pmx.MorphList[morphIx];
            if (m != null) m.SetUndo(PmdUndoType.Morph, morphIx);
            // kind selects the offset class: 0 vertex, 1 UV, 2 bone, 3 group, 4 material. Any
            // other value adds nothing, although the undo entry has already been pushed and true
            // is still returned. The class follows kind alone, not morph.Kind. Entries are
            // appended even when the morph already holds an offset for the same index.
            switch (kind)
            {
                case 0: // 頂点
                    for (int i = 0; i < ix.Length; i++)
                        morph.OffsetList.Add(new PmxVertexMorph() { Index = ix[i], Offset = Vector3.Zero });
                    break;
                case 1: // UV
                    for (int i = 0; i < ix.Length; i++)
                        morph.OffsetList.Add(new PmxUVMorph() { Index = ix[i], Offset = Vector4.Zero });
                    break;
                case 2: // ボーン
                    for (int i = 0; i < ix.Length; i++)
                        morph.OffsetList.Add(new PmxBoneMorph() { Index = ix[i] });
                    break;
                case 3: // グループ
                    for (int i = 0; i < ix.Length; i++)
                        morph.OffsetList.Add(new PmxGroupMorph() { Index = ix[i], Ratio = 1f });
                    break;
                case 4: // 材質
                    for (int i = 0; i < ix.Length; i++)
                        morph.OffsetList.Add(new PmxMaterialMorph() { Index = ix[i] });
                    break;
            }

            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// 指定した表示枠ノードを挿入
        /// </summary>
        public static bool InsertNode(Pmx pmx, PmxNode node, int index, PmdUndoManager m = null, Action updateProc = null)
        {
            // A null node returns false. The index is not checked here.
            if (node == null) return false;
            // The undo saves the node list as a whole before the insertion.
            if (m != null) m.SetUndo(PmdUndoType.NodeList, -1);

            // Inserted directly into the list, without EditWithRefIndex.
            pmx.NodeList.Insert(index, node);

            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// 指定した表示枠ノードを削除
        /// </summary>
        public static bool RemoveNodes(Pmx pmx, int[] ix, bool system = false, PmdUndoManager m = null, Action updateProc = null)
        {
            // An empty selection returns false before any undo entry.
            if (ix.Length <= 0) return false;
            if (m != null) m.SetUndo(PmdUndoType.NodeList, -1);

            ix = PmdProc.SortIndexForRemove(ix);
            // System nodes are removed only when system is true; otherwise their positions are
            // skipped. True is returned even when every selected node was a system node.
            for (int i = 0; i < ix.Length; i++)
                if (system || !pmx.NodeList[ix[i]].SystemNode) pmx.NodeList.RemoveAt(ix[i]);

            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// 指定した表示枠ノードを交換
        /// </summary>
        public static bool SwapNode(Pmx pmx, int ix1, int ix2, PmdUndoManager m = null, Action updateProc = null)
        {
            // Both indices must be inside NodeList.
            if (!PmdProc.IsInRange(pmx.NodeList, ix1)) return false;
            if (!PmdProc.IsInRange(pmx.NodeList, ix2)) return false;

            // System nodes cannot be moved, so a swap involving one returns false before any undo
            // entry.
            if (pmx.NodeList[ix1].SystemNode) return false;
            if (pmx.NodeList[ix2].SystemNode) return false;

            // Only the two swapped node slots are saved, as one group.
            if (m != null)
            {
                PmdUndoBuffer buf = m.ConvertUndoBuffer(PmdUndoType.Node, ix1);
                PmdUndoBuffer buf2 = m.ConvertUndoBuffer(PmdUndoType.Node, ix2);
                m.SetUndo(m.CreateGroupBuffer(buf, buf2));
            }

            var n1 = pmx.NodeList[ix1];
            pmx.NodeList[ix1] = pmx.NodeList[ix2];
            pmx.NodeList[ix2] = n1;

            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// 指定した表示枠ノードに要素を追加
        /// </summary>
        public static bool AddNodeElements(Pmx pmx, int nodeIx, int[] ix, PmxNode.ElementType elType, PmdUndoManager m = null, Action updateProc = null)
        {
            // The node must exist and at least one index must be given.
            if (!PmdProc.IsInRange(pmx.NodeList, nodeIx)) return false;
            if (ix.Length <= 0) return false;

            var node = pmx.NodeList[nodeIx];
            Dictionary<int, int> table = null;
            // Only Bone and Morph element types are accepted; any other type returns false. The
            // table comes from EnumTable_BoneIndices or EnumTable_MorphIndices, and any index that
            // is a key of it is skipped.
            if (elType == PmxNode.ElementType.Bone) table = PmxNode.EnumTable_BoneIndices(pmx);
            else if (elType == PmxNode.ElementType.Morph) table = PmxNode.EnumTable_MorphIndices(pmx);
            else return false;

            List<int> list = new List<int>(ix.Length);
            // Only indices that are not keys of table are collected. If none remain, false is
            // returned before the undo entry.
            for (int i = 0; i < ix.Length; i++) if (!table.ContainsKey(ix[i])) list.Add(ix[i]);
            if (list.Count <= 0) return false;

            if (m != null) m.SetUndo(PmdUndoType.Node, nodeIx);

            // New elements are appended at the end of the node's list, in ix order.
            for (int i = 0; i < list.Count; i++)
                node.ElementList.Add(new PmxNode.NodeElement() { ElementType = elType, Index = list[i] });

            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// 指定した表示枠ノードの要素を削除
        /// </summary>
        public static bool RemoveNodeElements(Pmx pmx, int nodeIx, int[] ix, PmdUndoManager m = null, Action updateProc = null)
        {
            // The node must exist and at least one element index must be given.
            if (!PmdProc.IsInRange(pmx.NodeList, nodeIx)) return false;
            if (ix.Length <= 0) return false;

            if (m != null) m.SetUndo(PmdUndoType.Node, nodeIx);

            var node = pmx.NodeList[nodeIx];
            ix = PmdProc.SortIndexForRemove(ix);
            // Element indices outside the list are skipped silently, and true is still returned.
            for (int i = 0; i < ix.Length; i++) if (PmdProc.IsInRange(node.ElementList, ix[i]))
                    node.ElementList.RemoveAt(ix[i]);

            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// 指定した表示枠ノードの要素を交換
        /// </summary>
        public static bool SwapNodeElement(Pmx pmx, int nodeIx, int ix1, int ix2, PmdUndoManager m = null, Action updateProc = null)
        {
            // Unlike SwapNode, this does not check SystemNode, so elements inside a system node
            // can be reordered.
            if (!PmdProc.IsInRange(pmx.NodeList, nodeIx)) return false;
            var node = pmx.NodeList[nodeIx];
            if (!PmdProc.IsInRange(node.ElementList, ix1)) return false;
            if (!PmdProc.IsInRange(node.ElementList, ix2)) return false;

            if (m != null) m.SetUndo(PmdUndoType.Node, nodeIx);

            var tmp = node.ElementList[ix1];
            node.ElementList[ix1] = node.ElementList[ix2];
            node.ElementList[ix2] = tmp;

            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// 指定した剛体を挿入
        /// </summary>
        public static bool InsertBody(Pmx pmx, PmxBody body, int index, PmdUndoManager m = null, Action updateProc = null)
        {
            // A null body returns false before anything is recorded. The index is not checked
            // here.
            if (body == null) return false;

            // The body remap and the body list are captured together before the insertion.
            if (m != null)
            {
                PmdUndoBuffer buf = m.ConvertUndoBuffer(PmdUndoType.RemapBody);
                PmdUndoBuffer buf2 = m.ConvertUndoBuffer(PmdUndoType.BodyList);
                m.SetUndo(m.CreateGroupBuffer(buf, buf2));
            }

            // Insertion goes through EditWithRefIndex with ObjectType.Body, like body removal.
            pmx.EditWithRefIndex((Pmx pmxEv) =>
            {
                pmxEv.BodyList.Insert(index, body);
            }, PmxObjectIndexManager.ObjectType.Body);

            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// 指定した剛体を削除
        /// </summary>
        public static bool RemoveBodys(Pmx pmx, int[] ix, PmdUndoManager m = null, Action updateProc = null)
        {
            // An empty selection returns false before any undo entry.
            if (ix.Length <= 0) return false;

            if (m != null)
            {
                PmdUndoBuffer buf = m.ConvertUndoBuffer(PmdUndoType.RemapBody);
                PmdUndoBuffer buf2 = m.ConvertUndoBuffer(PmdUndoType.BodyList);
                m.SetUndo(m.CreateGroupBuffer(buf, buf2));
            }

            // Removal runs inside EditWithRefIndex with ObjectType.Body. Unlike RemoveBones, no
            // list is pruned afterwards in this method.
            ix = PmdProc.SortIndexForRemove(ix);
            pmx.EditWithRefIndex((Pmx pmxEv) =>
            {
                for (int i = 0; i < ix.Length; i++) pmxEv.BodyList.RemoveAt(ix[i]);
            }, PmxObjectIndexManager.ObjectType.Body);

            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// 指定した剛体を交換
        /// </summary>
        public static bool SwapBody(Pmx pmx, int ix1, int ix2, PmdUndoManager m = null, Action updateProc = null)
        {
            // Both indices must be inside BodyList.
            if (!PmdProc.IsInRange(pmx.BodyList, ix1)) return false;
            if (!PmdProc.IsInRange(pmx.BodyList, ix2)) return false;


            if (m != null)
            {
                PmdUndoBuffer buf = m.ConvertUndoBuffer(PmdUndoType.RemapBody);
                PmdUndoBuffer buf2 = m.ConvertUndoBuffer(PmdUndoType.Body, ix1);
                PmdUndoBuffer buf3 = m.ConvertUndoBuffer(PmdUndoType.Body, ix2);
                m.SetUndo(m.CreateGroupBuffer(buf, buf2, buf3));
            }

            // AutoAdjustBodyIndex_Swap runs before the two list entries are exchanged, matching
            // SwapBone and SwapMorph.
            BodyIndexAdjust.AutoAdjustBodyIndex_Swap(pmx, ix1, ix2);

            var body1 = pmx.BodyList[ix1];
            pmx.BodyList[ix1] = pmx.BodyList[ix2];
            pmx.BodyList[ix2] = body1;

            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// 指定したジョイントを挿入
        /// </summary>
        public static bool InsertJoint(Pmx pmx, PmxJoint joint, int index, PmdUndoManager m = null, Action updateProc = null)
        {
            // A null joint returns false. Joints are inserted straight into the list, not through
            // EditWithRefIndex.
            if (joint == null) return false;
            // The undo saves the joint list as a whole.
            if (m != null) m.SetUndo(PmdUndoType.JointList, 0);

            pmx.JointList.Insert(index, joint);

            if (updateProc != null) updateProc();
            return true;

        }

        /// <summary>
        /// 指定したジョイントを削除
        /// </summary>
        public static bool RemoveJoints(Pmx pmx, int[] ix, PmdUndoManager m = null, Action updateProc = null)
        {
            if (ix.Length <= 0) return false;
            if (m != null) m.SetUndo(PmdUndoType.JointList, 0);

            ix = PmdProc.SortIndexForRemove(ix);
            // Each sorted index is removed directly with RemoveAt; no reference adjustment follows
            // for joints.
            for (int i = 0; i < ix.Length; i++) pmx.JointList.RemoveAt(ix[i]);

            if (updateProc != null) updateProc();
            return true;
        }

        /// <summary>
        /// 指定したジョイントを交換
        /// </summary>
        public static bool SwapJoint(Pmx pmx, int ix1, int ix2, PmdUndoManager m = null, Action updateProc = null)
        {
            // Both indices must be inside JointList.
            if (!PmdProc.IsInRange(pmx.JointList, ix1)) return false;
            if (!PmdProc.IsInRange(pmx.JointList, ix2)) return false;

            // The whole joint list is saved here, rather than the two swapped slots.
            if (m != null) m.SetUndo(PmdUndoType.JointList, 0);

            var joint1 = pmx.JointList[ix1];
            pmx.JointList[ix1] = pmx.JointList[ix2];
            pmx.JointList[ix2] = joint1;

            if (updateProc != null) updateProc();
            return true;
        }

        #region UpdateItem

        /// <summary>
        /// Each UpdateItem_ method copies one part of src onto dst, chosen by item. A whole-object
        /// item calls the target's From… method, and an item the switch does not list leaves dst
        /// untouched; the exception is UpdateItem_Bone, which passes unlisted items on to
        /// UpdateItem_IK.
        /// </summary>
        public static void UpdateItem_Header(PmxEditItem item, PmxHeader src, PmxHeader dst)
        {
            switch (item)
            {
                case PmxEditItem.Header:
                    dst.FromHeader(src);
                    break;
                case PmxEditItem.Header_Ver:
                    dst.Ver = src.Ver;
                    break;
                case PmxEditItem.Header_Enc:
                    // Only the string encoding inside ElementFormat is copied; the other format
                    // fields of dst stay as they are.
                    dst.ElementFormat.StringEnc = src.ElementFormat.StringEnc;
                    break;
                case PmxEditItem.Header_UVACount:
                    // Copies only the additional-UV count. The vertices' UVA arrays are not
                    // resized here.
                    dst.ElementFormat.UVACount = src.ElementFormat.UVACount;
                    break;
                default:
                    break;
            }
        }

        public static void UpdateItem_ModelInfo(PmxEditItem item, PmxModelInfo src, PmxModelInfo dst)
        {
            switch (item)
            {
                case PmxEditItem.ModelInfo:
                    dst.FromModelInfo(src);
                    break;
                case PmxEditItem.ModelInfo_Name:
                    dst.ModelName = src.ModelName;
                    break;
                case PmxEditItem.ModelInfo_NameE:
                    dst.ModelNameE = src.ModelNameE;
                    break;
                case PmxEditItem.ModelInfo_Comment:
                    dst.Comment = src.Comment;
                    break;
                case PmxEditItem.ModelInfo_CommentE:
                    dst.CommentE = src.CommentE;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Vertex items copy either a whole vector or a single component. A component case such as
        /// Vertex_Position_X writes one float and keeps dst's other components.
        /// </summary>
        public static void UpdateItem_Vertex(PmxEditItem item, PmxVertex src, PmxVertex dst)
        {
            switch (item)
            {
                case PmxEditItem.Vertex:
                    dst.FromPmxVertex(src);
                    break;
                case PmxEditItem.Vertex_Position:
                    dst.Position = src.Position;
                    break;
                case PmxEditItem.Vertex_Position_X:
                    dst.Position.X = src.Position.X;
                    break;
                case PmxEditItem.Vertex_Position_Y:
                    dst.Position.Y = src.Position.Y;
                    break;
                case PmxEditItem.Vertex_Position_Z:
                    dst.Position.Z = src.Position.Z;
                    break;
                case PmxEditItem.Vertex_Normal:
                    dst.Normal = src.Normal;
                    break;
                case PmxEditItem.Vertex_Normal_X:
                    dst.Normal.X = src.Normal.X;
                    break;
                case PmxEditItem.Vertex_Normal_Y:
                    dst.Normal.Y = src.Normal.Y;
                    break;
                case PmxEditItem.Vertex_Normal_Z:
                    dst.Normal.Z = src.Normal.Z;
                    break;
                case PmxEditItem.Vertex_UV:
                    dst.UV = src.UV;
                    break;
                case PmxEditItem.Vertex_UV_X:
                    dst.UV.X = src.UV.X;
                    break;
                case PmxEditItem.Vertex_UV_Y:
                    dst.UV.Y = src.UV.Y;
                    break;
                // Vertex_UVA copies all four additional UV slots, 0 to 3. The items UVA1 to UVA4
                // address slots 0 to 3 one at a time, whole or by component.
                case PmxEditItem.Vertex_UVA:
                    dst.UVA[0] = src.UVA[0];
                    dst.UVA[1] = src.UVA[1];
                    dst.UVA[2] = src.UVA[2];
                    dst.UVA[3] = src.UVA[3];
                    break;
                case PmxEditItem.Vertex_UVA1:
                    dst.UVA[0] = src.UVA[0];
                    break;
                case PmxEditItem.Vertex_UVA1_X:
                    dst.UVA[0].X = src.UVA[0].X;
                    break;
                case PmxEditItem.Vertex_UVA1_Y:
                    dst.UVA[0].Y = src.UVA[0].Y;
                    break;
                case PmxEditItem.Vertex_UVA1_Z:
                    dst.UVA[0].Z = src.UVA[0].Z;
                    break;
                case PmxEditItem.Vertex_UVA1_W:
                    dst.UVA[0].W = src.UVA[0].W;
                    break;
                case PmxEditItem.Vertex_UVA2:
                    dst.UVA[1] = src.UVA[1];
                    break;
                case PmxEditItem.Vertex_UVA2_X:
                    dst.UVA[1].X = src.UVA[1].X;
                    break;
                case PmxEditItem.Vertex_UVA2_Y:
                    dst.UVA[1].Y = src.UVA[1].Y;
                    break;
                case PmxEditItem.Vertex_UVA2_Z:
                    dst.UVA[1].Z = src.UVA[1].Z;
                    break;
                case PmxEditItem.Vertex_UVA2_W:
                    dst.UVA[1].W = src.UVA[1].W;
                    break;
                case PmxEditItem.Vertex_UVA3:
                    dst.UVA[2] = src.UVA[2];
                    break;
                case PmxEditItem.Vertex_UVA3_X:
                    dst.UVA[2].X = src.UVA[2].X;
                    break;
                case PmxEditItem.Vertex_UVA3_Y:
                    dst.UVA[2].Y = src.UVA[2].Y;
                    break;
                case PmxEditItem.Vertex_UVA3_Z:
                    dst.UVA[2].Z = src.UVA[2].Z;
                    break;
                case PmxEditItem.Vertex_UVA3_W:
                    dst.UVA[2].W = src.UVA[2].W;
                    break;
                case PmxEditItem.Vertex_UVA4:
                    dst.UVA[3] = src.UVA[3];
                    break;
                case PmxEditItem.Vertex_UVA4_X:
                    dst.UVA[3].X = src.UVA[3].X;
                    break;
                case PmxEditItem.Vertex_UVA4_Y:
                    dst.UVA[3].Y = src.UVA[3].Y;
                    break;
                case PmxEditItem.Vertex_UVA4_Z:
                    dst.UVA[3].Z = src.UVA[3].Z;
                    break;
                case PmxEditItem.Vertex_UVA4_W:
                    dst.UVA[3].W = src.UVA[3].W;
                    break;
                case PmxEditItem.Vertex_DeformType:
                    dst.Deform = src.Deform;
                    break;
                // Vertex_Weight copies entries 0 to 3 of the Weight array. Weight0 to Weight3
                // address the same entries singly, and their _Bone and _Value variants copy just
                // one field of an entry.
                case PmxEditItem.Vertex_Weight:
                    dst.Weight[0] = src.Weight[0];
                    dst.Weight[1] = src.Weight[1];
                    dst.Weight[2] = src.Weight[2];
                    dst.Weight[3] = src.Weight[3];
                    break;
                case PmxEditItem.Vertex_Weight0:
                    dst.Weight[0] = src.Weight[0];
                    break;
                case PmxEditItem.Vertex_Weight0_Bone:
                    dst.Weight[0].Bone = src.Weight[0].Bone;
                    break;
                case PmxEditItem.Vertex_Weight0_Value:
                    dst.Weight[0].Value = src.Weight[0].Value;
                    break;
                case PmxEditItem.Vertex_Weight1:
                    dst.Weight[1] = src.Weight[1];
                    break;
                case PmxEditItem.Vertex_Weight1_Bone:
                    dst.Weight[1].Bone = src.Weight[1].Bone;
                    break;
                case PmxEditItem.Vertex_Weight1_Value:
                    dst.Weight[1].Value = src.Weight[1].Value;
                    break;
                case PmxEditItem.Vertex_Weight2:
                    dst.Weight[2] = src.Weight[2];
                    break;
                case PmxEditItem.Vertex_Weight2_Bone:
                    dst.Weight[2].Bone = src.Weight[2].Bone;
                    break;
                case PmxEditItem.Vertex_Weight2_Value:
                    dst.Weight[2].Value = src.Weight[2].Value;
                    break;
                case PmxEditItem.Vertex_Weight3:
                    dst.Weight[3] = src.Weight[3];
                    break;
                case PmxEditItem.Vertex_Weight3_Bone:
                    dst.Weight[3].Bone = src.Weight[3].Bone;
                    break;
                case PmxEditItem.Vertex_Weight3_Value:
                    dst.Weight[3].Value = src.Weight[3].Value;
                    break;
                case PmxEditItem.Vertex_EdgeScale:
                    dst.EdgeScale = src.EdgeScale;
                    break;
                // The SDEF items map to C0, R0 and R1 and copy them whole or by component.
                // Vertex_SDEF_C targets C0.
                case PmxEditItem.Vertex_SDEF_C:
                    dst.C0 = src.C0;
                    break;
                case PmxEditItem.Vertex_SDEF_C_X:
                    dst.C0.X = src.C0.X;
                    break;
                case PmxEditItem.Vertex_SDEF_C_Y:
                    dst.C0.Y = src.C0.Y;
                    break;
                case PmxEditItem.Vertex_SDEF_C_Z:
                    dst.C0.Z = src.C0.Z;
                    break;
                case PmxEditItem.Vertex_SDEF_R0:
                    dst.R0 = src.R0;
                    break;
                case PmxEditItem.Vertex_SDEF_R0_X:
                    dst.R0.X = src.R0.X;
                    break;
                case PmxEditItem.Vertex_SDEF_R0_Y:
                    dst.R0.Y = src.R0.Y;
                    break;
                case PmxEditItem.Vertex_SDEF_R0_Z:
                    dst.R0.Z = src.R0.Z;
                    break;
                case PmxEditItem.Vertex_SDEF_R1:
                    dst.R1 = src.R1;
                    break;
                case PmxEditItem.Vertex_SDEF_R1_X:
                    dst.R1.X = src.R1.X;
                    break;
                case PmxEditItem.Vertex_SDEF_R1_Y:
                    dst.R1.Y = src.R1.Y;
                    break;
                case PmxEditItem.Vertex_SDEF_R1_Z:
                    dst.R1.Z = src.R1.Z;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Overload for a face held as three separate ints. The chosen corner, or all three for
        /// Face, is written through the ref parameters. Any other item leaves them unchanged.
        /// </summary>
        public static void UpdateItem_Face(PmxEditItem item,
            int src_v0, int src_v1, int src_v2,
            ref int dst_v0, ref int dst_v1, ref int dst_v2)
        {
            switch (item)
            {
                case PmxEditItem.Face:
                    dst_v0 = src_v0;
                    dst_v1 = src_v1;
                    dst_v2 = src_v2;
                    break;
                case PmxEditItem.Face_V0:
                    dst_v0 = src_v0;
                    break;
                case PmxEditItem.Face_V1:
                    dst_v1 = src_v1;
                    break;
                case PmxEditItem.Face_V2:
                    dst_v2 = src_v2;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Overload for the flat face list. fx is the position of the face's first vertex index,
        /// and the corners sit at fx, fx + 1 and fx + 2; fx 6 with Face_V2 writes faceList[8]. The
        /// List indexer throws if a written position is past the end.
        /// </summary>
        public static void UpdateItem_Face(PmxEditItem item,
            int src_v0, int src_v1, int src_v2,
            List<int> faceList, int fx)
        {
            switch (item)
            {
                case PmxEditItem.Face:
                    faceList[fx] = src_v0;
                    faceList[fx + 1] = src_v1;
                    faceList[fx + 2] = src_v2;
                    break;
                case PmxEditItem.Face_V0:
                    faceList[fx] = src_v0;
                    break;
                case PmxEditItem.Face_V1:
                    faceList[fx + 1] = src_v1;
                    break;
                case PmxEditItem.Face_V2:
                    faceList[fx + 2] = src_v2;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Material items copy the whole material, one color, one channel of a color, one flag or
        /// one single setting.
        /// </summary>
        public static void UpdateItem_Material(PmxEditItem item, PmxMaterial src, PmxMaterial dst)
        {
            switch (item)
            {
                case PmxEditItem.Material:
                    // Whole-material copy through FromPmxMaterial, with false as the second
                    // argument, as in the other whole-object cases of this region.
                    dst.FromPmxMaterial(src, false);
                    break;
                case PmxEditItem.Material_Name:
                    dst.Name = src.Name;
                    break;
                case PmxEditItem.Material_NameE:
                    dst.NameE = src.NameE;
                    break;
                case PmxEditItem.Material_Diffuse:
                    dst.Diffuse = src.Diffuse;
                    break;
                case PmxEditItem.Material_Diffuse_R:
                    dst.Diffuse.Red = src.Diffuse.Red;
                    break;
                case PmxEditItem.Material_Diffuse_G:
                    dst.Diffuse.Green = src.Diffuse.Green;
                    break;
                case PmxEditItem.Material_Diffuse_B:
                    dst.Diffuse.Blue = src.Diffuse.Blue;
                    break;
                case PmxEditItem.Material_Diffuse_A:
                    dst.Diffuse.Alpha = src.Diffuse.Alpha;
                    break;
                case PmxEditItem.Material_Specular:
                    dst.Specular = src.Specular;
                    break;
                case PmxEditItem.Material_Specular_R:
                    dst.Specular.Red = src.Specular.Red;
                    break;
                case PmxEditItem.Material_Specular_G:
                    dst.Specular.Green = src.Specular.Green;
                    break;
                case PmxEditItem.Material_Specular_B:
                    dst.Specular.Blue = src.Specular.Blue;
                    break;
                case PmxEditItem.Material_Specular_Power:
                    dst.Power = src.Power;
                    break;
                case PmxEditItem.Material_Ambient:
                    dst.Ambient = src.Ambient;
                    break;
                case PmxEditItem.Material_Ambient_R:
                    dst.Ambient.Red = src.Ambient.Red;
                    break;
                case PmxEditItem.Material_Ambient_G:
                    dst.Ambient.Green = src.Ambient.Green;
                    break;
                case PmxEditItem.Material_Ambient_B:
                    dst.Ambient.Blue = src.Ambient.Blue;
                    break;
                // Material_DiffuseAmbient copies both Ambient and Diffuse in one step.
                case PmxEditItem.Material_DiffuseAmbient:
                    dst.Ambient = src.Ambient;
                    dst.Diffuse = src.Diffuse;
                    break;
                // Flag items read one flag from src with GetFlag and set only that flag on dst;
                // the other flags keep their values.
                case PmxEditItem.Material_Flags_DrawBoth:
                    dst.SetFlag(PmxMaterial.MaterialFlags.DrawBoth, src.GetFlag(PmxMaterial.MaterialFlags.DrawBoth));
                    break;
                case PmxEditItem.Material_Flags_Shadow:
                    dst.SetFlag(PmxMaterial.MaterialFlags.Shadow, src.GetFlag(PmxMaterial.MaterialFlags.Shadow));
                    break;
                case PmxEditItem.Material_Flags_SelfShadowMap:
                    dst.SetFlag(PmxMaterial.MaterialFlags.SelfShadowMap, src.GetFlag(PmxMaterial.MaterialFlags.SelfShadowMap));
                    break;
                case PmxEditItem.Material_Flags_SelfShadow:
                    dst.SetFlag(PmxMaterial.MaterialFlags.SelfShadow, src.GetFlag(PmxMaterial.MaterialFlags.SelfShadow));
                    break;
                case PmxEditItem.Material_Flags_Edge:
                    dst.SetFlag(PmxMaterial.MaterialFlags.Edge, src.GetFlag(PmxMaterial.MaterialFlags.Edge));
                    break;
                case PmxEditItem.Material_EdgeSize:
                    dst.EdgeSize = src.EdgeSize;
                    break;
                case PmxEditItem.Material_EdgeColor:
                    dst.EdgeColor = src.EdgeColor;
                    break;
                case PmxEditItem.Material_EdgeColor_R:
                    dst.EdgeColor.Red = src.EdgeColor.Red;
                    break;
                case PmxEditItem.Material_EdgeColor_G:
                    dst.EdgeColor.Green = src.EdgeColor.Green;
                    break;
                case PmxEditItem.Material_EdgeColor_B:
                    dst.EdgeColor.Blue = src.EdgeColor.Blue;
                    break;
                case PmxEditItem.Material_EdgeColor_A:
                    dst.EdgeColor.Alpha = src.EdgeColor.Alpha;
                    break;
                case PmxEditItem.Material_FaceCount:
                    dst.FaceCount = src.FaceCount;
                    break;
                case PmxEditItem.Material_Tex:
                    dst.Tex = src.Tex;
                    break;
                case PmxEditItem.Material_Sphere:
                    dst.Sphere = src.Sphere;
                    break;
                case PmxEditItem.Material_SphereMode:
                    dst.SphereMode = src.SphereMode;
                    break;
                case PmxEditItem.Material_Toon:
                    dst.Toon = src.Toon;
                    break;
                case PmxEditItem.Material_Memo:
                    dst.Memo = src.Memo;
                    break;
                default:
                    break;
            }
        }

        public static void UpdateItem_Bone(PmxEditItem item, PmxBone src, PmxBone dst)
        {
            switch (item)
            {
                case PmxEditItem.Bone:
                    // Whole-bone copy through FromPmxBone with false, the same pattern as
                    // materials, morphs, nodes, bodies and joints.
                    dst.FromPmxBone(src, false);
                    break;
                case PmxEditItem.Bone_Name:
                    dst.Name = src.Name;
                    break;
                case PmxEditItem.Bone_NameE:
                    dst.NameE = src.NameE;
                    break;
                case PmxEditItem.Bone_Flags_ToBone:
                    dst.SetFlag(PmxBone.BoneFlags.ToBone, src.GetFlag(PmxBone.BoneFlags.ToBone));
                    break;
                case PmxEditItem.Bone_Flags_Rotation:
                    dst.SetFlag(PmxBone.BoneFlags.Rotation, src.GetFlag(PmxBone.BoneFlags.Rotation));
                    break;
                case PmxEditItem.Bone_Flags_Translation:
                    dst.SetFlag(PmxBone.BoneFlags.Translation, src.GetFlag(PmxBone.BoneFlags.Translation));
                    break;
                case PmxEditItem.Bone_Flags_Visible:
                    dst.SetFlag(PmxBone.BoneFlags.Visible, src.GetFlag(PmxBone.BoneFlags.Visible));
                    break;
                case PmxEditItem.Bone_Flags_Enable:
                    dst.SetFlag(PmxBone.BoneFlags.Enable, src.GetFlag(PmxBone.BoneFlags.Enable));
                    break;
                case PmxEditItem.Bone_Flags_IK:
                    dst.SetFlag(PmxBone.BoneFlags.IK, src.GetFlag(PmxBone.BoneFlags.IK));
                    break;
                case PmxEditItem.Bone_Flags_AppendRotation:
                    dst.SetFlag(PmxBone.BoneFlags.AppendRotation, src.GetFlag(PmxBone.BoneFlags.AppendRotation));
                    break;
                case PmxEditItem.Bone_Flags_AppendTranslation:
                    dst.SetFlag(PmxBone.BoneFlags.AppendTranslation, src.GetFlag(PmxBone.BoneFlags.AppendTranslation));
                    break;
                case PmxEditItem.Bone_Flags_FixAxis:
                    dst.SetFlag(PmxBone.BoneFlags.FixAxis, src.GetFlag(PmxBone.BoneFlags.FixAxis));
                    break;
                case PmxEditItem.Bone_Flags_LocalFrame:
                    dst.SetFlag(PmxBone.BoneFlags.LocalFrame, src.GetFlag(PmxBone.BoneFlags.LocalFrame));
                    break;
                case PmxEditItem.Bone_Flags_AfterPhysics:
                    dst.SetFlag(PmxBone.BoneFlags.AfterPhysics, src.GetFlag(PmxBone.BoneFlags.AfterPhysics));
                    break;
                case PmxEditItem.Bone_Flags_ExtParent:
                    dst.SetFlag(PmxBone.BoneFlags.ExtParent, src.GetFlag(PmxBone.BoneFlags.ExtParent));
                    break;
                // Parent, To_Bone and AppendParent are copied by plain assignment. Nothing here
                // adjusts other bones or the index table.
                case PmxEditItem.Bone_Parent:
                    dst.Parent = src.Parent;
                    break;
                case PmxEditItem.Bone_To_Bone:
                    dst.To_Bone = src.To_Bone;
                    break;
                case PmxEditItem.Bone_To_Offset:
                    dst.To_Offset = src.To_Offset;
                    break;
                case PmxEditItem.Bone_To_Offset_X:
                    dst.To_Offset.X = src.To_Offset.X;
                    break;
                case PmxEditItem.Bone_To_Offset_Y:
                    dst.To_Offset.Y = src.To_Offset.Y;
                    break;
                case PmxEditItem.Bone_To_Offset_Z:
                    dst.To_Offset.Z = src.To_Offset.Z;
                    break;
                case PmxEditItem.Bone_Position:
                    dst.Position = src.Position;
                    break;
                case PmxEditItem.Bone_Position_X:
                    dst.Position.X = src.Position.X;
                    break;
                case PmxEditItem.Bone_Position_Y:
                    dst.Position.Y = src.Position.Y;
                    break;
                case PmxEditItem.Bone_Position_Z:
                    dst.Position.Z = src.Position.Z;
                    break;
                case PmxEditItem.Bone_Level:
                    dst.Level = src.Level;
                    break;
                case PmxEditItem.Bone_AppendParent:
                    dst.AppendParent = src.AppendParent;
                    break;
                case PmxEditItem.Bone_AppendRatio:
                    dst.AppendRatio = src.AppendRatio;
                    break;
                case PmxEditItem.Bone_Axis:
                    dst.Axis = src.Axis;
                    break;
                case PmxEditItem.Bone_Axis_X:
                    dst.Axis.X = src.Axis.X;
                    break;
                case PmxEditItem.Bone_Axis_Y:
                    dst.Axis.Y = src.Axis.Y;
                    break;
                case PmxEditItem.Bone_Axis_Z:
                    dst.Axis.Z = src.Axis.Z;
                    break;
                case PmxEditItem.Bone_LocalX:
                    dst.LocalX = src.LocalX;
                    break;
                case PmxEditItem.Bone_LocalX_X:
                    dst.LocalX.X = src.LocalX.X;
                    break;
                case PmxEditItem.Bone_LocalX_Y:
                    dst.LocalX.Y = src.LocalX.Y;
                    break;
                case PmxEditItem.Bone_LocalX_Z:
                    dst.LocalX.Z = src.LocalX.Z;
                    break;
                case PmxEditItem.Bone_LocalZ:
                    dst.LocalZ = src.LocalZ;
                    break;
                case PmxEditItem.Bone_LocalZ_X:
                    dst.LocalZ.X = src.LocalZ.X;
                    break;
                case PmxEditItem.Bone_LocalZ_Y:
                    dst.LocalZ.Y = src.LocalZ.Y;
                    break;
                case PmxEditItem.Bone_LocalZ_Z:
                    dst.LocalZ.Z = src.LocalZ.Z;
                    break;
                case PmxEditItem.Bone_ExtKey:
                    dst.ExtKey = src.ExtKey;
                    break;
                // Items not handled above fall through to UpdateItem_IK with both bones' IK
                // objects, so IK items can also be applied through this method.
                default:
                    UpdateItem_IK(item, src.IK, dst.IK);
                    break;
            }
        }

        public static void UpdateItem_IK(PmxEditItem item, PmxIK src, PmxIK dst)
        {
            switch (item)
            {
                case PmxEditItem.IK:
                    dst.FromPmxIK(src);
                    break;
                case PmxEditItem.IK_Target:
                    dst.Target = src.Target;
                    break;
                case PmxEditItem.IK_LoopCount:
                    dst.LoopCount = src.LoopCount;
                    break;
                case PmxEditItem.IK_Angle:
                    dst.Angle = src.Angle;
                    break;
                // IK_Link replaces links pairwise with clones of the source links, only up to the
                // shorter list. With 5 source links and 3 target links, the 3 target links are
                // replaced; no link is added or removed.
                case PmxEditItem.IK_Link:

                    int count = Math.Min(src.LinkList.Count, dst.LinkList.Count);
                    for(int i=0; i< count; i++)
                    {
                        dst.LinkList[i] = src.LinkList[i].Clone();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Edits one IK link; Low and High are copied whole or by a single axis component.
        /// </summary>
        public static void UpdateItem_IKLink(PmxEditItem item, PmxIK.IKLink src, PmxIK.IKLink dst)
        {
            switch (item)
            {
                case PmxEditItem.IKLink:
                    dst.FromIKLink(src);
                    break;
                case PmxEditItem.IKLink_Bone:
                    dst.Bone = src.Bone;
                    break;
                case PmxEditItem.IKLink_IsLimit:
                    dst.IsLimit = src.IsLimit;
                    break;
                case PmxEditItem.IKLink_Low:
                    dst.Low = src.Low;
                    break;
                case PmxEditItem.IKLink_Low_X:
                    dst.Low.X = src.Low.X;
                    break;
                case PmxEditItem.IKLink_Low_Y:
                    dst.Low.Y = src.Low.Y;
                    break;
                case PmxEditItem.IKLink_Low_Z:
                    dst.Low.Z = src.Low.Z;
                    break;
                case PmxEditItem.IKLink_High:
                    dst.High = src.High;
                    break;
                case PmxEditItem.IKLink_High_X:
                    dst.High.X = src.High.X;
                    break;
                case PmxEditItem.IKLink_High_Y:
                    dst.High.Y = src.High.Y;
                    break;
                case PmxEditItem.IKLink_High_Z:
                    dst.High.Z = src.High.Z;
                    break;
                default:
                    break;
            }
        }

        public static void UpdateItem_Morph(PmxEditItem item, PmxMorph src, PmxMorph dst)
        {
            switch (item)
            {
                case PmxEditItem.Morph:
                    dst.FromPmxMorph(src, false);
                    break;
                case PmxEditItem.Morph_Name:
                    dst.Name = src.Name;
                    break;
                case PmxEditItem.Morph_NameE:
                    dst.NameE = src.NameE;
                    break;
                case PmxEditItem.Morph_Panel:
                    dst.Panel = src.Panel;
                    break;
                case PmxEditItem.Morph_Kind:
                    dst.Kind = src.Kind;
                    break;
                // Like IK_Link, this replaces offsets pairwise with clones, up to the shorter
                // list, so the number of offsets in dst never changes.
                case PmxEditItem.Morph_Offset:
                    int count = Math.Min(src.OffsetList.Count, dst.OffsetList.Count);
                    for (int i = 0; i < count; i++)
                    {
                        dst.OffsetList[i] = src.OffsetList[i].Clone();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Handles only the base fields shared by every offset class: the whole base part through
        /// FromPmxBaseMorph, or BaseIndex alone.
        /// </summary>
        public static void UpdateItem_BaseMorph(PmxEditItem item,
            PmxBaseMorph src, PmxBaseMorph dst)
        {
            switch (item)
            {
                case PmxEditItem.BaseMorph:
                    dst.FromPmxBaseMorph(src);
                    break;
                case PmxEditItem.BaseMorph_BaseIndex:
                    dst.BaseIndex = src.BaseIndex;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Dispatches on the morph's offset kind, not on item, and casts both offsets with as. If
        /// an offset is not of the class the kind names, the specific method receives null. All
        /// five UV kinds share UpdateItem_UVMorph.
        /// </summary>
        public static void UpdateItem_MorphOffset(PmxEditItem item, PmxMorph.OffsetKind kind,
            PmxBaseMorph src, PmxBaseMorph dst)
        {
            switch (kind)
            {
                case PmxMorph.OffsetKind.Group:
                    UpdateItem_GroupMorph(item, src as PmxGroupMorph, dst as PmxGroupMorph);
                    break;
                case PmxMorph.OffsetKind.Vertex:
                    UpdateItem_VertexMorph(item, src as PmxVertexMorph, dst as PmxVertexMorph);
                    break;
                case PmxMorph.OffsetKind.Bone:
                    UpdateItem_BoneMorph(item, src as PmxBoneMorph, dst as PmxBoneMorph);
                    break;
                case PmxMorph.OffsetKind.Material:
                    UpdateItem_MaterialMorph(item, src as PmxMaterialMorph, dst as PmxMaterialMorph);
                    break;
                case PmxMorph.OffsetKind.UV:
                case PmxMorph.OffsetKind.UVA1:
                case PmxMorph.OffsetKind.UVA2:
                case PmxMorph.OffsetKind.UVA3:
                case PmxMorph.OffsetKind.UVA4:
                    UpdateItem_UVMorph(item, src as PmxUVMorph, dst as PmxUVMorph);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Vertex offsets have three components, so there is no W item here.
        /// </summary>
        public static void UpdateItem_VertexMorph(PmxEditItem item,
            PmxVertexMorph src, PmxVertexMorph dst)
        {
            switch (item)
            {
                case PmxEditItem.VertexMorph:
                    dst.FromPmxVertexMorph(src);
                    break;
                case PmxEditItem.VertexMorph_Index:
                    dst.Index = src.Index;
                    break;
                case PmxEditItem.VertexMorph_Offset:
                    dst.Offset = src.Offset;
                    break;
                case PmxEditItem.VertexMorph_Offset_X:
                    dst.Offset.X = src.Offset.X;
                    break;
                case PmxEditItem.VertexMorph_Offset_Y:
                    dst.Offset.Y = src.Offset.Y;
                    break;
                case PmxEditItem.VertexMorph_Offset_Z:
                    dst.Offset.Z = src.Offset.Z;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// UV offsets have four components, so W is copied as well.
        /// </summary>
        public static void UpdateItem_UVMorph(PmxEditItem item,
            PmxUVMorph src, PmxUVMorph dst)
        {
            switch (item)
            {
                case PmxEditItem.UVMorph:
                    dst.FromPmxUVMorph(src);
                    break;
                case PmxEditItem.UVMorph_Index:
                    dst.Index = src.Index;
                    break;
                case PmxEditItem.UVMorph_Offset:
                    dst.Offset = src.Offset;
                    break;
                case PmxEditItem.UVMorph_Offset_X:
                    dst.Offset.X = src.Offset.X;
                    break;
                case PmxEditItem.UVMorph_Offset_Y:
                    dst.Offset.Y = src.Offset.Y;
                    break;
                case PmxEditItem.UVMorph_Offset_Z:
                    dst.Offset.Z = src.Offset.Z;
                    break;
                case PmxEditItem.UVMorph_Offset_W:
                    dst.Offset.W = src.Offset.W;
                    break;
                default:
                    break;
            }
        }

        public static void UpdateItem_BoneMorph(PmxEditItem item,
            PmxBoneMorph src, PmxBoneMorph dst)
        {
            switch (item)
            {
                case PmxEditItem.BoneMorph:
                    dst.FromPmxBoneMorph(src);
                    break;
                case PmxEditItem.BoneMorph_Index:
                    dst.Index = src.Index;
                    break;
                case PmxEditItem.BoneMorph_Translation:
                    dst.Translation = src.Translation;
                    break;
                case PmxEditItem.BoneMorph_Translation_X:
                    dst.Translation.X = src.Translation.X;
                    break;
                case PmxEditItem.BoneMorph_Translation_Y:
                    dst.Translation.Y = src.Translation.Y;
                    break;
                case PmxEditItem.BoneMorph_Translation_Z:
                    dst.Translation.Z = src.Translation.Z;
                    break;
                // All four rotation items, the single-axis ones included, copy the whole Rotaion
                // value.
                case PmxEditItem.BoneMorph_Rotaion:
                case PmxEditItem.BoneMorph_Rotaion_X:
                case PmxEditItem.BoneMorph_Rotaion_Y:
                case PmxEditItem.BoneMorph_Rotaion_Z:
                    dst.Rotaion = src.Rotaion;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Material-morph colors are stored as four-component vectors. R, G, B and A map to X, Y, Z
        /// and W, and Specular_Power writes Specular.W.
        /// </summary>
        public static void UpdateItem_MaterialMorph(PmxEditItem item,
            PmxMaterialMorph src, PmxMaterialMorph dst)
        {
            switch (item)
            {
                case PmxEditItem.MaterialMorph:
                    dst.FromPmxMaterialMorph(src);
                    break;
                case PmxEditItem.MaterialMorph_Index:
                    dst.Index = src.Index;
                    break;
                case PmxEditItem.MaterialMorph_Op:
                    dst.Op = src.Op;
                    break;
                case PmxEditItem.MaterialMorph_Diffuse:
                    dst.Data.Diffuse = src.Data.Diffuse;
                    break;
                case PmxEditItem.MaterialMorph_Diffuse_R:
                    dst.Data.Diffuse.X = src.Data.Diffuse.X;
                    break;
                case PmxEditItem.MaterialMorph_Diffuse_G:
                    dst.Data.Diffuse.Y = src.Data.Diffuse.Y;
                    break;
                case PmxEditItem.MaterialMorph_Diffuse_B:
                    dst.Data.Diffuse.Z = src.Data.Diffuse.Z;
                    break;
                case PmxEditItem.MaterialMorph_Diffuse_A:
                    dst.Data.Diffuse.W = src.Data.Diffuse.W;
                    break;
                case PmxEditItem.MaterialMorph_Specular:
                    dst.Data.Specular = src.Data.Specular;
                    break;
                case PmxEditItem.MaterialMorph_Specular_R:
                    dst.Data.Specular.X = src.Data.Specular.X;
                    break;
                case PmxEditItem.MaterialMorph_Specular_G:
                    dst.Data.Specular.Y = src.Data.Specular.Y;
                    break;
                case PmxEditItem.MaterialMorph_Specular_B:
                    dst.Data.Specular.Z = src.Data.Specular.Z;
                    break;
                case PmxEditItem.MaterialMorph_Specular_Power:
                    dst.Data.Specular.W = src.Data.Specular.W;
                    break;
                case PmxEditItem.MaterialMorph_Ambient:
                    dst.Data.Ambient = src.Data.Ambient;
                    break;
                case PmxEditItem.MaterialMorph_Ambient_R:
                    dst.Data.Ambient.X = src.Data.Ambient.X;
                    break;
                case PmxEditItem.MaterialMorph_Ambient_G:
                    dst.Data.Ambient.Y = src.Data.Ambient.Y;
                    break;
                case PmxEditItem.MaterialMorph_Ambient_B:
                    dst.Data.Ambient.Z = src.Data.Ambient.Z;
                    break;
                case PmxEditItem.MaterialMorph_EdgeSize:
                    dst.Data.EdgeSize = src.Data.EdgeSize;
                    break;
                case PmxEditItem.MaterialMorph_EdgeColor:
                    dst.Data.EdgeColor = src.Data.EdgeColor;
                    break;
                case PmxEditItem.MaterialMorph_EdgeColor_R:
                    dst.Data.EdgeColor.X = src.Data.EdgeColor.X;
                    break;
                case PmxEditItem.MaterialMorph_EdgeColor_G:
                    dst.Data.EdgeColor.Y = src.Data.EdgeColor.Y;
                    break;
                case PmxEditItem.MaterialMorph_EdgeColor_B:
                    dst.Data.EdgeColor.Z = src.Data.EdgeColor.Z;
                    break;
                case PmxEditItem.MaterialMorph_EdgeColor_A:
                    dst.Data.EdgeColor.W = src.Data.EdgeColor.W;
                    break;
                // The texture, sphere and toon entries use the same R-to-X through A-to-W mapping.
                case PmxEditItem.MaterialMorph_Tex:
                    dst.Data.Tex = src.Data.Tex;
                    break;
                case PmxEditItem.MaterialMorph_Tex_R:
                    dst.Data.Tex.X = src.Data.Tex.X;
                    break;
                case PmxEditItem.MaterialMorph_Tex_G:
                    dst.Data.Tex.Y = src.Data.Tex.Y;
                    break;
                case PmxEditItem.MaterialMorph_Tex_B:
                    dst.Data.Tex.Z = src.Data.Tex.Z;
                    break;
                case PmxEditItem.MaterialMorph_Tex_A:
                    dst.Data.Tex.W = src.Data.Tex.W;
                    break;
                case PmxEditItem.MaterialMorph_Sphere:
                    dst.Data.Sphere = src.Data.Sphere;
                    break;
                case PmxEditItem.MaterialMorph_Sphere_R:
                    dst.Data.Sphere.X = src.Data.Sphere.X;
                    break;
                case PmxEditItem.MaterialMorph_Sphere_G:
                    dst.Data.Sphere.Y = src.Data.Sphere.Y;
                    break;
                case PmxEditItem.MaterialMorph_Sphere_B:
                    dst.Data.Sphere.Z = src.Data.Sphere.Z;
                    break;
                case PmxEditItem.MaterialMorph_Sphere_A:
                    dst.Data.Sphere.W = src.Data.Sphere.W;
                    break;
                case PmxEditItem.MaterialMorph_Toon:
                    dst.Data.Toon = src.Data.Toon;
                    break;
                case PmxEditItem.MaterialMorph_Toon_R:
                    dst.Data.Toon.X = src.Data.Toon.X;
                    break;
                case PmxEditItem.MaterialMorph_Toon_G:
                    dst.Data.Toon.Y = src.Data.Toon.Y;
                    break;
                case PmxEditItem.MaterialMorph_Toon_B:
                    dst.Data.Toon.Z = src.Data.Toon.Z;
                    break;
                case PmxEditItem.MaterialMorph_Toon_A:
                    dst.Data.Toon.W = src.Data.Toon.W;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Group offsets carry only an index and a ratio, each copied on its own or together
        /// through FromPmxGroupMorph.
        /// </summary>
        public static void UpdateItem_GroupMorph(PmxEditItem item,
            PmxGroupMorph src, PmxGroupMorph dst)
        {
            switch (item)
            {
                case PmxEditItem.GroupMorph:
                    dst.FromPmxGroupMorph(src);
                    break;
                case PmxEditItem.GroupMorph_Index:
                    dst.Index = src.Index;
                    break;
                case PmxEditItem.GroupMorph_Ratio:
                    dst.Ratio = src.Ratio;
                    break;
                default:
                    break;
            }
        }

        public static void UpdateItem_Node(PmxEditItem item, PmxNode src, PmxNode dst)
        {
            // A system node as dst is never changed, whatever item is. This also means
            // Node_SystemNode cannot clear the flag on a node that already has it.
            if (dst.SystemNode) return;
            switch (item)
            {
                case PmxEditItem.Node:
                    dst.FromPmxNode(src, false);
                    break;
                case PmxEditItem.Node_Name:
                    dst.Name = src.Name;
                    break;
                case PmxEditItem.Node_NameE:
                    dst.NameE = src.NameE;
                    break;
                case PmxEditItem.Node_SystemNode:
                    dst.SystemNode = src.SystemNode;
                    break;
                // Elements are replaced with clones pairwise up to the shorter list, so the target
                // keeps its element count.
                case PmxEditItem.Node_Element:
                    int count = Math.Min(src.ElementList.Count, dst.ElementList.Count);
                    for(int i=0; i< count; i++)
                        dst.ElementList[i] = src.ElementList[i].Clone();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Copies one display-node element's type, index, or both through FromNodeElement.
        /// </summary>
        public static void UpdateItem_NodeElement(PmxEditItem item,
            PmxNode.NodeElement src, PmxNode.NodeElement dst)
        {
            switch (item)
            {
                case PmxEditItem.NodeElement:
                    dst.FromNodeElement(src);
                    break;
                case PmxEditItem.NodeElement_ElementType:
                    dst.ElementType = src.ElementType;
                    break;
                case PmxEditItem.NodeElement_Index:
                    dst.Index = src.Index;
                    break;
                default:
                    break;
            }
        }


        public static void UpdateItem_Body(PmxEditItem item, PmxBody src, PmxBody dst)
        {
            switch (item)
            {
                case PmxEditItem.Body:
                    dst.FromPmxBody(src, false);
                    break;
                case PmxEditItem.Body_Name:
                    dst.Name = src.Name;
                    break;
                case PmxEditItem.Body_NameE:
                    dst.NameE = src.NameE;
                    break;
                case PmxEditItem.Body_Mode:
                    dst.Mode = src.Mode;
                    break;
                case PmxEditItem.Body_Bone:
                    dst.Bone = src.Bone;
                    break;
                case PmxEditItem.Body_Group:
                    dst.Group = src.Group;
                    break;
                // Body_PassGroup copies as many entries as src.PassGroup holds. The numbered items
                // 1 to 16 copy one entry each, at the item's number minus one.
                case PmxEditItem.Body_PassGroup:
                    for (int i = 0; i < src.PassGroup.Length; i++)
                        dst.PassGroup[i] = src.PassGroup[i];
                    break;
                case PmxEditItem.Body_PassGroup_1:
                    dst.PassGroup[0] = src.PassGroup[0];
                    break;
                case PmxEditItem.Body_PassGroup_2:
                    dst.PassGroup[1] = src.PassGroup[1];
                    break;
                case PmxEditItem.Body_PassGroup_3:
                    dst.PassGroup[2] = src.PassGroup[2];
                    break;
                case PmxEditItem.Body_PassGroup_4:
                    dst.PassGroup[3] = src.PassGroup[3];
                    break;
                case PmxEditItem.Body_PassGroup_5:
                    dst.PassGroup[4] = src.PassGroup[4];
                    break;
                case PmxEditItem.Body_PassGroup_6:
                    dst.PassGroup[5] = src.PassGroup[5];
                    break;
                case PmxEditItem.Body_PassGroup_7:
                    dst.PassGroup[6] = src.PassGroup[6];
                    break;
                case PmxEditItem.Body_PassGroup_8:
                    dst.PassGroup[7] = src.PassGroup[7];
                    break;
                case PmxEditItem.Body_PassGroup_9:
                    dst.PassGroup[8] = src.PassGroup[8];
                    break;
                case PmxEditItem.Body_PassGroup_10:
                    dst.PassGroup[9] = src.PassGroup[9];
                    break;
                case PmxEditItem.Body_PassGroup_11:
                    dst.PassGroup[10] = src.PassGroup[10];
                    break;
                case PmxEditItem.Body_PassGroup_12:
                    dst.PassGroup[11] = src.PassGroup[11];
                    break;
                case PmxEditItem.Body_PassGroup_13:
                    dst.PassGroup[12] = src.PassGroup[12];
                    break;
                case PmxEditItem.Body_PassGroup_14:
                    dst.PassGroup[13] = src.PassGroup[13];
                    break;
                case PmxEditItem.Body_PassGroup_15:
                    dst.PassGroup[14] = src.PassGroup[14];
                    break;
                case PmxEditItem.Body_PassGroup_16:
                    dst.PassGroup[15] = src.PassGroup[15];
                    break;
                case PmxEditItem.Body_BoxType:
                    dst.BoxType = src.BoxType;
                    break;
                case PmxEditItem.Body_BoxSize:
                    dst.BoxSize = src.BoxSize;
                    break;
                case PmxEditItem.Body_BoxSize_X:
                    dst.BoxSize.X = src.BoxSize.X;
                    break;
                case PmxEditItem.Body_BoxSize_Y:
                    dst.BoxSize.Y = src.BoxSize.Y;
                    break;
                case PmxEditItem.Body_BoxSize_Z:
                    dst.BoxSize.Z = src.BoxSize.Z;
                    break;
                case PmxEditItem.Body_Position:
                    dst.Position = src.Position;
                    break;
                case PmxEditItem.Body_Position_X:
                    dst.Position.X = src.Position.X;
                    break;
                case PmxEditItem.Body_Position_Y:
                    dst.Position.Y = src.Position.Y;
                    break;
                case PmxEditItem.Body_Position_Z:
                    dst.Position.Z = src.Position.Z;
                    break;
                case PmxEditItem.Body_Rotation:
                    dst.Rotation = src.Rotation;
                    break;
                case PmxEditItem.Body_Rotation_X:
                    dst.Rotation.X = src.Rotation.X;
                    break;
                case PmxEditItem.Body_Rotation_Y:
                    dst.Rotation.Y = src.Rotation.Y;
                    break;
                case PmxEditItem.Body_Rotation_Z:
                    dst.Rotation.Z = src.Rotation.Z;
                    break;
                case PmxEditItem.Body_Mass:
                    dst.Mass = src.Mass;
                    break;
                case PmxEditItem.Body_PositionDamping:
                    dst.PositionDamping = src.PositionDamping;
                    break;
                case PmxEditItem.Body_RotationDamping:
                    dst.RotationDamping = src.RotationDamping;
                    break;
                case PmxEditItem.Body_Restitution:
                    dst.Restitution = src.Restitution;
                    break;
                case PmxEditItem.Body_Friction:
                    dst.Friction = src.Friction;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Joint items copy the whole joint, a name, the kind, one of the two bodies, or a vector
        /// whole or by its X, Y or Z component.
        /// </summary>
        public static void UpdateItem_Joint(PmxEditItem item, PmxJoint src, PmxJoint dst)
        {
            switch (item)
            {
                case PmxEditItem.Joint:
                    dst.FromPmxJoint(src, false);
                    break;
                case PmxEditItem.Joint_Name:
                    dst.Name = src.Name;
                    break;
                case PmxEditItem.Joint_NameE:
                    dst.NameE = src.NameE;
                    break;
                case PmxEditItem.Joint_Kind:
                    dst.Kind = src.Kind;
                    break;
                case PmxEditItem.Joint_BodyA:
                    dst.BodyA = src.BodyA;
                    break;
                case PmxEditItem.Joint_BodyB:
                    dst.BodyB = src.BodyB;
                    break;
                case PmxEditItem.Joint_Position:
                    dst.Position = src.Position;
                    break;
                case PmxEditItem.Joint_Position_X:
                    dst.Position.X = src.Position.X;
                    break;
                case PmxEditItem.Joint_Position_Y:
                    dst.Position.Y = src.Position.Y;
                    break;
                case PmxEditItem.Joint_Position_Z:
                    dst.Position.Z = src.Position.Z;
                    break;
                case PmxEditItem.Joint_Rotation:
                    dst.Rotation = src.Rotation;
                    break;
                case PmxEditItem.Joint_Rotation_X:
                    dst.Rotation.X = src.Rotation.X;
                    break;
                case PmxEditItem.Joint_Rotation_Y:
                    dst.Rotation.Y = src.Rotation.Y;
                    break;
                case PmxEditItem.Joint_Rotation_Z:
                    dst.Rotation.Z = src.Rotation.Z;
                    break;
                // The move and angle limits and the two spring constants each have a whole-vector
                // item and three component items.
                case PmxEditItem.Joint_Limit_MoveLow:
                    dst.Limit_MoveLow = src.Limit_MoveLow;
                    break;
                case PmxEditItem.Joint_Limit_MoveLow_X:
                    dst.Limit_MoveLow.X = src.Limit_MoveLow.X;
                    break;
                case PmxEditItem.Joint_Limit_MoveLow_Y:
                    dst.Limit_MoveLow.Y = src.Limit_MoveLow.Y;
                    break;
                case PmxEditItem.Joint_Limit_MoveLow_Z:
                    dst.Limit_MoveLow.Z = src.Limit_MoveLow.Z;
                    break;
                case PmxEditItem.Joint_Limit_MoveHigh:
                    dst.Limit_MoveHigh = src.Limit_MoveHigh;
                    break;
                case PmxEditItem.Joint_Limit_MoveHigh_X:
                    dst.Limit_MoveHigh.X = src.Limit_MoveHigh.X;
                    break;
                case PmxEditItem.Joint_Limit_MoveHigh_Y:
                    dst.Limit_MoveHigh.Y = src.Limit_MoveHigh.Y;
                    break;
                case PmxEditItem.Joint_Limit_MoveHigh_Z:
                    dst.Limit_MoveHigh.Z = src.Limit_MoveHigh.Z;
                    break;
                case PmxEditItem.Joint_Limit_AngleLow:
                    dst.Limit_AngleLow = src.Limit_AngleLow;
                    break;
                case PmxEditItem.Joint_Limit_AngleLow_X:
                    dst.Limit_AngleLow.X = src.Limit_AngleLow.X;
                    break;
                case PmxEditItem.Joint_Limit_AngleLow_Y:
                    dst.Limit_AngleLow.Y = src.Limit_AngleLow.Y;
                    break;
                case PmxEditItem.Joint_Limit_AngleLow_Z:
                    dst.Limit_AngleLow.Z = src.Limit_AngleLow.Z;
                    break;
                case PmxEditItem.Joint_Limit_AngleHigh:
                    dst.Limit_AngleHigh = src.Limit_AngleHigh;
                    break;
                case PmxEditItem.Joint_Limit_AngleHigh_X:
                    dst.Limit_AngleHigh.X = src.Limit_AngleHigh.X;
                    break;
                case PmxEditItem.Joint_Limit_AngleHigh_Y:
                    dst.Limit_AngleHigh.Y = src.Limit_AngleHigh.Y;
                    break;
                case PmxEditItem.Joint_Limit_AngleHigh_Z:
                    dst.Limit_AngleHigh.Z = src.Limit_AngleHigh.Z;
                    break;
                case PmxEditItem.Joint_SpConst_Move:
                    dst.SpConst_Move = src.SpConst_Move;
                    break;
                case PmxEditItem.Joint_SpConst_Move_X:
                    dst.SpConst_Move.X = src.SpConst_Move.X;
                    break;
                case PmxEditItem.Joint_SpConst_Move_Y:
                    dst.SpConst_Move.Y = src.SpConst_Move.Y;
                    break;
                case PmxEditItem.Joint_SpConst_Move_Z:
                    dst.SpConst_Move.Z = src.SpConst_Move.Z;
                    break;
                case PmxEditItem.Joint_SpConst_Rotate:
                    dst.SpConst_Rotate = src.SpConst_Rotate;
                    break;
                case PmxEditItem.Joint_SpConst_Rotate_X:
                    dst.SpConst_Rotate.X = src.SpConst_Rotate.X;
                    break;
                case PmxEditItem.Joint_SpConst_Rotate_Y:
                    dst.SpConst_Rotate.Y = src.SpConst_Rotate.Y;
                    break;
                case PmxEditItem.Joint_SpConst_Rotate_Z:
                    dst.SpConst_Rotate.Z = src.SpConst_Rotate.Z;
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
