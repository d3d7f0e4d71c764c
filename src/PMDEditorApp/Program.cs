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
			Application.Run(CreateMainForm());
		}

		/// <summary>
		/// What the start reads: the boot switches and the files named (_data\_boot.txt and the
		/// command line), the IK angle limits and the toon folder; then the main window.
		/// </summary>
		public static MainForm CreateMainForm()
		{
			string bootPmdFile = "", bootVmdFile = "";
			DeviceInitializeParameter boot = CheckBootParameter.GetBootParameter(ref bootPmdFile, ref bootVmdFile);
			PmxIKAngleLimit.LoadFromFile(CommonDataPath.IKLimitPath);
			return new MainForm(boot, bootPmdFile, bootVmdFile, CheckBootParameter.GetToonPath());
		}
	}
}
