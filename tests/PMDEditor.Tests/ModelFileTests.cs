/*
 * Builds one PMX model and one PMD model in code that between them use each kind of record, and
 * checks that saving and loading them gives back the same fields. Files, streams, both string
 * encodings and both index widths are tried. AssertSameFields does the comparing by reflection,
 * walking every instance field of the two object graphs. MakePmx and MakePmd also feed the window
 * and report tests. The last test cuts a saved stream short at many lengths and expects every load
 * to throw while the target model keeps its name.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using SlimDX;
using Xunit;

namespace PMDEditor.Tests
{
	/// <summary>
	/// PMX and PMD files: save, load, convert.
	/// </summary>
	[Collection("Lib")]
	public partial class ModelFileTests
	{
		static Vector3 V(float x, float y, float z) { return new Vector3(x, y, z); }

		/// <summary>
		/// A PMX model with every kind of record the format has: the four deforms, shared and file
		/// toons, each bone tail and option, the five morph kinds, frames, bodies and joints.
		/// </summary>
		internal static Pmx MakePmx(int vertexCount)
		{
			var pmx = new Pmx();
			pmx.ModelInfo.ModelName = "テスト";
			pmx.ModelInfo.ModelNameE = "test";
			pmx.ModelInfo.Comment = "一行目\r\n二行目";
			// Each vertex then carries two extra UV vectors, UVA[0] and UVA[1], which are filled
			// below.
			pmx.Header.ElementFormat.UVACount = 2;
			for (int i = 0; i < vertexCount; i++)
			{
				var v = new PmxVertex();
				v.Position = V(i, 0.5f, -i);
				v.Normal = V(0, 1, 0);
				v.UV = new Vector2(0.25f, i);
				v.UVA[0] = new Vector4(1, 2, 3, 4);
				v.UVA[1] = new Vector4(i, 0, 0, 1);
				// i % 4 cycles through the four deform values, so MakePmx(4) has one vertex of
				// each.
				v.Deform = (PmxVertex.DeformType)(i % 4);
				v.Weight[0].Bone = 0;
				v.Weight[0].Value = 1f;
				// The weights always add to 1. BDEF1 keeps 1 on bone 0, and the other kinds split
				// 0.75/0.25 over bones 0 and 1. BDEF4 is then reset to 0.25 on each of bones 0 to
				// 3, which adds to 0.25 × 4 = 1.
				if (v.Deform != PmxVertex.DeformType.BDEF1)
				{
					v.Weight[0].Value = 0.75f;
					v.Weight[1].Bone = 1;
					v.Weight[1].Value = 0.25f;
				}
				if (v.Deform == PmxVertex.DeformType.BDEF4)
				{
					v.Weight[0].Value = 0.25f;
					for (int j = 2; j < 4; j++) { v.Weight[j].Bone = j; v.Weight[j].Value = 0.25f; }
				}
				if (v.SDEF)
				{
					v.C0 = V(0, 1, 0);
					v.R0 = V(0, 2, 0);
					v.R1 = V(0, 0, 1);
					// CalcSDEF_RW is called only after C0, R0 and R1 have been set.
					v.CalcSDEF_RW();
				}
				v.EdgeScale = 0.5f;
				pmx.VertexList.Add(v);
			}
			// 9 indices make 3 faces, one for each of the three materials (FaceCount 3 each). They
			// use only vertices 0 to 3, so they are valid for any vertexCount of 4 or more.
			pmx.FaceList.AddRange(new[] { 0, 1, 2, 1, 2, 3, 2, 3, 0 });
			string[] toons = { "toon03.bmp", "mytoon.bmp", "" };
			for (int i = 0; i < 3; i++)
			{
				var m = new PmxMaterial();
				m.Name = "材質" + i;
				m.NameE = "mat" + i;
				m.Diffuse = new Color4(0.5f, 0.25f, 1f, 0.75f);
				m.Specular = new Color3(0.1f, 0.2f, 0.3f);
				m.Power = 5;
				m.Ambient = new Color3(0.3f, 0.2f, 0.1f);
				// Material 1 clears DrawBoth and Edge while the others set them, so both states of
				// each flag are saved.
				m.SetFlag(PmxMaterial.MaterialFlags.DrawBoth | PmxMaterial.MaterialFlags.Edge, i != 1);
				m.EdgeColor = new Color4(1, 0, 0, 1);
				m.EdgeSize = 1.5f;
				// Material 2 has an empty texture name; all three share the same sphere.
				m.Tex = i == 2 ? "" : "tex" + i + ".png";
				m.Sphere = "tex0.png";
				m.SphereMode = PmxMaterial.SphereModeType.Add;
				m.Toon = toons[i];
				m.Memo = "memo";
				m.FaceCount = 3;
				pmx.MaterialList.Add(m);
			}
			for (int i = 0; i < 5; i++)
			{
				var b = new PmxBone();
				b.Name = "ボーン" + i;
				b.NameE = "bone" + i;
				b.Position = V(0, i, 0);
				// Parent i - 1 makes a chain in which bone 0 has -1 for its parent; Level
				// alternates 0, 1, 0, 1, 0.
				b.Parent = i - 1;
				b.Level = i % 2;
				pmx.BoneList.Add(b);
			}
			var bs = pmx.BoneList;
			// Bone 0 points its tail at bone 1 while bone 1 uses an offset, so both tail forms are
			// saved.
			bs[0].SetFlag(PmxBone.BoneFlags.ToBone, true);
			bs[0].To_Bone = 1;
			bs[1].To_Offset = V(0, 1, 0);
			bs[1].SetFlag(PmxBone.BoneFlags.AppendRotation | PmxBone.BoneFlags.FixAxis | PmxBone.BoneFlags.LocalFrame, true);
			bs[1].AppendParent = 0;
			bs[1].AppendRatio = 0.5f;
			bs[1].Axis = V(1, 0, 0);
			bs[1].LocalX = V(0, 1, 0);
			bs[1].LocalZ = V(0, 0, -1);
			bs[2].SetFlag(PmxBone.BoneFlags.AppendTranslation | PmxBone.BoneFlags.ExtParent | PmxBone.BoneFlags.AfterPhysics, true);
			bs[2].AppendParent = 1;
			bs[2].ExtKey = 7;
			// Bone 4 is an IK that aims bone 3 through bone 2, with limits, and bone 1.
			// UpdateBoneIKKind then fills IKKind, which AssertSameFields skips and
			// PmxFileSavesAndLoadsEveryField checks on its own.
			bs[4].SetFlag(PmxBone.BoneFlags.IK, true);
			bs[4].IK.Target = 3;
			bs[4].IK.LoopCount = 40;
			bs[4].IK.Angle = 0.5f;
			bs[4].IK.LinkList.Add(new PmxIK.IKLink { Bone = 2, IsLimit = true, Low = V(-1, 0, 0), High = V(-0.5f, 0, 0) });
			bs[4].IK.LinkList.Add(new PmxIK.IKLink { Bone = 1 });
			pmx.UpdateBoneIKKind();

			var vm = new PmxMorph { Name = "あ", NameE = "a", Panel = 3, Kind = PmxMorph.OffsetKind.Vertex };
			vm.OffsetList.Add(new PmxVertexMorph(1, V(0, 0.5f, 0)));
			var um = new PmxMorph { Name = "uv", Panel = 4, Kind = PmxMorph.OffsetKind.UVA1 };
			um.OffsetList.Add(new PmxUVMorph { Index = 2, Offset = new Vector4(0.5f, 0, 0, 1) });
			var bm = new PmxMorph { Name = "bone", Panel = 4, Kind = PmxMorph.OffsetKind.Bone };
			bm.OffsetList.Add(new PmxBoneMorph { Index = 3, Translation = V(1, 0, 0), Rotaion = new Quaternion(0, 0.5f, 0, 0.75f) });
			var mm = new PmxMorph { Name = "mat", Panel = 4, Kind = PmxMorph.OffsetKind.Material };
			var mo = new PmxMaterialMorph { Index = -1, Op = PmxMaterialMorph.OpType.Add };
			mo.Data.Clear(PmxMaterialMorph.OpType.Mul);
			mo.Data.Specular = new Vector4(0.5f, 0.5f, 0.5f, 2);
			mm.OffsetList.Add(mo);
			var gm = new PmxMorph { Name = "group", Panel = 1, Kind = PmxMorph.OffsetKind.Group };
			// The group morph refers to morph 0 at half strength and to morph 3 at -1, so a
			// negative ratio is saved as well.
			gm.OffsetList.Add(new PmxGroupMorph { Index = 0, Ratio = 0.5f });
			gm.OffsetList.Add(new PmxGroupMorph { Index = 3, Ratio = -1f });
			pmx.MorphList.AddRange(new[] { vm, um, bm, mm, gm });

			// RootNode and ExpNode already exist on a new Pmx. After loading they must be
			// NodeList[0] and NodeList[1], and the frame added here comes third.
			pmx.RootNode.ElementList.Add(new PmxNode.NodeElement { ElementType = PmxNode.ElementType.Bone, Index = 0 });
			pmx.ExpNode.ElementList.Add(new PmxNode.NodeElement { ElementType = PmxNode.ElementType.Morph, Index = 0 });
			var node = new PmxNode { Name = "枠", NameE = "frame" };
			node.ElementList.Add(new PmxNode.NodeElement { ElementType = PmxNode.ElementType.Bone, Index = 4 });
			node.ElementList.Add(new PmxNode.NodeElement { ElementType = PmxNode.ElementType.Morph, Index = 4 });
			pmx.NodeList.Add(node);

			for (int i = 0; i < 2; i++)
			{
				// Bone i * 4 - 1 gives -1 (no bone) for body 0 and 3 for body 1; Mode i + 1 gives
				// the values 1 and 2.
				var b = new PmxBody { Name = "剛体" + i, NameE = "body" + i, Bone = i * 4 - 1, Group = 3 };
				b.PassGroup[0] = true;
				// Pass group 0 is set on both bodies, and pass group 15 only on body 1.
				b.PassGroup[15] = i == 1;
				b.BoxType = PmxBody.BoxKind.Capsule;
				b.BoxSize = V(1, 2, 0);
				b.Position = V(0, 10, 0.5f);
				b.Rotation = V(0.5f, 0, 0);
				b.Mass = 2;
				b.Restitution = 0.25f;
				b.Mode = (PmxBody.ModeType)(i + 1);
				pmx.BodyList.Add(b);
			}
			var joint = new PmxJoint { Name = "J", NameE = "joint", BodyA = 0, BodyB = 1 };
			joint.Position = V(0, 9, 0);
			joint.Limit_MoveLow = V(-1, -1, -1);
			joint.Limit_AngleHigh = V(0.5f, 0.5f, 0.5f);
			joint.SpConst_Rotate = V(100, 0, 0);
			pmx.JointList.Add(joint);
			return pmx;
		}

		/// <summary>
		/// Compares every instance field of two model objects, walking into lists, arrays and
		/// the model's own classes; object references (Ref*), derived and view-only state, and
		/// the PMX header (its index widths follow the counts) are left out.
		/// </summary>
		static void AssertSameFields(object a, object b, string path)
		{
			// Two nulls count as equal, while a null on one side only fails with the path of that
			// field.
			if (a == null || b == null) { Assert.True(a == b, path + " is null on one side"); return; }
			Type t = a.GetType();
			// Primitives, enums, strings and SlimDX value types are compared whole with Equals,
			// not field by field.
			if (t.IsPrimitive || t.IsEnum || a is string || (t.IsValueType && t.Namespace == "SlimDX"))
			{
				Assert.True(a.Equals(b), string.Format("{0}: {1} != {2}", path, a, b));
				return;
			}
			var list = a as IList;
			// Lists and arrays are compared by count, then element by element, with the index
			// added to the path, for example "pmx.BoneList[3].Name".
			if (list != null)
			{
				var other = (IList)b;
				Assert.True(list.Count == other.Count, path + ".Count");
				for (int i = 0; i < list.Count; i++) AssertSameFields(list[i], other[i], path + "[" + i + "]");
				return;
			}
			// Both objects must have the same runtime type before their fields are walked.
			Assert.Equal(t, b.GetType());
			string[] skip = { "IKKind", "OffsetMul", "OffsetAdd", "FilePath", "LocalY", "PositionFromBone", "m_passGroupFlag" };
			// DeclaredOnly together with the walk up BaseType visits each class's own fields,
			// private ones included, exactly once.
			for (; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Fields whose names start with Ref, the names in skip and any PmxHeader field
					// are left out; all others are compared.
					if (f.Name.StartsWith("Ref") || skip.Contains(f.Name) || f.FieldType == typeof(PmxHeader)) continue;
					AssertSameFields(f.GetValue(a), f.GetValue(b), path + "." + f.Name);
				}
			}
		}

		/// <summary>
		/// A PMD model with English names, a texture and sphere, both toon kinds, the bone kinds
		/// that PMX can express, an IK, morphs, frames, bodies and a joint.
		/// </summary>
		internal static MMD_Pmd MakePmd()
		{
			var pmd = new MMD_Pmd();
			pmd.Header.ModelName = "テスト";
			pmd.Header.Comment = "コメント";
			pmd.Header.ModelNameE = "test";
			pmd.Header.CommentE = "comment";
			pmd.EnglishFlag = true;
			for (int i = 0; i < 4; i++)
			{
				// The weights come out 100, 75, 50 and 25; only vertex 2 is marked as having no
				// edge, and each vertex's second bone is 1.
				var v = new PMD_Vertex { Position = V(i, 1, 0), Normal = V(0, 0, -1), UV = new Vector2(0.5f, i), Weight = 100 - 25 * i, NonEdgeFlag = i == 2 };
				v.Bone[0] = i;
				v.Bone[1] = 1;
				pmd.VertexList.Add(v);
			}
			pmd.FaceList.AddRange(new[] { 0, 1, 2, 1, 3, 2 });
			pmd.MaterialList.Add(new PMD_Material { Diffuse = new Color4(1, 1, 0.5f, 0.25f), Shininess = 5, ToonNo = 0, Edge = true, FaceVertexCount = 3,
				TextureFileName = "tex.bmp", SphereFileName = "s.sph", SphereMode = PMD_Material.SphereModeType.Mul });
			pmd.MaterialList.Add(new PMD_Material { Diffuse = new Color4(1, 1, 1, 1), ToonNo = 3, FaceVertexCount = 3 });
			// Material 0 uses toon number 0, and its file name is set here, while material 1 uses
			// number 3.
			pmd.ToonNames[0].Name = "mytoon.bmp";
			// name, kind, parent, to, IK number
			var bones = new object[,] {
				{ "センター", PMD_Bone.KindType.RotateMove, -1, 1, 0 },
				{ "上半身", PMD_Bone.KindType.Rotate, 0, 2, 0 },
				{ "腕", PMD_Bone.KindType.IKLink, 1, 3, 0 },
				{ "手", PMD_Bone.KindType.IKTo, 2, 0, 0 },
				{ "手IK", PMD_Bone.KindType.IK, 0, 3, 0 },
				{ "捩", PMD_Bone.KindType.Twist, 1, 2, 0 },
				{ "効果", PMD_Bone.KindType.RotateEffect, 1, 0, 1 },
				{ "連動", PMD_Bone.KindType.RotateRatio, 1, 1, 50 },
				{ "非表示", PMD_Bone.KindType.Unvisible, 0, 0, 0 },
			};
			// Each row of the table above gives one bone, placed at (0, i, 0.5).
			for (int i = 0; i < bones.GetLength(0); i++)
				pmd.BoneList.Add(new PMD_Bone { Name = (string)bones[i, 0], NameE = "bone" + i, Kind = (PMD_Bone.KindType)bones[i, 1],
					Parent = (int)bones[i, 2], To = (int)bones[i, 3], IKNum = (int)bones[i, 4], Position = V(0, i, 0.5f) });
			// The IK bone 4 aims at bone 3 through link 2, which matches the IK, IKTo and IKLink
			// kinds in the table.
			var ik = new PMD_IK { IK = 4, Target = 3, LoopCount = 15, LimitOnce = 0.5f };
			ik.LinkList.Add(2);
			pmd.IKList.Add(ik);
			var skin = new PMD_Skin { Name = "あ", NameE = "a", Category = 3 };
			skin.VertexList.Add(new PMD_Skin.SkinVertex { Index = 1, Offset = V(0, 0.5f, 0) });
			skin.VertexList.Add(new PMD_Skin.SkinVertex { Index = 2, Offset = V(0.25f, 0, 0) });
			pmd.SkinList.Add(skin);
			skin = new PMD_Skin { Name = "い", NameE = "i", Category = 2 };
			skin.VertexList.Add(new PMD_Skin.SkinVertex { Index = 3, Offset = V(0, 0, 1) });
			pmd.SkinList.Add(skin);
			// The expression frame lists skin 1 before skin 0, so an order that differs from the
			// skin list must survive the save.
			pmd.FrameWindow.ExpressionList.AddRange(new[] { 1, 0 });
			var node = new PMD_FrameWindow.FrameNode { Name = "体", NameE = "body" };
			node.BoneList.AddRange(new[] { 1, 2 });
			pmd.FrameWindow.NodeList.Add(node);
			node = new PMD_FrameWindow.FrameNode { Name = "IK", NameE = "ik" };
			node.BoneList.Add(4);
			pmd.FrameWindow.NodeList.Add(node);
			for (int i = 0; i < 2; i++)
			{
				// Bone i - 1 gives -1 (no bone) for body 0 and 0 for body 1.
				var b = new PMD_Body { Name = "剛体" + i, Bone = i - 1, Group = 2, BoxType = PMD_Body.BoxKind.Box, Position = V(1, 2.5f, 0), Rotation = V(0, 0.5f, 0), Mode = PMD_Body.ModeType.Dynamic };
				b.PassGroup[3] = true;
				pmd.BodyList.Add(b);
			}
			pmd.JointList.Add(new PMD_Joint { Name = "J", BodyA = 0, BodyB = 1, Position = V(1, 2, 3), Limit_AngleLow = V(-0.5f, 0, 0), SpConst_Move = V(10, 0, 0) });
			return pmd;
		}

		[Fact]
		public void PmdFileAndExStreamSaveAndLoadEveryField()
		{
			var pmd = MakePmd();
			string path = Path.Combine(Path.GetTempPath(), "pmdeditor_test.pmd");
			pmd.ToFile(path);
			var loaded = new MMD_Pmd(path);
			// The same path is reused, so the plain file must be read into loaded before ToFileEx
			// writes over it.
			pmd.ToFileEx(path);
			var loadedEx = new MMD_Pmd();
			loadedEx.FromFileEx(path);
			File.Delete(path);

			AssertSameFields(pmd, loaded, "pmd");
			AssertSameFields(pmd, loadedEx, "pmdEx");
		}

		static Pmx SaveLoad(Pmx pmx, PmxElementFormat f)
		{
			var ms = new MemoryStream();
			pmx.ToStreamEx(ms, f);
			// Writing leaves the stream at its end, so the stream is rewound before reading or the
			// load would start with no bytes left.
			ms.Position = 0;
			var loaded = new Pmx();
			loaded.FromStreamEx(ms);
			return loaded;
		}

		[Fact]
		public void PmxFileSavesAndLoadsEveryField()
		{
			var pmx = MakePmx(4);
			string path = Path.Combine(Path.GetTempPath(), "pmdeditor_test.pmx");
			pmx.ToFile(path);
			var loaded = new Pmx();
			loaded.FromFile(path);
			File.Delete(path);

			AssertSameFields(pmx, loaded, "pmx");
			// The header is left out of AssertSameFields, so the version and UVACount are checked
			// here on their own.
			Assert.Equal(2.0f, loaded.Header.Ver);
			Assert.Equal(2, loaded.Header.ElementFormat.UVACount);
			// The root and expression frames must be the very objects held as the first two
			// entries of NodeList.
			Assert.Same(loaded.NodeList[0], loaded.RootNode);
			Assert.Same(loaded.NodeList[1], loaded.ExpNode);
			Assert.Equal(PmxBone.IKKindType.Link, loaded.BoneList[2].IKKind);
		}

		[Fact]
		public void WideIndicesWithUtf8LoadLikeNarrowIndicesWithUtf16()
		{
			// 300 vertices need 2-byte vertex indices; every other list fits 1 byte.
			var pmx = MakePmx(300);
			var wide = new PmxElementFormat { StringEnc = PmxElementFormat.StringEncType.UTF8, UVACount = 2 };
			var wideLoaded = SaveLoad(pmx, wide);
			// A null format is passed for the narrow case, and its loaded header shows UTF-16 with
			// vertex size 2 and bone size 1.
			var narrowLoaded = SaveLoad(pmx, null);

			Assert.Equal(PmxElementFormat.StringEncType.UTF8, wideLoaded.Header.ElementFormat.StringEnc);
			// The format built above sets no sizes, and its loaded header shows 4 for vertex and
			// bone alike.
			Assert.Equal(4, wideLoaded.Header.ElementFormat.VertexSize);
			Assert.Equal(4, wideLoaded.Header.ElementFormat.BoneSize);
			Assert.Equal(PmxElementFormat.StringEncType.UTF16, narrowLoaded.Header.ElementFormat.StringEnc);
			Assert.Equal(2, narrowLoaded.Header.ElementFormat.VertexSize);
			Assert.Equal(1, narrowLoaded.Header.ElementFormat.BoneSize);
			AssertSameFields(pmx, wideLoaded, "wide");
			AssertSameFields(pmx, narrowLoaded, "narrow");
		}

		[Fact]
		public void PmxCutShortFailsAndKeepsTheCurrentModel()
		{
			var ms = new MemoryStream();
			MakePmx(4).ToStreamEx(ms);
			byte[] data = ms.ToArray();
			var current = MakePmx(4);
			current.ModelInfo.ModelName = "current";
			// n runs 0, 5, 10, … while it stays below data.Length, so every stream is shorter than
			// the whole file.
			for (int n = 0; n < data.Length; n += 5)
			{
				// Each load of only the first n bytes must throw, and the model's name must still
				// be "current" afterwards.
				Assert.ThrowsAny<Exception>(() => current.FromStreamEx(new MemoryStream(data, 0, n)));
				Assert.Equal("current", current.ModelInfo.ModelName);
			}
		}
	}
}
