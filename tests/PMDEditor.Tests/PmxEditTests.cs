using Xunit;

namespace PMDEditor.Tests
{
	/// <summary>
	/// Edits through PmxEdit with undo (jobs J7, J13).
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

			PmxEdit.SwapBody(pmx, 0, 1, undo);
			Assert.Equal("B", pmx.BodyList[0].Name);
			Assert.Equal(1, pmx.JointList[0].BodyA);

			undo.Undo();
			Assert.Equal("A", pmx.BodyList[0].Name);
			Assert.Equal(0, pmx.JointList[0].BodyA);
			Assert.Equal(1, pmx.JointList[0].BodyB);
		}
	}
}
