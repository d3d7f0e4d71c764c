// Stand-in for SlimDX (Direct3D 9): text drawing with a font; nothing is drawn.
using System.Drawing;

namespace SlimDX.Direct3D9
{
	public class Font : ComObject
	{
		public Font(Device device, System.Drawing.Font font)
		{
		}

		public void DrawString(Sprite sprite, string text, int x, int y, Color4 color)
		{
		}

		public void DrawString(Sprite sprite, string text, Rectangle rectangle, DrawTextFormat format, Color4 color)
		{
		}
	}

	public class Sprite : ComObject
	{
	}
}
