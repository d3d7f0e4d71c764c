using CommonManager;
using Xunit;

namespace PMDEditor.Tests
{
	[Collection("Lib")]
	public class UndoManagerTests
	{
		class Buf : IUndoBuffer
		{
			public object Item { get; set; }
			public IUndoBuffer Next { get; set; }
			public IUndoBuffer GetRedoBuffer() { return new Buf { Item = "redo of " + Item }; }
		}

		[Fact]
		public void UndoMovesAStepToRedoAndANewStepClearsRedo()
		{
			var m = new UndoManager<Buf>();
			m.SetUndo(new Buf { Item = "a" });
			m.SetUndo(new Buf { Item = "b" });
			string undone = null;
			m.AfterUndo += (s, e) => undone = (string)e.Undo.Item;
			m.Undo();
			Assert.Equal("b", undone);
			Assert.Equal(1, m.UndoCount);
			Assert.Equal(1, m.RedoCount);
			m.Redo();
			Assert.Equal(2, m.UndoCount);
			Assert.Equal(0, m.RedoCount);
			m.Undo();
			m.SetUndo(new Buf { Item = "c" });
			Assert.Equal(0, m.RedoCount);
		}

		[Fact]
		public void AGroupedStepOfTwoBuffersGivesARedoOfBoth()
		{
			var m = new UndoManager<Buf>();
			m.SetUndo(new Buf { Item = "a" });
			m.SetUndo(new Buf { Item = "b" }, true);
			var redone = new System.Collections.Generic.List<string>();
			m.AfterUndo += (s, e) => { for (var r = e.Redo; r != null; r = r.Next) redone.Add((string)((Buf)r).Item); };
			m.Undo();
			Assert.Equal(new[] { "redo of a", "redo of b" }, redone);
		}

		[Fact]
		public void StepsPastTheLimitAreCutDownToTheNewest()
		{
			var m = new UndoManager<Buf> { MaxUndoSize = 4, CutDownSize = 2 };
			for (int i = 0; i < 5; i++)
				m.SetUndo(new Buf { Item = i.ToString() });
			Assert.Equal(3, m.UndoCount);
			var seen = new System.Collections.Generic.List<string>();
			m.AfterUndo += (s, e) => seen.Add((string)e.Undo.Item);
			m.Undo(); m.Undo(); m.Undo();
			Assert.Equal(new[] { "4", "3", "2" }, seen);
		}
	}
}
