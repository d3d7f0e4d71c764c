// Stand-in for SlimDX: an RGB colour of three floats (fields Red Green Blue).
using System.Runtime.InteropServices;

namespace SlimDX
{
	[StructLayout(LayoutKind.Sequential)]
	public struct Color3
	{
		public float Red;
		public float Green;
		public float Blue;

		public Color3(float red, float green, float blue)
		{
			Red = red;
			Green = green;
			Blue = blue;
		}
	}
}
