using System;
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

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm());
		}
	}
}
