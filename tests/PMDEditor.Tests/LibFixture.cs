using PMDEditor;
using Xunit;

namespace PMDEditor.Tests
{
	/// <summary>
	/// Unlocks the library once, as Program.Main does, before any test makes a library object.
	/// </summary>
	public class LibFixture
	{
		public LibFixture()
		{
			PMDEditorLibClass.Unlock(Program.LibKey);
		}
	}

	[CollectionDefinition("Lib")]
	public class LibCollection : ICollectionFixture<LibFixture>
	{
	}
}
