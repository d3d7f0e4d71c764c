using PEPlugin;
using PEPlugin.Pmd;
using PEPlugin.Pmx;

// Test data: a plugin DLL that the tests compile against PEPlugin.dll (PluginHostTests.PluginDll).
namespace TestPlugin
{
	public class Option : IPEPluginOption
	{
		public Option(bool bootup, bool registerMenu, string registerMenuText)
		{
			Bootup = bootup;
			RegisterMenu = registerMenu;
			RegisterMenuText = registerMenuText;
		}

		public bool Bootup { get; private set; }

		public bool RegisterMenu { get; private set; }

		public string RegisterMenuText { get; private set; }
	}

	/// <summary>
	/// From its menu item: renames the first bone and adds a vertex, through the PMX connector.
	/// </summary>
	public class RenameBone : IPEPlugin
	{
		public string Name { get { return "RenameBone"; } }

		public IPEPluginOption Option { get { return new Option(false, true, "ボーン改名"); } }

		public void Run(IPERunArgs args)
		{
			IPXPmxConnector connector = args.Host.Connector.Pmx;
			IPXPmx pmx = connector.GetCurrentPmx();
			pmx.Bone[0].Name = "改名";
			pmx.Vertex.Add(args.Host.Builder.Pmx.Vertex());
			connector.UpdatePmx(pmx, PmxUpdateObject.All, new int[] { -1 });
		}

		public void Dispose() { }
	}

	/// <summary>
	/// At start-up: adds "+" to the model's name, through the PMD connector.
	/// </summary>
	public class MarkName : IPEPlugin
	{
		public string Name { get { return "MarkName"; } }

		public IPEPluginOption Option { get { return new Option(true, false, ""); } }

		public void Run(IPERunArgs args)
		{
			IPEPmdConnector connector = args.Host.Connector.Pmd;
			IPEPmd pmd = connector.GetCurrentPmd();
			pmd.Header.ModelName += "+";
			connector.UpdatePmd(pmd, UpdateObject.ModelInfo, new int[] { -1 });
		}

		public void Dispose() { }
	}
}
