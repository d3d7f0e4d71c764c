using System;
using System.IO;
using System.Text;

using SlimDX;

namespace PMDEditor
{
	/// <summary>
	/// ストリーム入出力の補助: little-endian values, sized indices and length-prefixed text of the
	/// PMX layout. Every read throws EndOfStreamException when the stream ends early, so a file
	/// cut short fails instead of yielding zeros.
	/// </summary>
	public static class PmxStreamHelper
	{
		public static byte[] ReadBytes(Stream s, int count)
		{
			var buf = new byte[count];
			int n = 0;
			while (n < count)
			{
				int r = s.Read(buf, n, count - n);
				if (r <= 0) throw new EndOfStreamException();
				n += r;
			}
			return buf;
		}

		public static byte ReadByte(Stream s)
		{
			int b = s.ReadByte();
			if (b < 0) throw new EndOfStreamException();
			return (byte)b;
		}

		public static float ReadSingle(Stream s)
		{
			return BitConverter.ToSingle(ReadBytes(s, 4), 0);
		}

		public static void WriteSingle(Stream s, float value)
		{
			s.Write(BitConverter.GetBytes(value), 0, 4);
		}

		public static Vector2 ReadVector2(Stream s)
		{
			return V2_BytesConvert.FromBytes(ReadBytes(s, V2_BytesConvert.UnitBytes), 0);
		}

		public static Vector3 ReadVector3(Stream s)
		{
			return V3_BytesConvert.FromBytes(ReadBytes(s, V3_BytesConvert.UnitBytes), 0);
		}

		public static Vector4 ReadVector4(Stream s)
		{
			return V4_BytesConvert.FromBytes(ReadBytes(s, V4_BytesConvert.UnitBytes), 0);
		}

		/// <summary>
		/// Reads an index or count of 1, 2 or 4 bytes. With reverseEmptyBit the all-ones value
		/// means -1 (signed); without it 1 and 2 byte values are unsigned, as PMX vertex indices are.
		/// </summary>
		public static int ReadElement_Int32(Stream s, int bufSize, bool reverseEmptyBit)
		{
			switch (bufSize)
			{
				case 1:
					byte b = ReadByte(s);
					return reverseEmptyBit ? (int)(sbyte)b : b;
				case 2:
					byte[] b2 = ReadBytes(s, 2);
					return reverseEmptyBit ? (int)BitConverter.ToInt16(b2, 0) : BitConverter.ToUInt16(b2, 0);
				case 4:
					return BitConverter.ToInt32(ReadBytes(s, 4), 0);
			}
			throw new InvalidDataException("インデックスサイズが不正です");
		}

		/// <summary>
		/// Writes the low bufSize bytes of value. Signed and unsigned forms share these bytes, so
		/// reverseEmptyBit only matters when reading back.
		/// </summary>
		public static void WriteElement_Int32(Stream s, int value, int bufSize, bool reverseEmptyBit)
		{
			if (bufSize != 1 && bufSize != 2 && bufSize != 4)
				throw new ArgumentOutOfRangeException("bufSize");
			s.Write(BitConverter.GetBytes(value), 0, bufSize);
		}

		public static Encoding GetEncoding(PmxElementFormat f)
		{
			return f.StringEnc == PmxElementFormat.StringEncType.UTF8 ? Encoding.UTF8 : Encoding.Unicode;
		}

		/// <summary>
		/// Text as a 4-byte byte length followed by the bytes in the format's encoding.
		/// </summary>
		public static string ReadString(Stream s, PmxElementFormat f)
		{
			return ReadString(s, GetEncoding(f));
		}

		public static void WriteString(Stream s, string str, PmxElementFormat f)
		{
			WriteString(s, str, GetEncoding(f));
		}

		/// <summary>
		/// Text of the editor's own stream form (MMD_Pmd's Ex stream): always UTF-16.
		/// </summary>
		public static string ReadString_v1(Stream s)
		{
			return ReadString(s, Encoding.Unicode);
		}

		public static void WriteString_v1(Stream s, string str)
		{
			WriteString(s, str, Encoding.Unicode);
		}

		private static string ReadString(Stream s, Encoding enc)
		{
			int n = MMD_Pmd.ReadElementCountEx(s);
			return enc.GetString(ReadBytes(s, n));
		}

		private static void WriteString(Stream s, string str, Encoding enc)
		{
			// A null text is written as an empty one.
			byte[] buf = enc.GetBytes(str ?? "");
			s.Write(BitConverter.GetBytes(buf.Length), 0, 4);
			s.Write(buf, 0, buf.Length);
		}
	}
}
