using System;
using System.IO;
using System.Windows.Forms;

namespace PMDEditor
{
	public static class Program
	{
		public const string LibKey = "UnlockPMDEditorLibClass_d129670c-dfa0-42c6-9c87-175204440d8b";

		[STAThread]
		static void Main()
		{
			// The library's own handshake: no library object is made before this.
			PMDEditorLibClass.Unlock(LibKey);

			// CheckBootParameter.GetBootParameter finds the model named on the command line, but it
			// does not compile yet (it needs the Direct3D stand-in); until then the same rule is
			// applied here: the last argument ending in .pmd or .pmx.
			string bootPmdFile = "";
			foreach (string a in Environment.GetCommandLineArgs())
			{
				string ext = Path.GetExtension(a.Trim()).ToLower();
				if (ext == ".pmd" || ext == ".pmx")
					bootPmdFile = a.Trim();
			}

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm(bootPmdFile));
		}
	}
}
