/*
 * Converts a PMX material to a tagged plain-text block and back. ToText(PmxMaterial) writes the
 * header line and then one line per MaterialType in enum order, each a bracketed tag followed by
 * its values. Numbers are printed with the invariant culture, so the comma separators stay
 * unambiguous. FromText first checks the header with IsMaterialText, then runs one regex per tag
 * over the trimmed text. It writes only the fields whose tag is found into the material passed in,
 * so absent tags leave that material's values as they were. ToCol3 and ToCol4 parse the
 * comma-separated color lists that both directions share.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using SlimDX;

namespace PMDEditor
{
    public static class PmxMaterialText
    {
        /// <summary>
        /// Tags that start each line. The header must open the text for IsMaterialText; the other
        /// tags are matched as literal text once ToMatchText escapes their brackets.
        /// </summary>
        public const string Header = "[PMX_MATERIAL_TEXT]";
        public const string Name = "[Name]";
        public const string NameE = "[NameE]";
        public const string Diffuse = "[Diffuse]";
        public const string Specular = "[Specular]";
        public const string Ambient = "[Ambient]";
        public const string Mode = "[Mode]";
        public const string Edge = "[Edge]";
        public const string Texture = "[Texture]";
        public const string Sphere = "[Sphere]";
        public const string Toon = "[Toon]";
        public const string Memo = "[Memo]";

        /// <summary>
        /// ToText
        /// </summary>
        public static string ToText(Color3 col)
        {
            // Writes red, green and blue as invariant-culture floats joined by commas; e.g. (1,
            // 0.5, 0) gives "1,0.5,0", which ToCol3 reads back.
            return string.Join(",", new string[]{ col.Red.ToString(CultureInfo.InvariantCulture), col.Green.ToString(CultureInfo.InvariantCulture), col.Blue.ToString(CultureInfo.InvariantCulture) });
        }
        /// <summary>
        /// Same layout with alpha appended as a fourth value, which ToCol4 reads into Alpha.
        /// </summary>
        public static string ToText(Color4 col)
        {
            return string.Join(",", new string[] { col.Red.ToString(CultureInfo.InvariantCulture), col.Green.ToString(CultureInfo.InvariantCulture), col.Blue.ToString(CultureInfo.InvariantCulture), col.Alpha.ToString(CultureInfo.InvariantCulture) });
        }
        /// <summary>
        /// Parses the first three comma-separated values into red, green and blue; any extra values
        /// are ignored.
        /// </summary>
        public static Color3 ToCol3(string s)
        {
            // Components start at 0 and keep that value when the input has too few fields.
            SlimDX.Color3 col = new Color3(0, 0, 0);
            string[] dataLists = s.Split(',');
            // A short list makes the index access throw, and the catch stops parsing there while
            // keeping what was already read; e.g. "1,0.5" gives (1, 0.5, 0). A field that is
            // present but not a number becomes 0, because TryParse writes 0 on failure.
            try
            {
                float.TryParse(dataLists[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out col.Red);
                float.TryParse(dataLists[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out col.Green);
                float.TryParse(dataLists[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out col.Blue);
            }
            catch { }
            return col;
        }
        /// <summary>
        /// Parses up to four values into red, green, blue and alpha, in that order. FromText also
        /// uses it for the specular line, where the fourth value is the power.
        /// </summary>
        public static Color4 ToCol4(string s)
        {
            // Starting values for any field missing from the input. As in ToCol3, a missing field
            // ends parsing through the caught exception, and an unparsable field becomes 0.
            SlimDX.Color4 col = new Color4(1f,0, 0, 0);
            string[] dataLists = s.Split(',');
            try
            {
                float.TryParse(dataLists[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out col.Red);
                float.TryParse(dataLists[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out col.Green);
                float.TryParse(dataLists[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out col.Blue);
                float.TryParse(dataLists[3], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out col.Alpha);
            }
            catch { }
            return col;
        }

        /// <summary>
        /// テキスト用に正規表現エスケープ
        /// </summary>
        public static string ToMatchText(string s)
        {
            // Escapes only square brackets, so a tag such as "[Name]" matches literally instead of
            // as a character class. The tag constants contain no other regex-special characters.
            return s.Replace("[", "\\[").Replace("]", "\\]");
        }

        /// <summary>
        /// Materialテキストかどうか判定
        /// </summary>
        public static bool IsMaterialText(string s)
        {
            // Case-insensitive match of the header at the start of the trimmed text. Anything may
            // follow the header, and whitespace or blank lines before it are accepted.
            Regex regex = new Regex("^" + ToMatchText(Header) + ".*", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            Match match = regex.Match(s.Trim());
            return match.Success;
        }

        /// <summary>
        /// 材質テキスト取得
        /// </summary>
        public static string ToText(PmxMaterial material,bool name=true)
        {
            // Each line ends with AppendLine's newline, which FromText's plain-value patterns use
            // as the end of a value.
            StringBuilder res = new StringBuilder();
			res.AppendLine(ToText(MaterialType.Header, material));
			// With name false the Name and NameE lines are left out, so running FromText on that
			// text keeps the target material's existing names.
			if( name ){
	            res.AppendLine(ToText(MaterialType.Name, material));
	            res.AppendLine(ToText(MaterialType.NameE, material));
			}
            res.AppendLine(ToText(MaterialType.Diffuse, material));
            res.AppendLine(ToText(MaterialType.Specular, material));
            res.AppendLine(ToText(MaterialType.Ambient, material));
            res.AppendLine(ToText(MaterialType.Mode, material));
            res.AppendLine(ToText(MaterialType.Edge, material));
            res.AppendLine(ToText(MaterialType.Texture, material));
            res.AppendLine(ToText(MaterialType.Sphere, material));
            res.AppendLine(ToText(MaterialType.Toon, material));
            res.AppendLine(ToText(MaterialType.Memo, material));
            return res.ToString();
        }

        /// <summary>
        /// Formats one line as the bracketed tag, one space, then the values. Texture, toon and
        /// memo are wrapped in double quotes, and sphere adds its mode number after the closing
        /// quote, e.g. [Sphere] "a.bmp",1.
        /// </summary>
        public static string ToText(MaterialType type, PmxMaterial m)
        {
            string s = "";
            switch (type)
            {
                case MaterialType.Header: s = Header; break;
                case MaterialType.Name: s = Name + " " + m.Name; break;
                case MaterialType.NameE: s = NameE + " " + m.NameE; break;
                case MaterialType.Diffuse: s = Diffuse + " " + ToText(m.Diffuse); break;
                // Specular color and Power share one line as four values. FromText reads them back
                // through ToCol4 and takes Power from the alpha slot.
                case MaterialType.Specular: s = Specular + " " + ToText(m.Specular) + "," + m.Power.ToString(CultureInfo.InvariantCulture); break;
                case MaterialType.Ambient: s = Ambient + " " + ToText(m.Ambient); break;
                case MaterialType.Mode:
                    // Four 0/1 values in the fixed order DrawBoth, Shadow, SelfShadowMap,
                    // SelfShadow; FromText reads them back by position.
                    string param=string.Join(",",new int[]{				
					m.GetFlag(PmxMaterial.MaterialFlags.DrawBoth)?1:0,
					m.GetFlag(PmxMaterial.MaterialFlags.Shadow)?1:0,
					m.GetFlag(PmxMaterial.MaterialFlags.SelfShadowMap)?1:0,
					m.GetFlag(PmxMaterial.MaterialFlags.SelfShadow)?1:0});
                    s = Mode + " " + param;
                    break;
                // The edge flag, the edge size and the four edge color values make six fields, the
                // exact count FromText requires before it reads any of them.
                case MaterialType.Edge: s = Edge + " " + (m.GetFlag(PmxMaterial.MaterialFlags.Edge) ? 1 : 0) + "," + m.EdgeSize.ToString(CultureInfo.InvariantCulture) +","+ ToText(m.EdgeColor); break;
                case MaterialType.Texture: s = Texture + " \"" + m.Tex + "\""; break;
                case MaterialType.Sphere: s = Sphere + " \"" + m.Sphere + "\"," + ((int)m.SphereMode).ToString(); break;
                case MaterialType.Toon: s = Toon + " \"" + m.Toon + "\""; break;
                case MaterialType.Memo: s = Memo + " \"" + m.Memo + "\""; break;
            }
            return s;
        }

        /// <summary>
        /// 材質解釈
        /// </summary>
        public static PmxMaterial FromText(PmxMaterial m, string s)
        {
            // Returns null when the header is missing. Otherwise the material passed in is updated
            // in place and returned.
            if (!IsMaterialText(s)) return null;

            // Each plain value runs from its tag, after optional whitespace, up to the first
            // newline, '[' or '$'. A following tag on the same line therefore ends the value.
            string name = ToMatchText(PmxMaterialText.Name) + "\\s*(?<name>[^\\n\\[$]+)";
            string nameE = ToMatchText(PmxMaterialText.NameE) + "\\s*(?<nameE>[^\\n\\[$]+)";
            string diffuse = ToMatchText(PmxMaterialText.Diffuse) + "\\s*(?<dif>[^\\n\\[$]+)";
            string specular = ToMatchText(PmxMaterialText.Specular) + "\\s*(?<spe>[^\\n\\[$]+)";
            string ambient = ToMatchText(PmxMaterialText.Ambient) + "\\s*(?<amb>[^\\n\\[$]+)";
            string mode = ToMatchText(PmxMaterialText.Mode) + "\\s*(?<mode>[^\\n\\[$]+)";
            string edge = ToMatchText(PmxMaterialText.Edge) + "\\s*(?<edge>[^\\n\\[$]+)";
            // Quoted values start after the opening quote and end before the next double quote, so
            // the captured text never contains a quote.
            string texture = ToMatchText(PmxMaterialText.Texture) + "\\s*\"(?<tex>[^\"]*)";
            // Sphere uses the plain-value form after the opening quote, so its capture includes
            // the closing quote, the comma and the mode. For [Sphere] "a.bmp",1 it captures
            // a.bmp",1, which is split below.
            string sphere = ToMatchText(PmxMaterialText.Sphere) + "\\s*\"(?<sph>[^\n\\[$]+)";
            string toon = ToMatchText(PmxMaterialText.Toon) + "\\s*\"(?<toon>[^\"]*)";
            string memo = ToMatchText(PmxMaterialText.Memo) + "\\s*\"(?<memo>[^\"]*)";

            // IgnoreCase lets tags match in any letter case.
            RegexOptions op = RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled;

            Regex regex = new Regex(name,op);
            // Every pattern is searched over the whole trimmed text, so only the first occurrence
            // of each tag is used and the order of tags in the text does not matter.
            Match match = regex.Match(s.Trim());
            if (match.Groups["name"].Success)
            {
                try
                {
                    m.Name = match.Groups["name"].Value.Trim();
                }
                catch { }
            }

            regex = new Regex(nameE, op);
            match = regex.Match(s.Trim());
            if (match.Groups["nameE"].Success)
            {
                try
                {
                    m.NameE = match.Groups["nameE"].Value.Trim();
                }
                catch{ }
            }
    
            regex = new Regex(diffuse, op);
            match = regex.Match(s.Trim());
            // Diffuse is read with ToCol4, matching the four values ToText writes for it.
            if (match.Groups["dif"].Success) m.Diffuse =ToCol4( match.Groups["dif"].Value.Trim());

            regex = new Regex(specular, op);
            match = regex.Match(s.Trim());
            if (match.Groups["spe"].Success) 
            {
                // Example: "0.8,0.8,0.8,5" gives specular (0.8, 0.8, 0.8) and Power 5.
                SlimDX.Color4 col4 = ToCol4(match.Groups["spe"].Value.Trim());
                m.Specular = col4.ToColor3();
                m.Power = col4.Alpha;
            }
            regex = new Regex(ambient, op);
            match = regex.Match(s.Trim());
            if (match.Groups["amb"].Success) m.Ambient = ToCol3(match.Groups["amb"].Value.Trim());

            regex = new Regex(mode, op);
            match = regex.Match(s.Trim());
            if (match.Groups["mode"].Success)
            {
                // The raw capture can end with a carriage return from the line break. Each field
                // is trimmed before comparison, so a trailing carriage return does not stop a "1"
                // from counting.
                string[] dataLists = match.Groups["mode"].Value.Split(',');
                // Any count other than four leaves all four flags unchanged. A field sets its flag
                // only when it is exactly "1"; any other value clears it.
                if (dataLists.Length == 4)
                {
					m.SetFlag(PmxMaterial.MaterialFlags.DrawBoth,dataLists[0].Trim()=="1");
					m.SetFlag(PmxMaterial.MaterialFlags.Shadow,dataLists[1].Trim()=="1");
					m.SetFlag(PmxMaterial.MaterialFlags.SelfShadowMap,dataLists[2].Trim()=="1");
					m.SetFlag(PmxMaterial.MaterialFlags.SelfShadow,dataLists[3].Trim()=="1");
                }
            }
            regex = new Regex(edge, op);
            match = regex.Match(s.Trim());
            if (match.Groups["edge"].Success)
            {
                string[] dataLists = match.Groups["edge"].Value.Trim().Split(',');
                // Exactly six fields are needed; otherwise the edge flag, size and color all stay
                // unchanged. A non-numeric field sets its value to 0 through TryParse.
                if (dataLists.Length == 6)
                {
					m.SetFlag(PmxMaterial.MaterialFlags.Edge,dataLists[0].Trim()=="1");
					float.TryParse(dataLists[1].Trim(),NumberStyles.Float | NumberStyles.AllowThousands,CultureInfo.InvariantCulture,out m.EdgeSize);
					float.TryParse(dataLists[2].Trim(),NumberStyles.Float | NumberStyles.AllowThousands,CultureInfo.InvariantCulture,out m.EdgeColor.Red);
					float.TryParse(dataLists[3].Trim(),NumberStyles.Float | NumberStyles.AllowThousands,CultureInfo.InvariantCulture,out m.EdgeColor.Green);
					float.TryParse(dataLists[4].Trim(),NumberStyles.Float | NumberStyles.AllowThousands,CultureInfo.InvariantCulture,out m.EdgeColor.Blue);
					float.TryParse(dataLists[5].Trim(),NumberStyles.Float | NumberStyles.AllowThousands,CultureInfo.InvariantCulture,out m.EdgeColor.Alpha);
                }
            }
            regex = new Regex(texture, op);
            match = regex.Match(s.Trim());
            if (match.Groups["tex"].Success) m.Tex = match.Groups["tex"].Value.Trim();
            regex = new Regex(sphere, op);
            match = regex.Match(s.Trim());
            if (match.Groups["sph"].Success)
            {
                string sphStr = match.Groups["sph"].Value.Trim();
                // The last comma separates the path from the mode, so commas inside the path are
                // kept.
                int c=sphStr.LastIndexOf(',');
                if (c >=0)
                {
                    // The c-1 also drops the closing quote just before the comma. In a.bmp",1 the
                    // comma is at 6, and Substring(0, 5) gives a.bmp. With no comma, neither the
                    // path nor the mode changes.
                    m.Sphere = sphStr.Substring(0,c-1);
                    int sm = 0;
					// Mode text that is not an integer leaves sm at 0, which is then cast to
					// SphereModeType.
					int.TryParse(sphStr.Substring(c + 1, sphStr.Length - c - 1).Trim(), out sm);
                    m.SphereMode = (PmxMaterial.SphereModeType)sm;
                }
            }
            regex = new Regex(toon, op);
            match = regex.Match(s.Trim());
            if (match.Groups["toon"].Success) m.Toon = match.Groups["toon"].Value.Trim();
            regex = new Regex(memo, op);
            match = regex.Match(s.Trim());
            // Memo is not trimmed, unlike the other values, so its spaces and line breaks are kept
            // up to the next quote.
            if (match.Groups["memo"].Success) m.Memo = match.Groups["memo"].Value;

            return m;
        }
		
		/// <summary>
		/// Selects which line ToText(MaterialType, PmxMaterial) produces. The declared order
		/// matches the order of lines in the full text.
		/// </summary>
		public enum MaterialType { Header, Name, NameE, Diffuse, Specular, Ambient, Mode, Edge, Texture, Sphere, Toon, Memo }
    }

}
