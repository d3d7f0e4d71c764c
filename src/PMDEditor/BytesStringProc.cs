using System;
using System.Text;

namespace PMDEditor
{
	/// <summary>
	/// 固定長文字列 of the PMD layout: Shift_JIS text in a fixed-width byte field, ended by a NUL
	/// and padded.
	/// </summary>
	public static class BytesStringProc
	{
		static Encoding SJIS { get { return Encoding.GetEncoding("shift_jis"); } }

		/// <summary>
		/// Decodes the field up to its first NUL byte, or up to the first byte equal to term when
		/// term is not 0 (frame names end with '\n'). A field with neither is read whole.
		/// </summary>
		public static string GetString(byte[] bytes, int term)
		{
			int n = 0;
			while (n < bytes.Length && bytes[n] != 0 && (term == 0 || bytes[n] != term)) n++;
			return SJIS.GetString(bytes, 0, n);
		}

		/// <summary>
		/// Writes str into the field, then the byte term (0 at every call) and fills the rest with
		/// fill (0xFD, as MMD pads). Text longer than the field is cut at a whole character, so a
		/// name of exactly the field width has no terminator.
		/// </summary>
		public static void SetString(byte[] bytes, string str, int term, int fill)
		{
			var sjis = SJIS;
			string text = str ?? "";
			byte[] src = sjis.GetBytes(text);
			int k = text.Length;
			while (src.Length > bytes.Length)
				src = sjis.GetBytes(text.Substring(0, --k));
			Array.Copy(src, bytes, src.Length);
			for (int i = src.Length; i < bytes.Length; i++)
				bytes[i] = (byte)(i == src.Length ? term : fill);
		}
	}
}
