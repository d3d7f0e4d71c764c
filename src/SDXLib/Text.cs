/*
 * Draws strings on a Direct3D 9 device with a SlimDX font built from a System.Drawing font, and
 * remembers the device, family name and point size it was built from. CreateFont disposes any
 * previous font before building a new one. DrawText writes at the stored X and Y or at given
 * coordinates, passes the Sprite field, and does nothing while disabled or without a device and
 * font. Dispose releases both font and sprite.
 */
using System;
using System.Drawing;
using SlimDX;
using SlimDX.Direct3D9;

namespace SDXLib
{
    /// <summary>
    /// DirectXでフォントを表示するサンプル
    /// </summary>
    /// <remarks>
    /// Fontクラスで表示させる
    /// </remarks>
    public class Text : IDisposable
    {
        public Device m_d3d;
        public SlimDX.Direct3D9.Font Font;
        public Sprite Sprite;
        public int X;
        public int Y;
        
        public string m_fontName;
        public int m_size;

        public string FontName
        {
            get { return m_fontName; }
            // Setting FontName or Size rebuilds the font on the stored device and keeps the other
            // setting.
            set { CreateFont(m_d3d, value, m_size); }
        }
        public int Size
        {
            get { return m_size; }
            set { CreateFont(m_d3d, m_fontName, value); }
        }
        public string DefaultFont { get { return "ＭＳ ゴシック"; } }
        public int DefaultSize { get { return 12; } }

        public Color Color = Color.Black;
        public bool Enable = true;

        //====================================================================

        public Text(Device d3d)
        {
            CreateFont(d3d, DefaultFont, DefaultSize);
        }
        public Text(Device d3d, string fontName, int fontSize)
        {
            CreateFont(d3d, fontName, fontSize);
        }

        public Text(Device d3d, System.Drawing.Font f)
        {
            CreateFont(d3d, f);
        }

        public void CreateFont(Device d3d, System.Drawing.Font f)
        {
            // Disposing first keeps at most one native font alive per instance.
            if (Font != null) { Font.Dispose(); Font = null; }

            Font = new SlimDX.Direct3D9.Font(d3d, f);
            m_d3d = d3d;
            // m_size takes the point size of f, matching the size given to the string overload.
            m_size = (int)Math.Round(f.SizeInPoints);
            m_fontName = f.FontFamily.Name;
        }
        public void CreateFont(Device d3d, string fontName, int fontSize)
        {
            // System.Drawing.Font reads fontSize as points, so DefaultSize gives a 12-point font.
            System.Drawing.Font f = new System.Drawing.Font(fontName, fontSize);
            CreateFont(d3d, f);
        }

        //====================================================================

        public void DrawText(string text) { DrawText(text, X, Y, Color); }
        public void DrawText(string text, int x, int y) { DrawText(text, x, y, Color); }
        public void DrawText(string text, int x, int y, Color color)
        {
            // Drawing is skipped while Enable is false or before a font exists, and the color is
            // converted to a Color4 on each call.
            if (!Enable || m_d3d == null || Font == null) return;
            Font.DrawString(Sprite, text, x, y, new Color4(color));
        }

        public void DrawText(string text, Rectangle rect, DrawTextFormat format, Color color)
        {
            if (!Enable || m_d3d == null || Font == null) return;
            Font.DrawString(Sprite, text, rect, format, new Color4(color));
        }

        //====================================================================

        public void Dispose()
        {
            // Exceptions from releasing either object are ignored, and the fields are set to null
            // so a second Dispose does nothing.
            try
            {
                if (Font != null) { Font.Dispose(); Font = null; }
                if (Sprite != null) { Sprite.Dispose(); Sprite = null; }
            }
            catch (Exception)
            {
            }
        }
    }
}
