/*
 * Reads and writes a whole VMD motion as one byte array. The array holds a fixed-width header and
 * model name, then five lists in a fixed order: bone, morph, camera, light and self-shadow keys.
 * Each list is a 4-byte count followed by records that size themselves through IBytesConvert.
 * FromBytes walks the same order as ToBytes, and ByteCount adds up the same pieces.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PMDEditor
{
    /// <summary>VMD モーションファイル。</summary>
    public class Vmd : IBytesConvert
    {
        /// <summary>VMD識別子。</summary>
        public const string Key = "Vocaloid Motion Data 0002";
        /// <summary>識別子のバイト数。固定</summary>
        public const int KeyBytes = 30;
        /// <summary>モデル名のバイト数。固定</summary>
        public const int ModelNameBytes = 20;

        /// <summary>モデル名</summary>
        public string ModelName;
        /// <summary>ボーンキー</summary>
        public List<VmdMotion> MotionList;
        /// <summary>表情キー</summary>
        public List<VmdSkin> SkinList;
        /// <summary>カメラキー</summary>
        public List<VmdCamera> CameraList;
        /// <summary>照明キー</summary>
        public List<VmdLight> LightList;
        /// <summary>セルフシャドウキー</summary>
        public List<VmdSelfShadow> SelfShadowList;

        /// <summary>コンストラクタ。</summary>
        public Vmd()
        {
            this.ModelName = "";
            this.MotionList = new List<VmdMotion>();
            this.SkinList = new List<VmdSkin>();
            this.CameraList = new List<VmdCamera>();
            this.LightList = new List<VmdLight>();
            this.SelfShadowList = new List<VmdSelfShadow>();
        }

        public void FromFile(string path)
        {
            // The whole file is read into memory and parsed from offset 0.
            this.FromBytes(File.ReadAllBytes(path), 0);
        }

        #region IBytesConvert メンバ

        /// <summary>
        /// Header and model name, then each list as a 4-byte count followed by its records.
        /// </summary>
        public int ByteCount
        {
            get
            {
                // Each list adds 4 bytes for its count even when it is empty. An empty Vmd is
                // therefore 30 + 20 + 5 × 4 = 70 bytes, and a saved file always carries all five
                // counts.
                return KeyBytes + ModelNameBytes
                    + ListByteCount(this.MotionList) + ListByteCount(this.SkinList) + ListByteCount(this.CameraList)
                    + ListByteCount(this.LightList) + ListByteCount(this.SelfShadowList);
            }
        }

        public byte[] ToBytes()
        {
            // ByteCount only sets the starting capacity. The result's length comes from the bytes
            // the records actually write.
            List<byte> byteList = new List<byte>(this.ByteCount);

            byteList.AddRange(GetBytes(Key, KeyBytes));
            byteList.AddRange(GetBytes(this.ModelName, ModelNameBytes));

            AddList(byteList, this.MotionList);
            AddList(byteList, this.SkinList);
            AddList(byteList, this.CameraList);
            AddList(byteList, this.LightList);
            AddList(byteList, this.SelfShadowList);

            return byteList.ToArray();
        }

        public void FromBytes(byte[] bytes, int startIndex)
        {
            int index = startIndex;

            // The 30-byte field is decoded and compared as text. A mismatch throws before any list
            // is touched.
            if (GetString(bytes, index, KeyBytes) != Key)
                throw new Exception("VMDファイルではありません");
            index += KeyBytes;
            this.ModelName = GetString(bytes, index, ModelNameBytes);
            index += ModelNameBytes;

            // Older files end after the bone, morph or camera keys; the lists that follow stay
            // empty.
            index = ReadList(bytes, index, this.MotionList);
            index = ReadList(bytes, index, this.SkinList);
            index = ReadList(bytes, index, this.CameraList);
            index = ReadList(bytes, index, this.LightList);
            index = ReadList(bytes, index, this.SelfShadowList);
        }

        #endregion

        /// <summary>Shift_JIS text of the fixed-width field at index.</summary>
        public static string GetString(byte[] bytes, int index, int size)
        {
            byte[] field = new byte[size];
            // The field is copied out so decoding sees exactly size bytes. Array.Copy throws when
            // the field runs past the end of the array.
            Array.Copy(bytes, index, field, 0, size);
            return BytesStringProc.GetString(field, 0);
        }

        /// <summary>The text as a fixed-width Shift_JIS field, ended and padded with 0.</summary>
        public static byte[] GetBytes(string str, int size)
        {
            byte[] field = new byte[size];
            BytesStringProc.SetString(field, str, 0, 0);
            return field;
        }

        static int ListByteCount<T>(List<T> list) where T : IBytesConvert
        {
            // The 4 bytes counted first are the list's count field.
            int res = sizeof(int);
            for (int i = 0; i < list.Count; i++)
                res += list[i].ByteCount;
            return res;
        }

        static void AddList<T>(List<byte> byteList, List<T> list) where T : IBytesConvert
        {
            byteList.AddRange(BitConverter.GetBytes(list.Count));
            for (int i = 0; i < list.Count; i++)
                byteList.AddRange(list[i].ToBytes());
        }

        static int ReadList<T>(byte[] bytes, int index, List<T> list) where T : IBytesConvert, new()
        {
            // The list is cleared first, so a section missing from the end of the data leaves it
            // empty rather than keeping old keys.
            list.Clear();
            // Only the start of the count is checked. With 1 to 3 bytes left, BitConverter.ToInt32
            // throws.
            if (index >= bytes.Length)
                return index;
            // The count is read signed, so zero or a negative count adds no records.
            int n = BitConverter.ToInt32(bytes, index);
            index += sizeof(int);
            for (int i = 0; i < n; i++)
            {
                T v = new T();
                v.FromBytes(bytes, index);
                // The index advances by the record's own ByteCount after reading. Each record
                // type's ByteCount must therefore equal what its FromBytes consumes; for a camera
                // key that is the fixed 61.
                index += v.ByteCount;
                list.Add(v);
            }
            return index;
        }
    }
}
