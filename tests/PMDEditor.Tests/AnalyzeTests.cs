/*
 * Builds models in memory and checks the problem report that PmxAnalyzeText.InfoText writes and
 * the window's AnalyzeModel returns. The first test starts from a model that has no faults and
 * then breaks it one step at a time, checking the report after each step. The second test writes a
 * PMD file and a PMX file to the temp folder and opens each in its own window. It expects the
 * report's first heading to differ by the format the model came from.
 */
using System.IO;
using SlimDX;
using Xunit;

namespace PMDEditor.Tests
{
	/// <summary>
	/// The report of a model's problems.
	/// </summary>
	[Collection("Lib")]
	public class AnalyzeTests
	{
		[Fact]
		public void ReportTellsOfFaceCountsThatDoNotAddUpAFaceOnAMissingVertexAndABoneThatIsItsOwnParent()
		{
			// A model with no file: a triangle in one material, one bone in the root frame.
			var pmx = new Pmx();
			pmx.ModelInfo.ModelName = "m";
			pmx.ModelInfo.Comment = "c";
			// The positions come out (0,0,0), (1,1,0) and (2,0,0), because i % 2 gives a Y of 0,
			// 1, 0; each vertex is weighted wholly to bone 0.
			for (int i = 0; i < 3; i++)
			{
				var v = new PmxVertex { Position = new Vector3(i, i % 2, 0), Normal = new Vector3(0, 0, -1) };
				v.Weight[0].Bone = 0;
				v.Weight[0].Value = 1;
				pmx.VertexList.Add(v);
			}
			pmx.FaceList.AddRange(new[] { 0, 1, 2 });
			pmx.MaterialList.Add(new PmxMaterial { Name = "m", FaceCount = 3 });
			pmx.BoneList.Add(new PmxBone { Name = "センター" });
			pmx.RootNode.ElementList.Add(new PmxNode.NodeElement { ElementType = PmxNode.ElementType.Bone, Index = 0 });
			string report = PmxAnalyzeText.InfoText(pmx);
			// The model as built must give no failure mark, and the material's 3 indices count as
			// 1 face.
			Assert.DoesNotContain("×", report);
			Assert.Contains("材質の面総数 : 1 | ... ○ OK", report);

			// This makes 6 indices, or 2 faces, while the material still claims 3, so the totals
			// disagree; index 5 also lies past the three vertices.
			pmx.FaceList.AddRange(new[] { 0, 2, 5 });
			Assert.Contains("材質の面総数と面数が合致しません", PmxAnalyzeText.InfoText(pmx));
			// With FaceCount at 6 the totals agree again, so the asserts below see only the bad
			// index, the bone that is its own parent (expected in two counts) and the missing
			// expression frame.
			pmx.MaterialList[0].FaceCount = 6;
			pmx.BoneList[0].Parent = 0;
			pmx.ExpNode = null;
			report = PmxAnalyzeText.InfoText(pmx);
			Assert.Contains("不正参照頂点数 : 1 | ... × Bad!", report);
			Assert.Contains("不正面数 : 1 | ... × Bad!", report);
			Assert.Contains("循環参照 : 1 | ... × Bad!", report);
			Assert.Contains("親参照不正 : 1 | ... × Bad!", report);
			Assert.Contains("システム枠状況 : ... × Bad!", report);
		}

		[Fact]
		public void WindowReportsAModelOpenedFromPmdWithThePmdReport()
		{
			string pmdPath = Path.Combine(Path.GetTempPath(), "pmdeditor_analyze.pmd");
			string pmxPath = Path.ChangeExtension(pmdPath, ".pmx");
			ModelFileTests.MakePmd().ToFile(pmdPath);
			ModelFileTests.MakePmx(4).ToFile(pmxPath);
			// Start reads its arguments as a command line, program name first, as
			// MainFormTests.Start does.
			var pmd = MainFormTests.Start("PMDEditor.exe", pmdPath);
			var pmx = MainFormTests.Start("PMDEditor.exe", pmxPath);
			try
			{
				Assert.StartsWith("■全般", pmd.AnalyzeModel());
				Assert.StartsWith("■システム", pmx.AnalyzeModel());
			}
			finally
			{
				pmd.Close();
				pmx.Close();
				File.Delete(pmdPath);
				File.Delete(pmxPath);
			}
		}
	}
}
