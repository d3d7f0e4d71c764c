// Stand-in for the library that drops a file onto another program's window (PMDEditor's
// PmdProc.DropFileToProcess hands the model file to a running MikuMikuDance this way). It does
// nothing: no window gets a file. The value the constructor gets is taken and not checked.
namespace DropLib
{
	public class FileDrop
	{
		public FileDrop(int flag) { }

		public void Drop(int hwnd, string path) { }
	}
}
