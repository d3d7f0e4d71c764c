/*
 * Drives the main window's Edit menu the way a user would, then checks the model, the undo state
 * and the view after each item. The constructor loads the shared four-vertex model from Model into
 * a freshly started window. xUnit builds a new instance for each test, so every test starts from
 * that model, and Dispose closes its window. Click replaces the window's input dialog with a
 * delegate that fills each dialog it shows from the answers given, in order, and then checks that
 * exactly that many were shown. Pick builds those answers, and Find locates the item by Name
 * through every submenu.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SlimDX;
using Xunit;

namespace PMDEditor.Tests
{
	/// <summary>
	/// The Edit menu of the main window, its items clicked with the dialog's answers given here.
	/// </summary>
	[Collection("Lib")]
	public partial class EditMenuTests : IDisposable
	{
		/// <summary>
		/// Four vertices (the first two 0.005 apart), two materials of one face each, the bones
		/// a, b, c (each the parent of the next), the morphs あ and い in the 表情 frame, and an
		/// empty frame 枠.
		/// </summary>
		internal static Pmx Model()
		{
			var pmx = new Pmx();
			var pos = new[] { new Vector3(0, 0, 0), new Vector3(0.005f, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) };
			foreach (var p in pos)
			{
				var v = new PmxVertex { Position = p, Normal = new Vector3(0, 0, -1) };
				// Every vertex is weighted fully to bone a (index 0), which the local-axis test
				// counts on when it averages the vertices of a.
				v.Weight[0].Bone = 0;
				v.Weight[0].Value = 1;
				pmx.VertexList.Add(v);
			}
			// Each material's FaceCount of 3 covers three of these six indices: material 0 takes
			// 0, 2, 3 and material 1 takes 1, 3, 2, so vertex 0 is used by material 0 alone and
			// vertex 3 by both.
			pmx.FaceList.AddRange(new[] { 0, 2, 3, 1, 3, 2 });
			for (int i = 0; i < 2; i++)
				pmx.MaterialList.Add(new PmxMaterial { Name = "材質" + i, FaceCount = 3 });
			pmx.BoneList.Add(new PmxBone { Name = "a", Position = new Vector3(0, 10, 0) });
			pmx.BoneList.Add(new PmxBone { Name = "b", Position = new Vector3(0, 12, 1), Parent = 0 });
			pmx.BoneList.Add(new PmxBone { Name = "c", Position = new Vector3(0, 14, 2), Parent = 1 });
			pmx.RootNode.ElementList.Add(new PmxNode.NodeElement { ElementType = PmxNode.ElementType.Bone, Index = 0 });
			foreach (string name in new[] { "あ", "い" })
			{
				var morph = new PmxMorph { Name = name, Kind = PmxMorph.OffsetKind.Vertex };
				// Both morphs move only vertex 3, which both materials share.
				morph.OffsetList.Add(new PmxVertexMorph { Index = 3, Offset = new Vector3(0, 1, 0) });
				// Index is read before the Add, so each frame element points at the morph about to
				// be appended: あ gets 0 and い gets 1.
				pmx.ExpNode.ElementList.Add(new PmxNode.NodeElement { ElementType = PmxNode.ElementType.Morph, Index = pmx.MorphList.Count });
				pmx.MorphList.Add(morph);
			}
			// Added after the root and expression frames, 枠 is what the tests reach as
			// NodeList[2].
			pmx.NodeList.Add(new PmxNode { Name = "枠" });
			return pmx;
		}

		readonly MainForm form;

		/// <summary>
		/// The window as the start makes it with no files named, shown (the view is made on load),
		/// holding the model above.
		/// </summary>
		public EditMenuTests()
		{
			form = MainFormTests.Start("PMDEditor.exe");
			form.Pmx.FromPmx(Model());
			// UpdateModel follows FromPmx so the window's derived state, such as ModelEf.m_ibs
			// with one entry per material as the join test checks, is built from the loaded model.
			form.UpdateModel();
		}

		public void Dispose()
		{
			// Each test has its own instance and window, and this closes it.
			form.Close();
		}

		/// <summary>
		/// Clicks the Edit menu's item of that name; each dialog it shows gets the next answer,
		/// given as OK.
		/// </summary>
		void Click(string name, params Action<EditInputDialog>[] answers)
		{
			int n = 0;
			// Returning true stands for OK. A dialog beyond the answers makes answers[n++] throw,
			// and the count is checked after the click, so an item showing more or fewer dialogs
			// than expected fails the test; with no answers, any dialog fails it.
			form.AskInput = d =>
			{
				answers[n++](d);
				return true;
			};
			// Find returns null for an unknown name, so a misspelt item fails here with a
			// NullReferenceException.
			Find(form.EditMenu, name).PerformClick();
			Assert.Equal(answers.Length, n);
		}

		static ToolStripMenuItem Find(ToolStripMenuItem menu, string name)
		{
			// Only menu items are searched, so separators are passed over; the search is depth
			// first, matches Name rather than the shown text, and returns the first match.
			foreach (var item in menu.DropDownItems.OfType<ToolStripMenuItem>())
			{
				var found = item.Name == name ? item : Find(item, name);
				if (found != null) return found;
			}
			return null;
		}

		/// <summary>An answer: the items picked and the text of the value boxes, row by row.</summary>
		static Action<EditInputDialog> Pick(int[] ix, params string[] values)
		{
			return d =>
			{
				// A null list skips picking altogether, whereas the empty array from Ix() picks
				// nothing, which is what the empty-selection test relies on.
				if (ix != null) d.Pick(ix);
				// Boxes are flattened row by row, so values fill the first boxes in that order;
				// fewer values leave the rest as the dialog set them, and more values throw.
				var boxes = d.Values.SelectMany(row => row).ToArray();
				for (int i = 0; i < values.Length; i++) boxes[i].Text = values[i];
			};
		}

		static int[] Ix(params int[] ix) { return ix; }

		[Fact]
		public void JoiningTwoMaterialsIsUndoneAndRedone()
		{
			Assert.False(form.UndoItem.Enabled);
			// Each material covers 3 indices, so the single joined material covers 6.
			Click("JoinMaterials", Pick(Ix(0, 1)));
			Assert.Single(form.Pmx.MaterialList);
			Assert.Equal(6, form.Pmx.MaterialList[0].FaceCount);
			Assert.Single(form.ModelEf.m_ibs);
			Assert.True(form.UndoItem.Enabled);

			// Click with no answers also asserts that Undo shows no dialog.
			Click("Undo");
			Assert.Equal(new[] { "材質0", "材質1" }, form.Pmx.MaterialList.Select(x => x.Name));
			Assert.Equal(new[] { 3, 3 }, form.Pmx.MaterialList.Select(x => x.FaceCount));
			// The face list is compared too, so undo must restore the index order and not only the
			// counts.
			Assert.Equal(new[] { 0, 2, 3, 1, 3, 2 }, form.Pmx.FaceList);
			Assert.Equal(2, form.ModelEf.m_ibs.Length);
			// The join was one undo step: once it is undone nothing remains to undo, and redo
			// becomes available.
			Assert.False(form.UndoItem.Enabled);
			Assert.True(form.RedoItem.Enabled);

			Click("Redo");
			Assert.Single(form.Pmx.MaterialList);
			Assert.Equal(6, form.Pmx.MaterialList[0].FaceCount);
			Assert.False(form.RedoItem.Enabled);
		}

		[Fact]
		public void CtrlZAndCtrlYUndoAndRedoFromTheFrameBox()
		{
			Click("JoinMaterials", Pick(Ix(0, 1)));
			// ProcessCmdKey is protected, so reflection calls it on the frame box's text box as if
			// a key were pressed there while it has focus; true means the key was handled.
			var key = typeof(Control).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance);
			var msg = Message.Create(form.FrameBox.TextBox.Handle, 0x100, IntPtr.Zero, IntPtr.Zero);
			Assert.True((bool)key.Invoke(form.FrameBox.TextBox, new object[] { msg, Keys.Control | Keys.Z }));
			// Ctrl+Z undid the join even with the key sent to the text box.
			Assert.Equal(2, form.Pmx.MaterialList.Count);
			Assert.True((bool)key.Invoke(form.FrameBox.TextBox, new object[] { msg, Keys.Control | Keys.Y }));
			Assert.Single(form.Pmx.MaterialList);
		}

		[Fact]
		public void AnInsertPositionPastTheEndChangesNothing()
		{
			var p = form.Pmx;
			foreach (string name in new[] { "InsertBone", "InsertMorph", "InsertNode", "InsertBody", "InsertJoint" })
				Click(name, Pick(null, "99"));
			Click("InsertBone", Pick(null, "-1"));
			// These are the model's own counts: three bones, two morphs, three frames including 枠,
			// and no bodies or joints.
			Assert.Equal(new[] { 3, 2, 3, 0, 0 }, new[] { p.BoneList.Count, p.MorphList.Count, p.NodeList.Count, p.BodyList.Count, p.JointList.Count });
			// An UndoCount of zero shows that the refused inserts recorded no step.
			Assert.Equal(0, form.UndoManager.UndoCount);
		}

		[Fact]
		public void AnEmptySelectionThatAnOperationRefusesChangesNothing()
		{
			// Ix() gives an empty pick rather than null, so the dialog is answered with nothing
			// chosen.
			Click("JoinMaterials", Pick(Ix()));
			Assert.Equal(2, form.Pmx.MaterialList.Count);
			Assert.Equal(0, form.UndoManager.UndoCount);
			Assert.False(form.UndoItem.Enabled);
		}

		[Fact]
		public void SplittingAMaterialKeepsTheMaterialMorphsOnTheMaterialsAfterIt()
		{
			var p = form.Pmx;
			var morph = new PmxMorph { Name = "m", Kind = PmxMorph.OffsetKind.Material };
			// The morph points at material 1, which the split pushes to index 2.
			morph.OffsetList.Add(new PmxMaterialMorph { Index = 1 });
			p.MorphList.Add(morph);

			// 0, 2 and 3 are exactly the vertices of material 0's one face; the split leaves 材質0
			// with no indices and puts those three in a new material right after it.
			Click("SplitMaterial", Pick(Ix(0)), Pick(Ix(0, 2, 3)));
			Assert.Equal(new[] { "材質0", "材質0", "材質1" }, p.MaterialList.Select(x => x.Name));
			Assert.Equal(new[] { 0, 3, 3 }, p.MaterialList.Select(x => x.FaceCount));
			Assert.Equal(2, ((PmxMaterialMorph)morph.OffsetList[0]).Index);
		}

		[Fact]
		public void JoiningNearVerticesMergesThoseCloserThanTheDistance()
		{
			// Only vertices 0 and 1 lie within 0.01 (0.005 apart). They merge at their midpoint
			// 0.0025 and the others shift down one, old 2 to 1 and old 3 to 2, so the faces
			// 0,2,3,1,3,2 read 0,1,2,0,2,1 and the morph offset on vertex 3 moves to 2.
			Click("JoinNearVertex", Pick(Ix(0, 1, 2, 3), "0.01"));
			var p = form.Pmx;
			Assert.Equal(3, p.VertexList.Count);
			Assert.Equal(0.0025f, p.VertexList[0].Position.X, 5);
			Assert.Equal(new Vector3(1, 0, 0), p.VertexList[1].Position);
			Assert.Equal(new[] { 0, 1, 2, 0, 2, 1 }, p.FaceList);
			Assert.Equal(2, ((PmxVertexMorph)p.MorphList[0].OffsetList[0]).Index);

			Click("Undo");
			Assert.Equal(4, p.VertexList.Count);
		}

		[Fact]
		public void RemovingABoneMovesItsWeightsToTheBoneBeforeAndShiftsTheIndicesAfter()
		{
			var p = form.Pmx;
			// Bone b now weighs vertex 1, bone c weighs vertex 2, and 枠 lists c, so each kind of
			// reference to the removed bone, or to one after it, is checked.
			p.VertexList[1].Weight[0].Bone = 1;
			p.VertexList[2].Weight[0].Bone = 2;
			p.NodeList[2].ElementList.Add(new PmxNode.NodeElement { ElementType = PmxNode.ElementType.Bone, Index = 2 });
			// d takes c's turn, c takes a's: neither link goes through b.
			p.BoneList.Add(new PmxBone { Name = "d", Parent = 2, AppendParent = 2 });
			p.BoneList[2].AppendParent = 0;
			foreach (int i in new[] { 2, 3 }) p.BoneList[i].SetFlag(PmxBone.BoneFlags.AppendRotation, true);

			// Removing b (index 1): c's parent goes to b's parent a, vertex 1's weight moves from
			// b to a (0), and each index above 1 drops by one, so vertex 2's weight, the frame
			// element and d's append parent all go from 2 to 1.
			Click("RemoveBones", Pick(Ix(1), "1"));
			Assert.Equal(new[] { "a", "c", "d" }, p.BoneList.Select(b => b.Name));
			Assert.Equal(new[] { -1, 0, 1 }, p.BoneList.Select(b => b.AppendParent));
			Assert.Equal(0, p.BoneList[1].Parent);
			Assert.Equal(0, p.VertexList[1].Weight[0].Bone);
			Assert.Equal(1, p.VertexList[2].Weight[0].Bone);
			Assert.Equal(1, p.NodeList[2].ElementList.Single().Index);
		}

		[Fact]
		public void UndoOfABoneRemovalGivesTheBoneMorphItsOffsetBack()
		{
			var arm = new PmxMorph { Name = "腕上げ", Kind = PmxMorph.OffsetKind.Bone };
			// The bone morph's only offset is on b, so removing b leaves it empty; it is
			// MorphList[2], after あ and い.
			arm.OffsetList.Add(new PmxBoneMorph { Index = 1 });
			form.Pmx.MorphList.Add(arm);

			Click("RemoveBones", Pick(Ix(1), "1"));
			Assert.Empty(form.Pmx.MorphList[2].OffsetList);
			Click("Undo");
			// Undo puts the offset back with its original index.
			Assert.Equal(1, form.Pmx.MorphList[2].OffsetList.Single().Index);
		}

		[Fact]
		public void RemovingAVertexDropsTheVertexAndUVMorphOffsetsOnIt()
		{
			var uv = new PmxMorph { Name = "UV動", Kind = PmxMorph.OffsetKind.UV };
			// One offset is on the vertex to be removed and one on vertex 2, which lies below it
			// and so is not shifted.
			uv.OffsetList.Add(new PmxUVMorph { Index = 3 });
			uv.OffsetList.Add(new PmxUVMorph { Index = 2 });
			form.Pmx.MorphList.Add(uv);

			Click("RemoveVertex", Pick(Ix(3)));
			// あ's only offset was on vertex 3, so it is now empty.
			Assert.Empty(form.Pmx.MorphList[0].OffsetList);
			Assert.Equal(2, uv.OffsetList.Single().Index);
		}

		[Fact]
		public void AMorphDuplicatedThenRemovedLeavesTheListAsBefore()
		{
			var p = form.Pmx;
			// The copy goes right after あ, and the expression frame gains an entry, so its indices
			// read 0, 1, 2 with い's entry moved to 2.
			Click("DuplicateMorph", Pick(Ix(0)));
			Assert.Equal(new[] { "あ", "あ", "い" }, p.MorphList.Select(x => x.Name));
			Assert.Equal(new[] { 0, 1, 2 }, p.ExpNode.ElementList.Select(e => e.Index));

			Click("RemoveMorphs", Pick(Ix(1)));
			Assert.Equal(new[] { "あ", "い" }, p.MorphList.Select(x => x.Name));
			Assert.Equal(new[] { 0, 1 }, p.ExpNode.ElementList.Select(e => e.Index));
			// Each menu command is one undo step, so the two make a count of 2.
			Assert.Equal(2, form.UndoManager.UndoCount);
		}

		[Fact]
		public void AFrameGetsABoneElementAndLosesIt()
		{
			var frame = form.Pmx.NodeList[2];
			// Two dialogs are answered, after which 枠, empty until now, holds one bone element for
			// c (index 2).
			Click("AddNodeElements", Pick(Ix(2), "0"), Pick(Ix(2)));
			var el = frame.ElementList.Single();
			Assert.Equal(PmxNode.ElementType.Bone, el.ElementType);
			Assert.Equal(2, el.Index);

			// Two dialogs again; removing the frame's one element leaves it empty.
			Click("RemoveNodeElements", Pick(Ix(2)), Pick(Ix(0)));
			Assert.Empty(frame.ElementList);
		}

		[Fact]
		public void ABaseBodyForEachBoneThenAJointAtABone()
		{
			var p = form.Pmx;
			// Bone a gets b as its tail bone and c is left without one; the asserts expect a
			// capsule for a and a sphere for c.
			p.BoneList[0].To_Bone = 1;
			p.BoneList[0].SetFlag(PmxBone.BoneFlags.ToBone, true);

			Click("AddBaseBody", Pick(Ix(0, 2), "1", "0", "0"));
			Assert.Equal(2, p.BodyList.Count);
			var capsule = p.BodyList[0];
			Assert.Equal(0, capsule.Bone);
			Assert.Equal(PmxBody.BoxKind.Capsule, capsule.BoxType);
			Assert.Equal(PmxBody.ModeType.Dynamic, capsule.Mode);
			// The capsule sits halfway from a at (0,10,0) to its tail b at (0,12,1), that is
			// (0,11,0.5).
			Assert.Equal(new Vector3(0, 11, 0.5f), capsule.Position);
			var sphere = p.BodyList[1];
			Assert.Equal(2, sphere.Bone);
			Assert.Equal(PmxBody.BoxKind.Sphere, sphere.BoxType);
			Assert.Equal(1f, sphere.BoxSize.X);

			// The joint takes its name and position from bone b, picked as index 1.
			Click("AddBaseJoint", Pick(Ix(1), "0"));
			var joint = p.JointList.Single();
			Assert.Equal("b", joint.Name);
			Assert.Equal(p.BoneList[1].Position, joint.Position);
		}

		[Fact]
		public void LocalAxesOfABoneLieInThePlaneOfItsTailAndItsVertices()
		{
			// The tail points straight along +Z.
			form.Pmx.BoneList[0].To_Offset = new Vector3(0, 0, 2);
			Click("SetBoneLocalAxis", Pick(Ix(0)));
			PmxBone a = form.Pmx.BoneList[0];
			Assert.True(a.GetFlag(PmxBone.BoneFlags.LocalFrame));
			// Z along the tail; X square to the tail and to the mean of the vertices weighted to
			// the bone, (0.25125, 0.25, 0) - (0, 10, 0).
			Vector3 x = Vector3.Normalize(Vector3.Cross(new Vector3(0, 0, 2), new Vector3(0.25125f, -9.75f, 0)));
			// The cross product works out to (19.5, 0.5025, 0), so X points nearly along +X; only
			// directions are compared, within 1e-5.
			Assert.True((Vector3.Normalize(a.LocalX) - x).Length() < 1e-5f);
			Assert.True((Vector3.Normalize(a.LocalZ) - new Vector3(0, 0, 1)).Length() < 1e-5f);
		}

		[Fact]
		public void MirroringTheModelTurnsItsBoneMorphsTheOtherWayAndABoneWithNoSideHasNoMirror()
		{
			var p = form.Pmx;
			var arm = new PmxMorph { Name = "腕", Kind = PmxMorph.OffsetKind.Bone };
			arm.OffsetList.Add(new PmxBoneMorph { Index = 1, Rotaion = new Quaternion(0.1f, 0.2f, 0.3f, 0.927f) });
			p.MorphList.Add(arm);
			Click("CreateMirrorModel");
			Quaternion q = ((PmxBoneMorph)p.MorphList[2].OffsetList[0]).Rotaion;
			// Mirroring across X keeps the X part and W and negates Y and Z, so the bone morph
			// turns the other way.
			Assert.Equal(new[] { 0.1f, -0.2f, -0.3f, 0.927f }, new[] { q.X, q.Y, q.Z, q.W });

			// Bone a is moved off the centre; its name has no side, so mirroring its position
			// leaves it where it was.
			p.BoneList[0].Position = new Vector3(1, 10, 0);
			Click("SetBoneValue_MirrorPosition", Pick(Ix(0)));
			Assert.Equal(new Vector3(1, 10, 0), p.BoneList[0].Position);
		}

		[Fact]
		public void ScalingByTwoDoublesVertexAndBonePositionsAndIsUndoneAsAWhole()
		{
			var p = form.Pmx;
			// All three value boxes get 2.
			Click("ChangeModelSize", Pick(null, "2", "2", "2"));
			Assert.Equal(new Vector3(2, 0, 0), p.VertexList[2].Position);
			// Bone c at (0,14,2) doubles to (0,28,4).
			Assert.Equal(new Vector3(0, 28, 4), p.BoneList[2].Position);

			// One undo restores both, so the vertices and the bones were scaled in a single step.
			Click("Undo");
			Assert.Equal(new Vector3(1, 0, 0), p.VertexList[2].Position);
			Assert.Equal(new Vector3(0, 14, 2), p.BoneList[2].Position);
		}

		[Fact]
		public void JoiningAModelAppendsItsPartsWithTheirIndicesShifted()
		{
			var join = new Pmx();
			for (int i = 0; i < 3; i++)
			{
				// Every joined vertex is weighted to y (bone 1) and the joined frame lists y, so
				// each index has a known shift once appended.
				var v = new PmxVertex { Position = new Vector3(i, 5, 0) };
				v.Weight[0].Bone = 1;
				v.Weight[0].Value = 1;
				join.VertexList.Add(v);
			}
			join.FaceList.AddRange(new[] { 0, 1, 2 });
			join.MaterialList.Add(new PmxMaterial { Name = "服", FaceCount = 3 });
			join.BoneList.Add(new PmxBone { Name = "x" });
			join.BoneList.Add(new PmxBone { Name = "y", Parent = 0 });
			join.NodeList.Add(new PmxNode { Name = "服枠" });
			join.NodeList[2].ElementList.Add(new PmxNode.NodeElement { ElementType = PmxNode.ElementType.Bone, Index = 1 });
			string path = Path.Combine(Path.GetTempPath(), "pmdeditor_edit_join.pmx");
			join.ToFile(path);
			try
			{
				// The file dialog is answered like the input dialogs: the path is set, and true
				// stands for OK.
				form.AskFileName = d =>
				{
					d.FileName = path;
					return true;
				};
				// No answers, so joining must ask for no input beyond the file.
				Click("JoinPmxModel");
				var p = form.Pmx;
				// The base model has 4 vertices, 6 face indices and 3 bones, so joined vertex
				// indices shift by 4 and bone indices by 3: the weight on y goes from 1 to 4,
				// faces 0,1,2 become 4,5,6, y's parent 0 becomes 3 and the frame element 1 becomes
				// 4.
				Assert.Equal(7, p.VertexList.Count);
				Assert.Equal(4, p.VertexList[4].Weight[0].Bone);
				Assert.Equal(new[] { 4, 5, 6 }, p.FaceList.Skip(6));
				Assert.Equal(new[] { "材質0", "材質1", "服" }, p.MaterialList.Select(x => x.Name));
				Assert.Equal(new[] { "a", "b", "c", "x", "y" }, p.BoneList.Select(x => x.Name));
				Assert.Equal(3, p.BoneList[4].Parent);
				Assert.Equal(4, p.NodeList.Last().ElementList.Single().Index);

				// The model joined keeps its own frames.
				var joined = PmdProc.JoinPmxModel(p, join);
				// The source frame element still reads 1 rather than the shifted 4.
				Assert.Equal(1, join.NodeList[2].ElementList.Single().Index);
				Assert.NotSame(join.NodeList[2], joined.NodeList.Last());
			}
			finally
			{
				// The temp file is removed even when an assert fails.
				File.Delete(path);
			}
		}
	}
}
