/*
 * Round-trips MakePmd through PMX and back, then checks the model name, English comment and flag,
 * bones, IK, morphs, frame windows, faces, toon numbers and toon names.
 */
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
			// Both conversions run in a single step, and the result is compared with the starting
			// PMD.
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
	}
}
