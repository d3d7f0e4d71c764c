using System.IO;
using System.Linq;
using Xunit;

namespace PMDEditor.Tests
{
	public partial class ModelFileTests
	{
		[Fact]
		public void PmdConvertsToPmxAndBackKeepingNamesBonesMorphsAndFaces()
		{
			var pmd = MakePmd();
			var back = PmxConvert.PmxToPmd(PmxConvert.PmdToPmx(pmd));

			Assert.Equal(pmd.Header.ModelName, back.Header.ModelName);
			Assert.Equal(pmd.Header.CommentE, back.Header.CommentE);
			Assert.True(back.EnglishFlag);
			AssertSameFields(pmd.BoneList, back.BoneList, "bones");
			AssertSameFields(pmd.IKList, back.IKList, "ik");
			AssertSameFields(pmd.SkinList, back.SkinList, "morphs");
			AssertSameFields(pmd.FrameWindow, back.FrameWindow, "frames");
			Assert.Equal(pmd.FaceList, back.FaceList);
			Assert.Equal(pmd.MaterialList.Select(m => m.ToonNo), back.MaterialList.Select(m => m.ToonNo));
			Assert.Equal(pmd.ToonNames.Select(t => t.Name), back.ToonNames.Select(t => t.Name));
		}

		[Fact]
		public void StartOpensThePmdNamedOnItsCommandLineConvertedToPmx()
		{
			string path = Path.Combine(Path.GetTempPath(), "pmdeditor_boot.pmd");
			var pmd = MakePmd();
			pmd.ToFile(path);
			using (var form = new MainForm(path))
			{
				Assert.Equal(pmd.Header.ModelName, form.Pmx.ModelInfo.ModelName);
				Assert.Equal(path, form.Pmx.FilePath);
				Assert.Equal(pmd.VertexList.Count, form.Pmx.VertexList.Count);
				Assert.Equal(pmd.BoneList.Select(b => b.Name), form.Pmx.BoneList.Take(pmd.BoneList.Count).Select(b => b.Name));
			}
			File.Delete(path);
		}
	}
}
