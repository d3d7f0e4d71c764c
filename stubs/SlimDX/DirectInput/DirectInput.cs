// Stand-in for SlimDX: the DirectInput namespace, which the editor names in a using directive
// but does not use.
namespace SlimDX.DirectInput
{
	static class NamespaceMarker
	{
	}
}
