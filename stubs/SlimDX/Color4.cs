// Stand-in for SlimDX: an RGBA colour of four floats (fields Red Green Blue Alpha, in that order in
// memory as Direct3D's colour value); the four-value constructor takes alpha first.
using System.Runtime.InteropServices;

namespace SlimDX
{
	[StructLayout(LayoutKind.Sequential)]
	public struct Color4
	{
		public float Red;
		public float Green;
		public float Blue;
		public float Alpha;

		public Color4(float alpha, float red, float green, float blue)
		{
			Alpha = alpha;
			Red = red;
			Green = green;
			Blue = blue;
		}

		public Color4(float red, float green, float blue)
			: this(1f, red, green, blue)
		{
		}

		public Color4(Color3 color)
			: this(1f, color.Red, color.Green, color.Blue)
		{
		}

		public Color4(System.Drawing.Color color)
			: this(color.A / 255f, color.R / 255f, color.G / 255f, color.B / 255f)
		{
		}

		public Color3 ToColor3()
		{
			return new Color3(Red, Green, Blue);
		}

		public Vector4 ToVector4()
		{
			return new Vector4(Red, Green, Blue, Alpha);
		}

		public static implicit operator Color4(System.Drawing.Color color)
		{
			return new Color4(color);
		}
	}
}
