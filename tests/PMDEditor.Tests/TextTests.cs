/*
 * Round-trips model data through its text forms and checks what comes back. One test exports CSV
 * from a window opened on a saved model and imports it into a second, empty window. Others feed
 * PmxTextConvert lines damaged by hand, or switch the thread culture to one with a decimal comma
 * before writing and reading material, bone, body and IK text, or read a Shift-JIS .bon file and
 * rename bones from it. The EditMenuTests part copies material or bone text through the Edit menu
 * and pastes it back.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SlimDX;
using Xunit;

namespace PMDEditor.Tests
{
	/// <summary>
	/// Text exchange: CSV, material text, block text; bone names from a .bon file.
	/// </summary>
	public partial class ModelFileTests
	{
		[Fact]
		public void CsvExportedFromTheWindowAndImportedIntoAnEmptyModelGivesTheSameModel()
		{
			// The fields set next are fixed on the source so the comparison below covers only what
			// the CSV carries.
			var pmx = MakePmx(4);
			// Not in the CSV form: a vertex's edge scale, the external-parent flag; a bone morph's
			// rotation goes as angles in degrees.
			foreach (var v in pmx.VertexList) v.EdgeScale = 1;
			pmx.BoneList[2].SetFlag(PmxBone.BoneFlags.ExtParent, false);
			((PmxBoneMorph)pmx.MorphList[2].OffsetList[0]).Rotaion = Quaternion.Identity;
			string pmxPath = Path.Combine(Path.GetTempPath(), "pmdeditor_csv.pmx");
			string csvPath = Path.Combine(Path.GetTempPath(), "pmdeditor_csv.csv");
			pmx.ToFile(pmxPath);
			// The first window loads the saved file; the second is started with no file and so
			// begins empty.
			var form = MainFormTests.Start("PMDEditor.exe", pmxPath);
			var empty = MainFormTests.Start("PMDEditor.exe");
			try
			{
				form.ExportCsv(csvPath);
				empty.ImportCsv(csvPath);
				// SDEF terms derived from R0, R1 are not worked out on import.
				foreach (var v in form.Pmx.VertexList) v.RW0 = v.RW1 = Vector3.Zero;
				AssertSameFields(form.Pmx, empty.Pmx, "csv");
			}
			finally
			{
				// Both windows are closed and both temp files deleted even if an assert fails.
				form.Close();
				empty.Close();
				File.Delete(pmxPath);
				File.Delete(csvPath);
			}
		}

		[Fact]
		public void CsvValueThatIsNoNumberReadsAsZeroAndALineWhoseIndexIsNoNumberIsSkipped()
		{
			var pmx = MakePmx(4);
			// The vertex's CSV line is split into fields; f is changed in place, so the second
			// line keeps the "abc" of the first as well.
			string[] f = PmxTextConvert.VertexToText(pmx.VertexList[1], 1, pmx.BoneList).Split(',');
			f[2] = "abc";
			string badValue = string.Join(",", f);
			// Field 1 holds the index; with "x" there the line must be skipped, and the 9 put in
			// field 3 would show if it were applied anyway.
			f[1] = "x";
			f[3] = "9";
			string badIndex = string.Join(",", f);

			PmxTextConvert.UpdateToPmx(pmx, new[] { badValue, badIndex }, PmxObject.Vertex);

			// No vertex is added, vertex 1 reads its unreadable value as 0, and vertex 0 is
			// untouched, so the bad index was not read as 0.
			Assert.Equal(4, pmx.VertexList.Count);
			Assert.Equal(V(0, 0.5f, -1), pmx.VertexList[1].Position);
			Assert.Equal(V(0, 0.5f, 0), pmx.VertexList[0].Position);
		}

		[Fact]
		public void CsvBoneOrMorphLineCutShortKeepsTheIndicesOfTheNamesAfterItAndAShortIKLinkLineIsSkipped()
		{
			var src = new Pmx();
			foreach (string name in new[] { "a", "b", "c" })
				src.BoneList.Add(new PmxBone { Name = name, Parent = src.BoneList.Count - 1 });
			src.MorphList.Add(new PmxMorph { Name = "m1", Kind = PmxMorph.OffsetKind.Vertex });
			src.MorphList.Add(new PmxMorph { Name = "m2", Kind = PmxMorph.OffsetKind.Vertex });
			var group = new PmxMorph { Name = "g", Kind = PmxMorph.OffsetKind.Group };
			// The group points at m2 by index 1.
			group.OffsetList.Add(new PmxGroupMorph { Index = 1 });
			src.MorphList.Add(group);
			// The lines for a and m1 are cut to their first two fields, leaving only the kind and
			// the name.
			var lines = PmxTextConvert.ToLineList(PmxObject.Pmx, src)
				.Select(l => l.StartsWith("Bone,\"a\"") || l.StartsWith("Morph,\"m1\"") ? string.Join(",", l.Split(',').Take(2)) : l).ToList();
			// An IK link line that holds nothing but the bone name.
			lines.Add("IKLink,\"c\"");

			var pmx = new Pmx();
			PmxTextConvert.UpdateToPmx(pmx, lines.ToArray(), PmxObject.Pmx);

			// The cut lines still take their slots, so b and c keep indices 1 and 2, c's parent
			// resolves to b, and the group still points at m2.
			Assert.Equal(new[] { "a", "b", "c" }, pmx.BoneList.Select(b => b.Name));
			Assert.Equal(1, pmx.BoneList[2].Parent);
			Assert.Empty(pmx.BoneList[2].IK.LinkList);
			Assert.Equal(new[] { "m1", "m2", "g" }, pmx.MorphList.Select(m => m.Name));
			Assert.Equal(1, pmx.MorphList[2].OffsetList.Single().Index);
		}

		[Fact]
		public void MaterialAndBlockTextKeepTheirFractionsWhereTheDecimalMarkIsAComma()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// de-DE writes 0.5 as "0,5", so a writer or reader that followed the current culture
			// would mangle the fractions below.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				var pmx = MakePmx(4);
				Func<string, string[]> lines = s => s.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
				var m = pmx.MaterialList[0];
				var p = PmxMaterialText.FromText(new PmxMaterial(), PmxMaterialText.ToText(m));
				var d = PmdProc.MaterialText.FromText(new PmxMaterial(), PmdProc.MaterialText.ToText(m));
				// Bone 1 gets a fractional X so that the bone text carries a fraction.
				pmx.BoneList[1].Position = V(0.5f, 1, 0);
				var bone = PmdProc.PMDText.Bone.FromText(new Pmx(), lines(PmdProc.PMDText.Bone.ToText(pmx, 1)))[0];
				var body = PmdProc.PMDText.Body.FromText(pmx, lines(PmdProc.PMDText.Body.ToText(pmx, 0)))[0];
				string ik = PmdProc.PMDText.IK.ToText(pmx, pmx.BoneList[4]);
				// The angle is cleared after writing, so reading the IK text back must set it to
				// 0.5 again.
				pmx.BoneList[4].IK.Angle = 0;
				PmdProc.PMDText.IK.FromText(pmx, lines(ik));

				Assert.Equal(new object[] { m.Diffuse, m.Specular, m.Power, m.EdgeSize }, new object[] { p.Diffuse, p.Specular, p.Power, p.EdgeSize });
				Assert.Equal(new object[] { m.Diffuse, m.Specular, m.Ambient }, new object[] { d.Diffuse, d.Specular, d.Ambient });
				Assert.Equal(V(0.5f, 1, 0), bone.Position);
				Assert.Equal(new object[] { V(0, 10, 0.5f), 0.25f }, new object[] { body.Position, body.Restitution });
				Assert.Equal(0.5f, pmx.BoneList[4].IK.Angle);
			}
			finally
			{
				// The culture is restored in finally so later tests on this thread are not
				// affected.
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void BonFileRenamesTheBonesItNamesAndLeavesTheOthers()
		{
			var pmx = new Pmx();
			foreach (string name in new[] { "センター", "ReplacedName1", "ReplacedName2", "ReplacedName3" })
				pmx.BoneList.Add(new PmxBone { Name = name });
			string path = Path.Combine(Path.GetTempPath(), "pmdeditor_test.bon");
			// The name part renames bones 0001 and 0003, that is indices 1 and 3; bones 0 and 2
			// keep their names.
			File.WriteAllLines(path, new[] { "NAMEPART_START", "0001 頭", "0003 首", "NAMEPART_END", "TREEPART_START", "1,3", "TREEPART_END" },
				Encoding.GetEncoding("shift_jis"));

			// RepairBone_RDB2 after its file dialog
			using (var sr = new StreamReader(path, Encoding.GetEncoding("shift_jis")))
			{
				var names = RDB2_BoneRepair.ReadBoneData(sr);
				// The tree part follows the names and is read in that order; its result is not
				// checked.
				RDB2_BoneRepair.ReadBoneTree(sr);
				RDB2_BoneRepair.ReplaceBoneName(pmx.BoneList, names);
			}
			// The reader is disposed before the delete, so the file is no longer open.
			File.Delete(path);

			Assert.Equal(new[] { "センター", "頭", "ReplacedName2", "首" }, pmx.BoneList.ConvertAll(b => b.Name));
		}
	}

	public partial class EditMenuTests
	{
		[Fact]
		public void MaterialTextCopiedFromOneModelAndPastedIntoAnotherSetsItsColoursAndTextures()
		{
			var m = form.Pmx.MaterialList[1];
			m.Diffuse = new Color4(0.75f, 0.5f, 0.25f, 1f);
			m.Specular = new Color3(0.125f, 0.25f, 0.5f);
			m.Power = 5;
			m.Ambient = new Color3(0.5f, 0.25f, 0.125f);
			m.Tex = "tex.png";
			m.Sphere = "s.spa";
			m.SphereMode = PmxMaterial.SphereModeType.Add;
			m.Toon = "toon02.bmp";
			// Material 1 gets new colours, power and texture names, and then its text is copied.
			Click("CopyMaterialText", Pick(Ix(1)));
			// Loading a fresh model leaves material 0 as 材質0 to paste over.
			form.Pmx.FromPmx(Model());
			form.UpdateModel();

			Click("PasteMaterialText", Pick(Ix(0)));

			var p = form.Pmx.MaterialList[0];
			// The paste carries the name as well as the colours.
			Assert.Equal("材質1", p.Name);
			Assert.Equal(new object[] { m.Diffuse, m.Specular, m.Power, m.Ambient }, new object[] { p.Diffuse, p.Specular, p.Power, p.Ambient });
			Assert.Equal(new[] { "tex.png", "s.spa", "toon02.bmp" }, new[] { p.Tex, p.Sphere, p.Toon });
			Assert.Equal(PmxMaterial.SphereModeType.Add, p.SphereMode);
			// One undo restores the original name.
			Click("Undo");
			Assert.Equal("材質0", form.Pmx.MaterialList[0].Name);
		}

		[Fact]
		public void BoneTextPastedIntoAModelAddsTheBonesWithTheirParentsByName()
		{
			// b and c are copied and then cut from the list, leaving only a; UpdateModel refreshes
			// the window after that direct change.
			Click("CopyBoneText", Pick(Ix(1, 2)));
			form.Pmx.BoneList.RemoveRange(1, 2);
			form.UpdateModel();

			// No dialog is expected for the paste.
			Click("PasteBoneText");

			Assert.Equal(new[] { "a", "b", "c" }, form.Pmx.BoneList.Select(b => b.Name));
			// Parents are found by name: b finds a at 0, and c finds b, pasted just before it, at
			// 1.
			Assert.Equal(new[] { -1, 0, 1 }, form.Pmx.BoneList.Select(b => b.Parent));
			Assert.Equal(new Vector3(0, 14, 2), form.Pmx.BoneList[2].Position);
		}
	}
}
