using System.IO;
using Xunit;

namespace PMDEditor.Tests
{
	/// <summary>
	/// The report of a model's problems (job J16).
	/// </summary>
	[Collection("Lib")]
	public class AnalyzeTests
	{
		[Fact]
		public void ReportTellsWhenTheMaterialsFaceCountsDoNotAddUpToTheFaces()
		{
			var pmx = new Pmx();
			pmx.FilePath = Path.Combine(Path.GetTempPath(), "analyze.pmx");
			for (int i = 0; i < 3; i++) pmx.VertexList.Add(new PmxVertex());
			pmx.FaceList.AddRange(new[] { 0, 1, 2 });
			pmx.MaterialList.Add(new PmxMaterial { Name = "m", FaceCount = 3 });
			Assert.Contains("材質の面総数 : 1 | ... ○ OK", PmxAnalyzeText.InfoText(pmx));

			pmx.FaceList.AddRange(new[] { 2, 1, 0 });
			Assert.Contains("材質の面総数と面数が合致しません", PmxAnalyzeText.InfoText(pmx));
		}
	}
}
