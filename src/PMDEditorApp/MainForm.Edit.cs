/*
 * Builds the main window's Edit menu: undo and redo items that follow the UndoManager, then
 * submenus for materials, vertices and faces, bones, morphs, display frames, bodies and joints,
 * and the whole model. Each item's click asks for its inputs through one or more EditInputDialogs,
 * then runs a single model operation. Items that call PmxEdit hand it the UndoManager and
 * UpdateModel. Items that call PmdProc go through EditModel, which snapshots the whole model
 * before the call and records the snapshot only when the call reports a change. A cancelled
 * dialog, a missing required pick or a bad insert position throws OperationCanceledException, and
 * Item's handler swallows it, so the click ends with no edit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SlimDX;

namespace PMDEditor
{
	/// <summary>
	/// The Edit menu: undo and redo, and one item a PmxEdit or PmdProc operation
	/// that changes the model, each item named after its operation and asking what the call needs
	/// through EditInputDialog.
	/// </summary>
	public partial class MainForm
	{
		public ToolStripMenuItem EditMenu;
		public ToolStripMenuItem UndoItem;
		public ToolStripMenuItem RedoItem;
		/// <summary>
		/// Created on the model in InitializeEditMenu and re-pointed by ResetEdit; the menu items
		/// below call PmxEdit's static methods rather than this instance.
		/// </summary>
		public PmxEdit Edit;

		/// <summary>Shows an input dialog, true for OK; a test answers in its place.</summary>
		public Func<EditInputDialog, bool> AskInput;
		/// <summary>Shows a file dialog, true for OK; a test answers in its place.</summary>
		public Func<FileDialog, bool> AskFileName;

		/// <summary>
		/// Makes the Edit menu, after the File menu, on the current model and the window's
		/// UndoManager; after an edit, an undo or a redo, UpdateModel re-initialises the view.
		/// </summary>
		void InitializeEditMenu()
		{
			// These defaults show each dialog modally, owned by this form; AskInput is the only
			// way Ask shows a dialog.
			this.Edit = new PmxEdit(this.Pmx);
			this.AskInput = d => d.ShowDialog(this) == DialogResult.OK;
			this.AskFileName = d => d.ShowDialog(this) == DialogResult.OK;
			// Every lambda below captures this instance, so the items and handlers keep using it
			// even if the UndoManager field is later reassigned; ResetEdit re-targets it with
			// SetPMX instead.
			var m = this.UndoManager;
			// Passed to every PmxEdit call so the wrapper can refresh the view after it changes
			// the model.
			Action up = UpdateModel;

			this.EditMenu = new ToolStripMenuItem("編集(&E)");
			this.UndoItem = Item(this.EditMenu, "Undo", "元に戻す(&U)", () => m.Undo(), Keys.Control | Keys.Z);
			this.RedoItem = Item(this.EditMenu, "Redo", "やり直し(&R)", () => m.Redo(), Keys.Control | Keys.Y);
			// Both items start disabled; the UndoChanged and RedoChanged handlers below enable one
			// whenever its count is above zero.
			this.UndoItem.Enabled = this.RedoItem.Enabled = false;
			m.UndoChanged += (s, e) => this.UndoItem.Enabled = m.UndoCount > 0;
			m.RedoChanged += (s, e) => this.RedoItem.Enabled = m.RedoCount > 0;
			// An undo or a redo replaces model data, so the view is rebuilt the same way as after
			// an edit.
			m.UndoProc += (s, e) => UpdateModel();
			m.RedoProc += (s, e) => UpdateModel();
			this.EditMenu.DropDownItems.Add(new ToolStripSeparator());

			var mat = Sub("材質(&M)");
			Item(mat, "JoinMaterials", "結合...", () =>
				PmxEdit.JoinMaterials(this.Pmx, Ask(Items("材質の結合", PmxIndexKind.Material)).Selected, m, up));
			Item(mat, "JoinSameMaterial", "同一材質の結合...", () =>
				PmxEdit.JoinSameMaterial(this.Pmx, Ask(new EditInputDialog("同一材質の結合").AddValue("色の許容差", 0.001f)).Value(0), true, m, up));
			Item(mat, "SplitMaterial", "頂点で分離...", () =>
			{
				// The material is picked in a dialog of its own before the vertices; cancelling
				// either dialog ends the click before EditModel takes its snapshot.
				int mx = Ask(Items("材質の分離: 材質", PmxIndexKind.Material, false)).Index;
				int[] vx = Ask(Items("材質の分離: 分ける面の頂点", PmxIndexKind.Vertex)).Selected;
				EditModel(() => PmdProc.SplitMaterial(this.Pmx, mx, vx));
			});
			Item(mat, "SwapMaterial", "入れ替え...", () =>
			{
				int[] ix = Ask(Items("材質の入れ替え (2つ)", PmxIndexKind.Material)).Selected;
				// If fewer than two materials were picked, At yields -1 for the missing one, and
				// SwapMaterial receives that value.
				PmxEdit.SwapMaterial(this.Pmx, At(ix, 0), At(ix, 1), m, up);
			});
			Item(mat, "RemoveMaterials", "削除 (頂点, モーフも)...", () =>
				PmxEdit.RemoveMaterials(this.Pmx, Ask(Items("材質の削除", PmxIndexKind.Material)).Selected, true, m, up));
			Item(mat, "TruncateFaces", "面を新規材質へ...", () =>
			{
				// Faces are listed by face number, while the operation takes face list positions;
				// Corners turns face 2 into positions 6, 7 and 8.
				int[] fx = Corners(Ask(Items("面を新規材質へ", PmxIndexKind.Face)).Selected);
				// The new material's name comes from GetNewMaterialName on the current material
				// list, which is read when the edit runs.
				EditModel(() => PmdProc.TruncateFaces(this.Pmx, fx, PmdProc.GetNewMaterialName(this.Pmx.MaterialList)));
			});
			Item(mat, "RemoveFaces", "面の削除...", () =>
			{
				int[] fx = Corners(Ask(Items("面の削除", PmxIndexKind.Face)).Selected);
				EditModel(() => PmdProc.RemoveFaces(this.Pmx, fx));
			});

			var vtx = Sub("頂点/面(&V)");
			Item(vtx, "JoinVertex", "結合...", () =>
			{
				int[] vx = Ask(Items("頂点の結合", PmxIndexKind.Vertex)).Selected;
				EditModel(() => PmdProc.JoinVertex(this.Pmx, vx));
			});
			Item(vtx, "JoinNearVertex", "近接頂点の結合...", () =>
			{
				var d = Ask(Items("近接頂点の結合", PmxIndexKind.Vertex).AddValue("距離", 0.001f));
				// The operation returns a count; only a count above zero records undo and
				// refreshes the view, so joining nothing leaves the history alone.
				EditModel(() => PmdProc.JoinNearVertex(this.Pmx, d.Selected, d.Value(0)) > 0);
			});
			Item(vtx, "RemoveVertex", "削除...", () =>
			{
				int[] vx = Ask(Items("頂点の削除", PmxIndexKind.Vertex)).Selected;
				EditModel(() => PmdProc.RemoveVertex(this.Pmx, vx));
			});
			Item(vtx, "SeparateShareVertex", "共有頂点の分離...", () =>
			{
				var d = Ask(Items("共有頂点の分離: 面", PmxIndexKind.Face).AddValue("輪郭のみ (1/0)", 1));
				// The second argument is true for any nonzero entry, so the default 1 limits the
				// split to the outline.
				EditModel(() => PmdProc.SeparateShareVertex(this.Pmx, Corners(d.Selected), d.Value(0) != 0));
			});
			Item(vtx, "SetVertexNormal_FaceNormal", "法線を面の法線に...", () =>
			{
				int[] fx = Corners(Ask(Items("法線を面の法線に", PmxIndexKind.Face)).Selected);
				EditModel(() => PmdProc.SetVertexNormal_FaceNormal(this.Pmx, fx));
			});
			Item(vtx, "AverageNormals", "法線の平均...", () =>
			{
				int[] vx = Ask(Items("法線の平均", PmxIndexKind.Vertex)).Selected;
				// Only the vertex list is passed, so this operation sees no faces or materials.
				EditModel(() => PmdProc.AverageNormals(this.Pmx.VertexList, vx));
			});
			Item(vtx, "AverageNormals_NearVertex", "近接頂点の法線の平均...", () =>
			{
				var d = Ask(Items("近接頂点の法線の平均", PmxIndexKind.Vertex).AddValue("距離", 0.001f));
				EditModel(() => PmdProc.AverageNormals_NearVertex(this.Pmx.VertexList, d.Selected, d.Value(0)) > 0);
			});
			Item(vtx, "AverageNormals_FaceNromal", "法線を周りの面の平均に...", () =>
			{
				int[] vx = Ask(Items("法線を周りの面の平均に", PmxIndexKind.Vertex)).Selected;
				EditModel(() => PmdProc.AverageNormals_FaceNromal(this.Pmx, vx));
			});
			Item(vtx, "WeightSmoothing", "ウェイトの平滑化...", () =>
			{
				var d = Ask(Items("ウェイトの平滑化: 頂点", PmxIndexKind.Vertex).AddValue("強さ (0-1)", 0.5f));
				int bx = Ask(Items("ウェイトの平滑化: ボーン", PmxIndexKind.Bone, false)).Index;
				// The bone comes from a second, single-pick dialog; the picked vertex indices
				// become vertex objects in pick order, and the strength is the first box, default
				// 0.5.
				EditModel(() => PmdProc.WeightSmoothing(d.Selected.Select(i => this.Pmx.VertexList[i]).ToList(), bx, d.Value(0)));
			});
			Item(vtx, "DecalUVMapping", "画面からUVを貼る...", () =>
			{
				var d = Ask(Items("画面からUVを貼る: 頂点 (画面上の範囲に)", PmxIndexKind.Vertex)
					.AddValue("UV 始点 (u, v)", 0, 0).AddValue("UV 終点 (u, v)", 1, 1));
				// BeginProjected must run before DeviceProjectedMatrix and DeviceViewport are
				// read, so the mapping uses the device's current view; Value(0, 1) is the second
				// number of the first box, giving start (0, 0) and end (1, 1) by default.
				PmdProc.BeginProjected(this.D3D.Direct3DDevice);
				EditModel(() => PmdProc.DecalUVMapping(this.Pmx, d.Selected, PmdProc.DeviceProjectedMatrix, PmdProc.DeviceViewport,
					new Vector2(d.Value(0), d.Value(0, 1)), new Vector2(d.Value(1), d.Value(1, 1))));
			});
			Item(vtx, "Exclude", "面の押し出し...", () =>
			{
				int[] fx = Corners(Ask(Items("面の押し出し", PmxIndexKind.Face)).Selected);
				EditModel(() => PmdProc.Exclude(this.Pmx, fx));
			});
			Item(vtx, "CutFaces", "画面上の線で面を切る...", () =>
			{
				var d = Ask(Items("画面上の線で面を切る: 頂点", PmxIndexKind.Vertex)
					.AddValue("線の始点 (x, y)", 0, 0).AddValue("線の終点 (x, y)", 0, 0).AddValue("表の面のみ (1/0)", 1));
				PmdProc.BeginProjected(this.D3D.Direct3DDevice);
				// Screen positions are computed here, after BeginProjected and before the
				// snapshot, pairing each picked vertex index with its projected position.
				var pos = d.Selected.Select(i => new VertexIndexPosition(i, PmdProc.GetProjectedPosition(this.Pmx.VertexList[i].Position))).ToArray();
				// The line runs from the first box to the second in screen coordinates; the third
				// box, default 1, keeps the cut to front faces.
				EditModel(() => PmdProc.CutFaces(this.Pmx, pos, new Vector2(d.Value(0), d.Value(0, 1)), new Vector2(d.Value(1), d.Value(1, 1)), null, d.Value(2) != 0));
			});

			var bone = Sub("ボーン(&B)");
			Item(bone, "InsertBone", "挿入...", () =>
			{
				// The position box defaults to the current count, so pressing OK appends the new
				// bone at the end.
				var d = Ask(new EditInputDialog("ボーンの挿入").AddValue("位置", this.Pmx.BoneList.Count));
				// The bone gets a fresh name from GetNewBoneName; Position rejects any index
				// outside 0 to count before InsertBone runs.
				PmxEdit.InsertBone(this.Pmx, new PmxBone { Name = PmdProc.GetNewBoneName(this.Pmx.BoneList) }, Position(d, this.Pmx.BoneList.Count), m, up);
			});
			Item(bone, "RemoveBones", "削除...", () =>
			{
				var d = Ask(Items("ボーンの削除", PmxIndexKind.Bone).AddValue("ウェイトを前のボーンへ (1/0)", 1));
				PmxEdit.RemoveBones(this.Pmx, d.Selected, d.Value(0) != 0, m, up);
			});
			Item(bone, "SwapBone", "入れ替え...", () =>
			{
				int[] ix = Ask(Items("ボーンの入れ替え (2つ)", PmxIndexKind.Bone)).Selected;
				PmxEdit.SwapBone(this.Pmx, At(ix, 0), At(ix, 1), m, up);
			});
			Item(bone, "SetFromPmdBoneKind", "PMD種別の設定...", () =>
			{
				var d = Ask(Items("PMD種別の設定", PmxIndexKind.Bone)
					.AddValue("種別 (" + string.Join(" ", PMD_Bone.KindText.Select((t, i) => i + ":" + t)) + ")", 0));
				// The entry goes through int before the enum cast, so a fractional number is
				// truncated, for example 2.7 becomes kind 2.
				PmxEdit.SetFromPmdBoneKind(this.Pmx, d.Selected, (PMD_Bone.KindType)(int)d.Value(0), m, up);
			});
			Item(bone, "AddIKLinkFromIndex", "IKリンクの追加...", () =>
			{
				int bx = Ask(Items("IKリンクの追加: IKボーン", PmxIndexKind.Bone, false)).Index;
				PmxEdit.AddIKLinkFromIndex(this.Pmx, bx, Ask(Items("IKリンクの追加: リンクにするボーン", PmxIndexKind.Bone)).Selected, m, up);
			});
			Item(bone, "RemoveIKLinks", "IKリンクの削除...", () =>
			{
				int bx = Ask(Items("IKリンクの削除: IKボーン", PmxIndexKind.Bone, false)).Index;
				// The IK bone is picked first because its index is the owner whose IK.LinkList
				// Labels lists in the second dialog.
				PmxEdit.RemoveIKLinks(this.Pmx, bx, Ask(Items("IKリンクの削除: リンク", PmxIndexKind.IKLink, true, bx)).Selected, m, up);
			});
			Item(bone, "SwapIKLink", "IKリンクの入れ替え...", () =>
			{
				int bx = Ask(Items("IKリンクの入れ替え: IKボーン", PmxIndexKind.Bone, false)).Index;
				int[] ix = Ask(Items("IKリンクの入れ替え: リンク (2つ)", PmxIndexKind.IKLink, true, bx)).Selected;
				PmxEdit.SwapIKLink(this.Pmx, bx, At(ix, 0), At(ix, 1), m, up);
			});
			Item(bone, "MergeBone", "統合...", () =>
			{
				int[] ix = Ask(Items("ボーンの統合 (2つ, 後のボーンを前へ)", PmxIndexKind.Bone)).Selected;
				// The first pick is the bone kept and the second is the bone merged into it; with
				// fewer than two picks, At supplies -1.
				EditModel(() => PmdProc.MergeBone(this.Pmx, At(ix, 0), At(ix, 1)));
			});
			// This item shows no dialog; the whole edit runs in EditModel as soon as it is
			// clicked.
			Item(bone, "MergeSameNameBones", "同名ボーンの統合", () => EditModel(() =>
			{
				Dictionary<string, int> nameTable;
				List<int> indexList;
				// When FindSameNameBone finds nothing, returning false skips the undo record and
				// the view refresh.
				if (!PmdProc.FindSameNameBone(this.Pmx, out nameTable, out indexList)) return false;
				PmdProc.MergeSameNameBones(this.Pmx, nameTable, indexList);
				return true;
			}));
			Item(bone, "SetBoneValue_MirrorPosition", "反対側のボーンを鏡像の位置へ...", () =>
			{
				int bx = Ask(Items("反対側のボーンを鏡像の位置へ", PmxIndexKind.Bone, false)).Index;
				// A result of zero or above counts as a change; a negative result records nothing.
				EditModel(() => PmdProc.SetBoneValue_MirrorPosition(this.Pmx.BoneList, bx) >= 0);
			});
			Item(bone, "DuplicateBone", "複製...", () =>
			{
				var d = Ask(Items("ボーンの複製", PmxIndexKind.Bone).AddValue("X反転 (1/0)", 0));
				EditModel(() => PmdProc.DuplicateBone(this.Pmx, d.Selected, d.Value(0) == 0));
			});
			Item(bone, "CreateMiddleBone", "中間ボーンの作成...", () =>
			{
				// The picks are passed as one array, expected to hold a bone and its parent.
				int[] bx = Ask(Items("中間ボーンの作成 (ボーンとその親)", PmxIndexKind.Bone)).Selected;
				EditModel(() => PmdProc.CreateMiddleBone(this.Pmx, bx));
			});
			Item(bone, "LinkOpBone", "リンクを選択外の親へ...", () =>
			{
				int[] bx = Ask(Items("リンクを選択外の親へ", PmxIndexKind.Bone)).Selected;
				EditModel(() => PmdProc.LinkOpBone(this.Pmx, bx));
			});
			Item(bone, "SetBoneLocalAxis", "ローカル軸の設定...", () =>
			{
				int[] bx = Ask(Items("ローカル軸の設定", PmxIndexKind.Bone)).Selected;
				EditModel(() => PmdProc.SetBoneLocalAxis(this.Pmx, bx) > 0);
			});
			Item(bone, "Localization", "ローカル軸の設定 (接続先の向き)...", () =>
			{
				int[] bx = Ask(Items("ローカル軸の設定 (接続先の向き)", PmxIndexKind.Bone)).Selected;
				EditModel(() =>
				{
					// The edit counts as done if at least one picked bone was localised; indices
					// outside the bone list are skipped by IsInRange.
					bool done = false;
					foreach (int ix in bx)
						if (PmdProc.IsInRange(this.Pmx.BoneList, ix) && PmdProc.Localization(this.Pmx, this.Pmx.BoneList[ix], ix)) done = true;
					return done;
				});
			});
			Item(bone, "ResetBoneLocalAxis", "ローカル軸の解除...", () =>
			{
				int[] bx = Ask(Items("ローカル軸の解除", PmxIndexKind.Bone)).Selected;
				EditModel(() => PmdProc.ResetBoneLocalAxis(this.Pmx, bx) > 0);
			});
			Item(bone, "SetBoneFixAxis", "軸制限の設定...", () =>
			{
				int[] bx = Ask(Items("軸制限の設定", PmxIndexKind.Bone)).Selected;
				EditModel(() => PmdProc.SetBoneFixAxis(this.Pmx, bx) > 0);
			});
			Item(bone, "Create_TB_Bone", "表裏ボーンの作成...", () =>
			{
				var d = Ask(Items("表裏ボーンの作成", PmxIndexKind.Bone).AddValue("親に作る (1) / 子に作る (0)", 1));
				// EditWithRefIndex wraps the call with ObjectType.Bone; the first box, default 1,
				// chooses creation on the parent side.
				EditModel(() => this.Pmx.EditWithRefIndex(p => PmdProc.Create_TB_Bone(p, d.Selected, d.Value(0) != 0), PmxObjectIndexManager.ObjectType.Bone));
			});
			Item(bone, "Create_LRSymBoneList", "左右ボーンの連結...", () =>
			{
				// Each bone picked is paired with the bone of its mirrored name.
				int[] bx = Ask(Items("左右ボーンの連結: 子にする側のボーン", PmxIndexKind.Bone)).Selected;
				// The mirror table is built before the snapshot, and a picked bone whose mirrored
				// name finds no bone (a negative result) is left out of it.
				var cpTable = new Dictionary<int, int>();
				foreach (int b in bx)
				{
					int r = PmdProc.GetMirrorBoneFromName(this.Pmx.BoneList, b);
					if (r >= 0) cpTable.Add(b, r);
				}
				EditModel(() => this.Pmx.EditWithRefIndex(p => PmdProc.Create_LRSymBoneList(p, bx, new Dictionary<int, int>(), cpTable), PmxObjectIndexManager.ObjectType.Bone));
			});
			Item(bone, "Opr_Bone_ToAppend", "操作用(_op)ボーンの作成...", () =>
			{
				int[] bx = Ask(Items("操作用(_op)ボーンの作成", PmxIndexKind.Bone)).Selected;
				EditModel(() => this.Pmx.EditWithRefIndex(p => PmdProc.Opr_Bone_ToAppend(p, bx), PmxObjectIndexManager.ObjectType.Bone));
			});

			var morph = Sub("モーフ(&O)");
			Item(morph, "InsertMorph", "挿入...", () =>
			{
				var d = Ask(new EditInputDialog("モーフの挿入").AddValue("位置", this.Pmx.MorphList.Count)
					.AddValue("種別 (0:グループ 1:頂点 2:ボーン 3:UV 4-7:追加UV1-4 8:材質)", 1));
				// The kind is the second box cast through int; the default 1 makes a vertex morph,
				// and the name comes from GetNewMorphName.
				var mo = new PmxMorph { Name = PmdProc.GetNewMorphName(this.Pmx.MorphList), Kind = (PmxMorph.OffsetKind)(int)d.Value(1) };
				// Position reads the first box and cancels the click for anything outside 0 to the
				// morph count.
				PmxEdit.InsertMorph(this.Pmx, mo, Position(d, this.Pmx.MorphList.Count), m, up);
			});
			Item(morph, "RemoveMorphs", "削除...", () =>
				PmxEdit.RemoveMorphs(this.Pmx, Ask(Items("モーフの削除", PmxIndexKind.Morph)).Selected, m, up));
			Item(morph, "SwapMorph", "入れ替え...", () =>
			{
				int[] ix = Ask(Items("モーフの入れ替え (2つ)", PmxIndexKind.Morph)).Selected;
				PmxEdit.SwapMorph(this.Pmx, At(ix, 0), At(ix, 1), m, up);
			});
			Item(morph, "JoinMorph", "結合...", () =>
			{
				var d = Ask(Items("モーフの結合", PmxIndexKind.Morph).AddValue("同じ要素は加算 (1/0)", 1));
				PmxEdit.JoinMorph(this.Pmx, d.Selected, d.Value(0) != 0, m, up);
			});
			Item(morph, "JoinToGroupMorph", "グループモーフの作成...", () =>
				PmxEdit.JoinToGroupMorph(this.Pmx, Ask(Items("グループモーフの作成", PmxIndexKind.Morph)).Selected, m, up));
			Item(morph, "DuplicateMorph", "複製...", () =>
				PmxEdit.DuplicateMorph(this.Pmx, Ask(Items("モーフの複製", PmxIndexKind.Morph, false)).Index, m, up));
			Item(morph, "SplitMorphFromVertex", "頂点で分離...", () =>
			{
				int mx = Ask(Items("モーフの分離: モーフ", PmxIndexKind.Morph, false)).Index;
				int[] vx = Ask(Items("モーフの分離: 分ける頂点", PmxIndexKind.Vertex)).Selected;
				EditModel(() => PmdProc.SplitMorphFromVertex(this.Pmx, mx, vx));
			});
			Item(morph, "AddMorphOffsetFromIndex", "要素の追加...", () =>
			{
				// The offsets added are of the morph's own kind: 0 vertex, 1 UV, 2 bone, 3 group, 4 material.
				int mx = Ask(Items("モーフ要素の追加: モーフ", PmxIndexKind.Morph, false)).Index;
				// The morph is looked up by the picked index before the offset dialog, because its
				// kind decides which list that dialog shows.
				var mo = this.Pmx.MorphList[mx];
				int kind = mo.IsVertex ? 0 : mo.IsUV ? 1 : mo.IsBone ? 2 : mo.IsGroup ? 3 : 4;
				// Kinds 0 and 1 both map to the vertex list, since UV offsets are picked by vertex
				// as well; for example a bone morph gives kind 2 and the bone list.
				var list = new[] { PmxIndexKind.Vertex, PmxIndexKind.Vertex, PmxIndexKind.Bone, PmxIndexKind.Morph, PmxIndexKind.Material }[kind];
				PmxEdit.AddMorphOffsetFromIndex(this.Pmx, mx, Ask(Items("モーフ要素の追加", list)).Selected, kind, m, up);
			});
			Item(morph, "RemoveMorphOffsets", "要素の削除...", () =>
			{
				int mx = Ask(Items("モーフ要素の削除: モーフ", PmxIndexKind.Morph, false)).Index;
				// The morph index is the owner, so Labels lists that morph's own offsets.
				PmxEdit.RemoveMorphOffsets(this.Pmx, mx, Ask(Items("モーフ要素の削除", PmxIndexKind.MorphOffset, true, mx)).Selected, m, up);
			});
			Item(morph, "SwapMorphOffset", "要素の入れ替え...", () =>
			{
				int mx = Ask(Items("モーフ要素の入れ替え: モーフ", PmxIndexKind.Morph, false)).Index;
				int[] ix = Ask(Items("モーフ要素の入れ替え (2つ)", PmxIndexKind.MorphOffset, true, mx)).Selected;
				PmxEdit.SwapMorphOffset(this.Pmx, mx, At(ix, 0), At(ix, 1), m, up);
			});
			Item(morph, "UpdateVertex_MorphState", "モデルに適用...", () =>
			{
				var d = Ask(Items("頂点/UVモーフをモデルに適用", PmxIndexKind.Morph, false).AddValue("率", 1));
				// The rate is the first box, default 1; a null result from UpdateVertex_MorphState
				// records no undo.
				EditModel(() => PmdProc.UpdateVertex_MorphState(this.Pmx, d.Index, d.Value(0), true) != null);
			});

			var node = Sub("表示枠(&N)");
			Item(node, "InsertNode", "挿入...", () =>
				PmxEdit.InsertNode(this.Pmx, new PmxNode(), Position(Ask(new EditInputDialog("表示枠の挿入").AddValue("位置", this.Pmx.NodeList.Count)), this.Pmx.NodeList.Count), m, up));
			Item(node, "RemoveNodes", "削除...", () =>
				PmxEdit.RemoveNodes(this.Pmx, Ask(Items("表示枠の削除", PmxIndexKind.Node)).Selected, false, m, up));
			Item(node, "SwapNode", "入れ替え...", () =>
			{
				int[] ix = Ask(Items("表示枠の入れ替え (2つ)", PmxIndexKind.Node)).Selected;
				PmxEdit.SwapNode(this.Pmx, At(ix, 0), At(ix, 1), m, up);
			});
			Item(node, "AddNodeElements", "要素の追加...", () =>
			{
				var d = Ask(Items("表示枠要素の追加: 表示枠", PmxIndexKind.Node, false).AddValue("要素 (0:ボーン 1:モーフ)", 0));
				// The element type is the first box cast through int; a morph type makes the next
				// dialog list morphs, and any other type lists bones.
				var type = (PmxNode.ElementType)(int)d.Value(0);
				int[] ix = Ask(Items("表示枠要素の追加", type == PmxNode.ElementType.Morph ? PmxIndexKind.Morph : PmxIndexKind.Bone)).Selected;
				PmxEdit.AddNodeElements(this.Pmx, d.Index, ix, type, m, up);
			});
			Item(node, "RemoveNodeElements", "要素の削除...", () =>
			{
				int nx = Ask(Items("表示枠要素の削除: 表示枠", PmxIndexKind.Node, false)).Index;
				// The frame index is the owner, so the second dialog lists that frame's elements.
				PmxEdit.RemoveNodeElements(this.Pmx, nx, Ask(Items("表示枠要素の削除", PmxIndexKind.NodeElement, true, nx)).Selected, m, up);
			});
			Item(node, "SwapNodeElement", "要素の入れ替え...", () =>
			{
				int nx = Ask(Items("表示枠要素の入れ替え: 表示枠", PmxIndexKind.Node, false)).Index;
				int[] ix = Ask(Items("表示枠要素の入れ替え (2つ)", PmxIndexKind.NodeElement, true, nx)).Selected;
				PmxEdit.SwapNodeElement(this.Pmx, nx, At(ix, 0), At(ix, 1), m, up);
			});

			var body = Sub("剛体/Joint(&P)");
			Item(body, "InsertBody", "剛体の挿入...", () =>
				PmxEdit.InsertBody(this.Pmx, new PmxBody { Name = PmdProc.GetNewBodyName(this.Pmx.BodyList) },
					Position(Ask(new EditInputDialog("剛体の挿入").AddValue("位置", this.Pmx.BodyList.Count)), this.Pmx.BodyList.Count), m, up));
			Item(body, "RemoveBodys", "剛体の削除...", () =>
				PmxEdit.RemoveBodys(this.Pmx, Ask(Items("剛体の削除", PmxIndexKind.Body)).Selected, m, up));
			Item(body, "SwapBody", "剛体の入れ替え...", () =>
			{
				int[] ix = Ask(Items("剛体の入れ替え (2つ)", PmxIndexKind.Body)).Selected;
				PmxEdit.SwapBody(this.Pmx, At(ix, 0), At(ix, 1), m, up);
			});
			Item(body, "AddBaseBody", "ボーンに剛体を作成...", () =>
			{
				var d = Ask(Items("ボーンに剛体を作成", PmxIndexKind.Bone).AddValue("モード (0:ボーン追従 1:物理演算 2:物理+ボーン位置合わせ)", 0)
					.AddValue("半径 (0: 自動)", 0).AddValue("非表示ボーンを除く (1/0)", 0));
				// Mode, radius and the hidden-bone flag are the first, second and third boxes; the
				// label gives radius 0 as automatic.
				EditModel(() => PmdProc.AddBaseBody(this.Pmx, d.Selected, (PmxBody.ModeType)(int)d.Value(0), d.Value(1), d.Value(2) != 0));
			});
			Item(body, "InsertJoint", "Jointの挿入...", () =>
				PmxEdit.InsertJoint(this.Pmx, new PmxJoint { Name = PmdProc.GetNewJointName(this.Pmx.JointList) },
					Position(Ask(new EditInputDialog("Jointの挿入").AddValue("位置", this.Pmx.JointList.Count)), this.Pmx.JointList.Count), m, up));
			Item(body, "RemoveJoints", "Jointの削除...", () =>
				PmxEdit.RemoveJoints(this.Pmx, Ask(Items("Jointの削除", PmxIndexKind.Joint)).Selected, m, up));
			Item(body, "SwapJoint", "Jointの入れ替え...", () =>
			{
				int[] ix = Ask(Items("Jointの入れ替え (2つ)", PmxIndexKind.Joint)).Selected;
				PmxEdit.SwapJoint(this.Pmx, At(ix, 0), At(ix, 1), m, up);
			});
			Item(body, "AddBaseJoint", "ボーンの位置にJointを作成...", () =>
			{
				var d = Ask(Items("ボーンの位置にJointを作成", PmxIndexKind.Bone).AddValue("非表示ボーンを除く (1/0)", 0));
				EditModel(() => PmdProc.AddBaseJoint(this.Pmx, d.Selected, d.Value(0) != 0));
			});

			var model = Sub("モデル(&L)");
			Item(model, "ChangeModelSize", "拡大縮小...", () =>
			{
				var d = Ask(new EditInputDialog("モデルの拡大縮小").AddValue("倍率 (x, y, z)", 1, 1, 1));
				// All three scale factors come from the one box, as its first, second and third
				// numbers, default 1, 1, 1.
				EditModel(() => PmdProc.ChangeModelSize(this.Pmx, d.Value(0), d.Value(0, 1), d.Value(0, 2)));
			});
			// The snapshot is taken before FromPmx replaces the current model's contents with the
			// mirrored copy.
			Item(model, "CreateMirrorModel", "左右反転", () => EditModel(() => this.Pmx.FromPmx(PmdProc.CreateMirrorModel(this.Pmx))));
			// The path callback runs only after the file dialog returns OK through AskFileName.
			Item(model, "JoinPmxModel", "モデルの結合...", () => AskFile(new OpenFileDialog { Filter = PmdProc.DlgFilter_PmxPmd }, path =>
			{
				Pmx join;
				// A PMD path is loaded and converted to PMX; any other path is read as a PMX file;
				// either way the file is loaded before the snapshot.
				if (PmdProc.IsPmdPath(path)) join = PmxConvert.PmdToPmx(new MMD_Pmd(path));
				else
				{
					join = new Pmx();
					join.FromFile(path);
				}
				EditModel(() => this.Pmx.FromPmx(PmdProc.JoinPmxModel(this.Pmx, join)));
			}));
			Item(model, "AddMirror", "選択部分の鏡像を追加...", () =>
			{
				// The faces whose vertices are all picked go with them; bodies are put on the
				// bones mirrored with them, joints on the bodies.
				int[] vx = Ask(Items("鏡像を追加: 頂点 (と面)", PmxIndexKind.Vertex)).Selected;
				int[] bx = Ask(Items("鏡像を追加: ボーン", PmxIndexKind.Bone)).Selected;
				int[] rx = Ask(Items("鏡像を追加: 剛体", PmxIndexKind.Body)).Selected;
				int[] jx = Ask(Items("鏡像を追加: Joint", PmxIndexKind.Joint)).Selected;
				EditModel(() =>
				{
					Pmx p = this.Pmx;
					// Material faces are built and references updated over all object types first,
					// so the mirror steps can work by reference; NormalizeFromRef and
					// ClearMaterialFace undo that setup afterwards.
					p.CreateMaterialFace();
					p.UpdateRef(PmxObjectIndexManager.ObjectType.All);
					// With no vertices picked, no faces are mirrored; otherwise faces are chosen
					// from those touching the picked vertices.
					var faces = vx.Length > 0 ? PmdProc.EnumSelectedMaterialFaces(p, PmdProc.GetFaceIndex_Vertex(p, vx)) : new PmxFace[0];
					PmdProc.AddMirrorFace(p, PmdProc.AddMirrorVertex(p, vx), faces);
					// Each mirror step takes the result of the one before it, so bones are
					// mirrored before bodies and bodies before joints.
					PmdProc.AddMirrorJoint(p, PmdProc.AddMirrorBody(p, PmdProc.AddMirrorBone(p, bx), rx), jx);
					p.NormalizeFromRef(true);
					p.ClearMaterialFace();
				});
			});

			// The menu goes right after the File menu; if FileMenu is not in MainMenu, IndexOf
			// gives -1 and the Edit menu lands first.
			this.MainMenu.Items.Insert(this.MainMenu.Items.IndexOf(this.FileMenu) + 1, this.EditMenu);
		}

		/// <summary>
		/// After another model is opened: the index tables and the undo history start again on it.
		/// </summary>
		public void ResetEdit()
		{
			// Both calls are needed: the PmxEdit instance and the undo history would otherwise
			// keep referring to the previous model.
			this.Edit.SetPmx(this.Pmx);
			this.UndoManager.SetPMX(this.Pmx);
		}

		/// <summary>
		/// Submenus are appended to EditMenu in call order, which sets their order in the menu.
		/// </summary>
		ToolStripMenuItem Sub(string text)
		{
			var menu = new ToolStripMenuItem(text);
			this.EditMenu.DropDownItems.Add(menu);
			return menu;
		}

		/// <summary>
		/// An item named after the operation it runs; a dialog cancelled ends the click. Its
		/// shortcut keys are set before it joins the menu, as Mono takes them only then.
		/// </summary>
		static ToolStripMenuItem Item(ToolStripMenuItem menu, string name, string text, Action click, Keys keys = Keys.None)
		{
			// Only OperationCanceledException is caught, so any other exception from an operation
			// still leaves the handler.
			var item = new ToolStripMenuItem(text, null, (s, e) =>
			{
				try
				{
					click();
				}
				catch (OperationCanceledException)
				{
				}
			});
			// The item's Name is the operation name, so an item can be found by name apart from
			// its display text.
			item.Name = name;
			item.ShortcutKeys = keys;
			menu.DropDownItems.Add(item);
			return item;
		}

		/// <summary>
		/// A dialog that lists the current model's items of one kind (the IK links, offsets or
		/// elements of the bone, morph or frame owner).
		/// </summary>
		EditInputDialog Items(string title, PmxIndexKind kind, bool multi = true, int owner = -1)
		{
			return new EditInputDialog(title).SetItems(kind, Labels(kind, owner), multi);
		}

		/// <summary>
		/// Label i describes item i of the model list, so the index a dialog returns is the model
		/// index; owner is read only for IK links, morph offsets and frame elements, and every kind
		/// not named falls to the joint list.
		/// </summary>
		string[] Labels(PmxIndexKind kind, int owner)
		{
			Pmx p = this.Pmx;
			IEnumerable<string> s;
			switch (kind)
			{
				case PmxIndexKind.Vertex:
					s = p.VertexList.Select((v, i) => PmdProc.PmxListFormat.Vertex(v, i)); break;
				case PmxIndexKind.Face:
					// The face list holds three vertex indices per face, so the face count is the
					// list length divided by three, with a leftover partial face dropped.
					s = Enumerable.Range(0, p.FaceList.Count / 3).Select(i => PmdProc.PmxListFormat.Face(p.FaceList[i * 3], p.FaceList[i * 3 + 1], p.FaceList[i * 3 + 2], i)); break;
				case PmxIndexKind.Material:
					s = p.MaterialList.Select((x, i) => PmdProc.PmxListFormat.NXName(x, i)); break;
				case PmxIndexKind.Bone:
					s = p.BoneList.Select((x, i) => PmdProc.PmxListFormat.NXName(x, i)); break;
				case PmxIndexKind.IKLink:
					s = p.BoneList[owner].IK.LinkList.Select((x, i) => PmdProc.PmxListFormat.IKLink(x, p.BoneList, i)); break;
				case PmxIndexKind.Morph:
					s = p.MorphList.Select((x, i) => PmdProc.PmxListFormat.Morph(x, i)); break;
				case PmxIndexKind.MorphOffset:
					// Each label is built from the owner morph and the offset's index rather than
					// from the offset value itself.
					s = p.MorphList[owner].OffsetList.Select((x, i) => PmdProc.PmxListFormat.MorphOffset(p.MorphList[owner], p, i)); break;
				case PmxIndexKind.Node:
					s = p.NodeList.Select((x, i) => PmdProc.PmxListFormat.Node(x, i)); break;
				case PmxIndexKind.NodeElement:
					s = p.NodeList[owner].ElementList.Select((x, i) => PmdProc.PmxListFormat.NodeElement(x, p.BoneList, p.MorphList, i)); break;
				case PmxIndexKind.Body:
					s = p.BodyList.Select((x, i) => PmdProc.PmxListFormat.Body(x, i)); break;
				default:
					s = p.JointList.Select((x, i) => PmdProc.PmxListFormat.Joint(x, p.BodyList, i)); break;
			}
			return s.ToArray();
		}

		/// <summary>
		/// Shows d through AskInput and gives it back with its answer. Cancelled, or with no item
		/// picked where one is to be picked, it ends the click (OperationCanceledException).
		/// </summary>
		EditInputDialog Ask(EditInputDialog d)
		{
			using (d)
			{
				bool ok = this.AskInput(d);
				// TakeAnswer copies the answer out before the using block disposes the dialog, so
				// Selected, Index and Value can still be read from the returned dialog.
				d.TakeAnswer();
				// Only single-pick dialogs cancel on an empty selection; a multi-pick dialog can
				// return an empty array, and the operation receives it as it is.
				if (!ok || (d.List != null && d.List.SelectionMode == SelectionMode.One && d.Selected.Length == 0))
					throw new OperationCanceledException();
				return d;
			}
		}

		/// <summary>
		/// The insert position typed in d's first box. One outside 0 to count ends the click
		/// (OperationCanceledException), as a cancelled dialog does.
		/// </summary>
		static int Position(EditInputDialog d, int count)
		{
			// The box value is cast to int, truncating it; with a count of 5, 0 to 5 are accepted
			// (5 appends), while -1 or 6 cancel.
			int ix = (int)d.Value(0);
			if (ix < 0 || ix > count) throw new OperationCanceledException();
			return ix;
		}

		/// <summary>
		/// Runs a PmdProc operation that has no PmxEdit wrapper: the whole model is kept for undo
		/// (PmdUndoType.All) and recorded if edit returns true, that it changed the model.
		/// </summary>
		void EditModel(Func<bool> edit)
		{
			// The snapshot is taken before the edit runs; when the edit returns false, the buffer
			// is dropped without being recorded.
			PmdUndoBuffer buf = this.UndoManager.ConvertUndoBuffer(PmdUndoType.All);
			if (!edit()) return;
			this.UndoManager.SetUndo(buf);
			UpdateModel();
		}

		void EditModel(Action edit)
		{
			// An edit with no result is always treated as a change, so it always records undo and
			// refreshes the view.
			EditModel(() =>
			{
				edit();
				return true;
			});
		}

		/// <summary>
		/// Item i of a selection, or -1 (which the operations take as none).
		/// </summary>
		static int At(int[] ix, int i)
		{
			// For a single pick [4], At(ix, 0) is 4 and At(ix, 1) is -1.
			return i < ix.Length ? ix[i] : -1;
		}

		/// <summary>
		/// The face list entries (three a face) of the faces picked.
		/// </summary>
		static int[] Corners(int[] faces)
		{
			// Pick order is kept: faces 0 and 2 become positions 0, 1, 2, 6, 7 and 8.
			return faces.SelectMany(f => new[] { f * 3, f * 3 + 1, f * 3 + 2 }).ToArray();
		}
	}
}
