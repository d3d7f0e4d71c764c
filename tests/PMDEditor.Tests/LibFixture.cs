using System.IO;
using PMDEditor;
using Xunit;

namespace PMDEditor.Tests
{
	/// <summary>
	/// Unlocks the library once, as Program.Main does, before any test makes a library object.
	/// The window finds plugins in an empty folder: the test runner's folder has no _plugin.
	/// </summary>
	public class LibFixture
	{
		public LibFixture()
		{
			PMDEditorLibClass.Unlock(Program.LibKey);
			CommonDataPath.PluginFolder = Path.Combine(Path.GetTempPath(), "pmdeditor_no_plugins");
			Directory.CreateDirectory(CommonDataPath.PluginFolder);
		}
	}

	[CollectionDefinition("Lib")]
	public class LibCollection : ICollectionFixture<LibFixture>
	{
	}
}
