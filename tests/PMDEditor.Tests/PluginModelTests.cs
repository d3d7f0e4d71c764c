/*
 * Tests the plugin model API inside the partial ModelFileTests, using its MakePmx, MakePmd, V and
 * AssertSameFields helpers. One test edits a file-loaded PXPmx through its interfaces and builder
 * and converts it back. One adds primitive shapes to a built PXPmx. One clones a plugin PMX, and
 * one edits a PEPmd loaded from a PMD file. Each result is compared with a base model given the
 * same edits by hand.
 */
using System;
using System.IO;
using PEPlugin;
using PEPlugin.Pmd;
using PEPlugin.Pmx;
using PEPlugin.SDX;
using SlimDX.Direct3D9;
using Xunit;

namespace PMDEditor.Tests
{
	/// <summary>
	/// The plugin API for models: PMX and PMD objects, builders, primitive shapes.
	/// </summary>
	public partial class ModelFileTests
	{
		[Fact]
		public void PluginEditsOfALoadedPmxReachTheModelWhenConvertedBack()
		{
			string path = Path.Combine(Path.GetTempPath(), "pmdeditor_plugin.pmx");
			// A four-of-each model is written to a file and then read through the plugin
			// interface.
			MakePmx(4).ToFile(path);
			var px = new PXPmx();
			IPXPmx pmx = px;
			pmx.FromFile(path);

			pmx.Vertex[0].Position.X = 5;
			pmx.Bone[1].Name = "改名";
			var builder = new PXPmxBuilder();
			IPXMorph morph = builder.Morph();
			morph.Name = "追加";
			morph.Kind = MorphKind.Vertex;
			IPXVertexMorphOffset offset = builder.VertexMorphOffset();
			// The offset points to a vertex object, which becomes index 3 in the base model.
			offset.Vertex = pmx.Vertex[3];
			offset.Offset = new V3(0, 1, 0);
			morph.Offsets.Add(offset);
			pmx.Morph.Add(morph);
			// Copies the plugin objects' edits back into the base model before the file is
			// written.
			px.ConvertToBase(PmxUpdateObject.All, new[] { -1 });
			pmx.ToFile(path);
			var loaded = new Pmx();
			loaded.FromFile(path);
			File.Delete(path);

			// The same edits made on the model itself: everything else comes back as it was.
			var expected = MakePmx(4);
			expected.VertexList[0].Position.X = 5;
			expected.BoneList[1].Name = "改名";
			var added = new PmxMorph { Name = "追加", Kind = PmxMorph.OffsetKind.Vertex };
			added.OffsetList.Add(new PmxVertexMorph(3, V(0, 1, 0)));
			expected.MorphList.Add(added);
			AssertSameFields(expected, loaded, "pmx");
		}

		[Fact]
		public void PrimitiveBuilderAddsABoxAndASphereToABuiltPmx()
		{
			// A hardware Direct3D9 device in windowed mode is set on a static property before any
			// primitive is added.
			PXPrimitiveBuilder.SDXDevice = new Device(new Direct3D(), 0, DeviceType.Hardware, IntPtr.Zero,
				CreateFlags.HardwareVertexProcessing, new PresentParameters { Windowed = true });
			var builder = new PXPmxBuilder();
			var px = (PXPmx)builder.Pmx();
			IPXPmx pmx = px;
			pmx.Material.Add(builder.Material());
			IPXBone bone = builder.Bone();
			pmx.Bone.Add(bone);

			var primitive = (PXPrimitiveBuilder)px.Primitive;
			// A box on material 0 centred at (0, 5, 0), with sizes 1, 2 and 3 and no bone.
			primitive.AddBox(0, new V3(0, 5, 0), 1, 2, 3, null);
			// A sphere of radius 1 at (0, 10, 0), with 8 points per ring, weighted to the given
			// bone.
			primitive.AddSphere(0, new V3(0, 10, 0), 1, 8, 4, bone);
			px.ConvertToBase(PmxUpdateObject.All, new[] { -1 });

			// The box has 4 corners on each of 6 sides and 2 triangles a side; the sphere 2 poles
			// and 8 points on each of 3 rings, 2 triangles between each 2 of them.
			Assert.Equal(24 + 26, px.VertexList.Count);
			// The box has 12 triangles and the sphere 16 + 32 = 48. The face list holds three
			// entries per triangle, giving 180.
			Assert.Equal(3 * (12 + 48), px.FaceList.Count);
			Assert.Equal(px.FaceList.Count, px.MaterialList[0].FaceCount);
			// Each box vertex is 1 from the centre's Y, which is half of the size 2.
			for (int i = 0; i < 24; i++) Assert.Equal(1f, Math.Abs(px.VertexList[i].Position.Y - 5), 4);
			for (int i = 24; i < 50; i++)
			{
				Assert.Equal(1f, (px.VertexList[i].Position - V(0, 10, 0)).Length(), 4);
				// Every sphere vertex is weighted to bone 0, the bone passed to AddSphere.
				Assert.Equal(0, px.VertexList[i].Weight[0].Bone);
			}
		}

		[Fact]
		public void ClonedPluginPmxRefersToItsOwnObjects()
		{
			IPXPmx pmx = new PXPmx(MakePmx(4));
			((IPXMaterialMorphOffset)pmx.Morph[3].Offsets[0]).Material = pmx.Material[2];
			var copy = (IPXPmx)((ICloneable)pmx).Clone();

			// Each reference in the copy points to an object in the copy's own lists.
			Assert.Same(copy.Bone[1], copy.Vertex[1].Bone2);
			Assert.Null(copy.Vertex[0].Bone2);
			Assert.Same(copy.Bone[3], copy.Bone[4].IK.Target);
			Assert.Same(copy.Vertex[1], ((IPXVertexMorphOffset)copy.Morph[0].Offsets[0]).Vertex);
			Assert.Same(copy.Material[2], ((IPXMaterialMorphOffset)copy.Morph[3].Offsets[0]).Material);
			Assert.Same(copy.Bone[3], copy.Body[1].Bone);
			Assert.Same(copy.Body[1], copy.Joint[0].BodyB);
			// Renaming a bone in the copy leaves the original's name unchanged.
			copy.Bone[0].Name = "改名";
			Assert.Equal("ボーン0", pmx.Bone[0].Name);
		}

		[Fact]
		public void PluginPmdOfALoadedModelWritesItsEditsBackToPmd()
		{
			var pmd = MakePmd();
			string path = Path.Combine(Path.GetTempPath(), "pmdeditor_plugin.pmd");
			pmd.ToFile(path);
			var pe = new PEPmd();
			pe.FromFile(path);
			File.Delete(path);

			IPEPmd ipe = pe;
			// The same three edits are made on the plugin model and on the base PMD.
			ipe.Vertex[1].TextureUV.X = 0.75f;
			ipe.Bone[1].Name = "改名";
			pe.Material[1].Diffuse.R = 0.5f;
			pmd.VertexList[1].UV.X = 0.75f;
			pmd.BoneList[1].Name = "改名";
			pmd.MaterialList[1].Diffuse.Red = 0.5f;
			// Through PMX the heavier bone of a vertex comes first, and an IK's link and target
			// name their IK bone.
			pmd.VertexList[3].Bone = new[] { 1, 3 };
			pmd.VertexList[3].Weight = 75;
			// Bones 2 and 3 name bone 4 as their IK bone.
			pmd.BoneList[2].IKNum = pmd.BoneList[3].IKNum = 4;
			AssertSameFields(pmd, pe.ToPmd(), "pmd");
		}
	}
}
