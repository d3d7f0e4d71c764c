/*
 * Calls PmdProc and PmxEdit directly on small models built in each test, without the window, and
 * checks the lists and indices they leave behind. Where undo is involved, a PmdUndoManager is made
 * on the model and passed to the edit, and its Undo has to reverse both the moved items and the
 * indices that refer to them.
 */
using System;
using System.Linq;
using SlimDX;
using Xunit;

namespace PMDEditor.Tests
{
	/// <summary>
	/// Edits of the model through PmdProc and PmxEdit, with undo.
	/// </summary>
	[Collection("Lib")]
	public class PmxEditTests
	{
		[Fact]
		public void UndoOfABodySwapPutsTheJointsBackOnTheirBodies()
		{
			var pmx = new Pmx();
			pmx.BodyList.Add(new PmxBody { Name = "A" });
			pmx.BodyList.Add(new PmxBody { Name = "B" });
			pmx.JointList.Add(new PmxJoint { BodyA = 0, BodyB = 1 });
			var undo = new PmdUndoManager(pmx);

			// The joint's BodyA follows body A to its new index 1.
			PmxEdit.SwapBody(pmx, 0, 1, undo);
			Assert.Equal("B", pmx.BodyList[0].Name);
			Assert.Equal(1, pmx.JointList[0].BodyA);

			undo.Undo();
			Assert.Equal("A", pmx.BodyList[0].Name);
			// Undo restores both ends of the joint, not just the order of the bodies.
			Assert.Equal(0, pmx.JointList[0].BodyA);
			Assert.Equal(1, pmx.JointList[0].BodyB);
		}

		[Fact]
		public void SplittingAUVMorphByVerticesMovesTheirOffsetsToANewMorph()
		{
			var pmx = new Pmx();
			var morph = new PmxMorph { Name = "uv", Kind = PmxMorph.OffsetKind.UV };
			for (int i = 0; i < 3; i++)
				morph.OffsetList.Add(new PmxUVMorph { Index = i, Offset = new Vector4(i, 0, 0, 0) });
			pmx.MorphList.Add(morph);

			// Splitting out vertex 1 keeps offsets 0 and 2 in the original morph and moves offset
			// 1, with its value of 1, to a morph appended at the end.
			Assert.True(PmdProc.SplitMorphFromVertex(pmx, 0, new[] { 1 }));
			Assert.Equal(2, pmx.MorphList.Count);
			Assert.Equal(new[] { 0, 2 }, pmx.MorphList[0].OffsetList.Select(o => o.Index));
			var moved = Assert.IsType<PmxUVMorph>(pmx.MorphList[1].OffsetList.Single());
			Assert.Equal(1, moved.Index);
			Assert.Equal(1f, moved.Offset.X);
		}

		[Fact]
		public void RemovingAMaterialWithItsMorphsRemapsTheGroupMorphsOffsets()
		{
			// x moves vertex 0, which only material 0 uses, so x goes with it.
			var p = EditMenuTests.Model();
			var x = new PmxMorph { Name = "x", Kind = PmxMorph.OffsetKind.Vertex };
			x.OffsetList.Add(new PmxVertexMorph { Index = 0 });
			var group = new PmxMorph { Name = "まとめ", Kind = PmxMorph.OffsetKind.Group };
			group.OffsetList.Add(new PmxGroupMorph { Index = 1 });
			group.OffsetList.Add(new PmxGroupMorph { Index = 3 });
			// Morph order is now まとめ, x, あ, い, so the group's offsets 1 and 3 point at x and い.
			p.MorphList.InsertRange(0, new[] { group, x });

			// As 材質 > 削除 does it, without the message of the morphs removed.
			PmxEdit.RemoveMaterials(p, new[] { 0 }, false);
			// Material 1 still uses vertex 3, so あ and い, which move it, stay. Dropping x shifts い
			// from 3 to 2, and the group's offset to x is removed.
			Assert.Equal(new[] { "まとめ", "あ", "い" }, p.MorphList.Select(m => m.Name));
			Assert.Equal(new[] { 2 }, group.OffsetList.Select(o => o.Index));
		}

		[Fact]
		public void AMiddleBoneGoesBetweenASelectedBoneAndItsSelectedParent()
		{
			var pmx = new Pmx();
			pmx.BoneList.Add(new PmxBone { Name = "a", Position = new Vector3(0, 10, 0) });
			pmx.BoneList.Add(new PmxBone { Name = "b", Position = new Vector3(0, 14, 0), Parent = 0 });

			// Both a and its child b are picked.
			PmdProc.CreateMiddleBone(pmx, new[] { 0, 1 });
			Assert.Equal(3, pmx.BoneList.Count);
			var middle = pmx.BoneList[2];
			Assert.Equal("中間_b-a", middle.Name);
			Assert.Equal(0, middle.Parent);
			Assert.Equal(1, middle.To_Bone);
			// The middle bone is appended at index 2, halfway between a at y 10 and b at y 14, and
			// b is re-parented onto it.
			Assert.Equal(12f, middle.Position.Y);
			Assert.Equal(2, pmx.BoneList[1].Parent);
		}

		[Fact]
		public void EulerAnglesOfATurnOfNinetyDegreesAboutXGiveTheSameMatrix()
		{
			foreach (float x in new[] { (float)Math.PI / 2, -(float)Math.PI / 2 })
			{
				// SlimDX takes yaw, pitch and roll, so this turns x about X and 0.5 about Z. At
				// ±π/2 about X the other two axes line up, and the conversion still has to give x
				// and 0.5 to five places.
				Matrix m = Matrix.RotationYawPitchRoll(0, x, 0.5f);
				Vector3 r = PmdProc.MatrixToEuler_ZXY(ref m);
				Assert.Equal(x, r.X, 5);
				Assert.Equal(0.5f, r.Z, 5);
			}
		}

		[Fact]
		public void AVertexWithNoVertexAtItsMirroredPositionHasNoMirror()
		{
			var list = new[] { -2f, 0f, 1f }.Select(x => new PmxVertex { Position = new Vector3(x, 0, 0) }).ToList();
			// The vertices at -2 and 1 have no partner at 2 or -1 within 0.1, so they get -1; the
			// vertex at 0 is its own mirror, index 1.
			Assert.Equal(new[] { -1, 1, -1 }, PmdProc.GetMirrorVertexIndex(list, 0.1f));
		}
	}
}
