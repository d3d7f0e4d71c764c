/*
 * Holds a material's colours, toon number, edge flag, face vertex count and texture and sphere
 * file names, and reads and writes them in two encodings. The byte record carries no name and
 * packs texture and sphere into one 20-byte field joined by "*". GetTextureText builds that joined
 * text, and GetMultiTexture splits it again, using the extension to tell a .sph (Mul) or .spa
 * (Add) sphere from a plain texture. The stream form keeps the name, texture and sphere as
 * separate strings and stores shininess as the W of the specular vector. TestTranslatedTextureName
 * pushes the names through the 20-byte field to check whether they come back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using PEPlugin.Pmd;
using PEPlugin.SDX;
using SlimDX;
using PMDEditor.Base;

namespace PMDEditor
{
    //マテリアル情報
    public class PMD_Material : IBytesConvert, IPmxStreamIO, ICloneable, INXName
    {
        /// <summary>
        /// These extensions are compared against a lower-cased extension, so they must stay lower
        /// case to match anything.
        /// </summary>
        public static string SphereExt = ".sph";
        public static string SphereAddExt = ".spa";
        /// <summary>
        /// Joins texture and sphere in one field. Split uses only its first character, while
        /// Contains tests the whole string.
        /// </summary>
        public static string TextureSeparate = "*";

        /// <summary>
        /// These numeric values are written as one byte in the stream form and read back by casting
        /// that byte.
        /// </summary>
        public enum SphereModeType
        {
            None = 0,
            Mul = 1,
            Add = 2,
        }

        #region Const var

        /// <summary>
        /// Width of the combined texture and sphere field in the byte record.
        /// </summary>
        public const int TextureNameBytes = 20;

        #endregion

        //フィールド
        public Color4 Diffuse;
        public float Shininess;
        public Color3 Specular;
        public Color3 Ambient;
        public int ToonNo;
        public bool Edge;
        /// <summary>
        /// Stored unsigned; both encodings write it as four raw bytes.
        /// </summary>
        public uint FaceVertexCount;
        public string TextureFileName = "";
        public string SphereFileName = "";
        public SphereModeType SphereMode;
        public string acs;
        public string Name { get { return acs; } set { acs = value; } }

        /// <summary>
        /// テクスチャ繋ぎ文字列をテクスチャとスフィアに分離する
        /// </summary>
        public static SphereModeType GetMultiTexture(string path, ref string tex, ref string sphere)
        {
            // Without a separator the whole path is one piece. Resetting tex and sphere first
            // means no earlier value survives the call.
            string[] texList = { path };
            SphereModeType retSphereMode = SphereModeType.None;
            tex = "";
            sphere = "";

            if (path.Contains(TextureSeparate))
                texList = path.Split(TextureSeparate[0]);

            int cnt = texList.Length;
            for (int i = 0; i < cnt; i++)
            {
                string texName = texList[i];
                // Each piece is classed by its extension, and a later piece of the same kind
                // overrides an earlier one. For example, "a.bmp*b.spa" gives tex "a.bmp" and
                // sphere "b.spa" and returns Add.
                SphereModeType spMode = GetSphereMode(texName);
                if (spMode != SphereModeType.None)
                {
                    sphere = texName;
                    retSphereMode = spMode;
                }
                else
                {
                    tex = texName;
                }
            }
            return retSphereMode;
        }

        public static SphereModeType GetSphereMode(string path)
        {
            SphereModeType spMode = SphereModeType.None;
            if (string.IsNullOrEmpty(path)) return spMode;

            // Lower-casing makes "x.SPH" count as Mul; any extension other than the two known ones
            // gives None.
            string ex = Path.GetExtension(path).ToLower();
            if (ex == SphereExt)
                spMode = SphereModeType.Mul;
            else if (ex == SphereAddExt)
                spMode = SphereModeType.Add;

            return spMode;
        }

        public string GetTextureText()
        {
            string tex = "";
            // When both names are present they are joined as "tex*sphere"; otherwise the result is
            // the one non-empty name, or empty. This version compares with "", while the static
            // overload also treats null as empty.
            if (this.TextureFileName != "" && this.SphereFileName != "")
                tex = this.TextureFileName + TextureSeparate + this.SphereFileName;
            else if (this.TextureFileName != "")
                tex = this.TextureFileName;
            else if (this.SphereFileName != "")
                tex = this.SphereFileName;
            return tex;
        }
        public static string GetTextureText(string tex, string sphere)
        {
            string text = "";
            if (!string.IsNullOrEmpty(tex) && !string.IsNullOrEmpty(sphere))
                text = tex + TextureSeparate + sphere;
            else if (!string.IsNullOrEmpty(tex))
                text = tex;
            else if (!string.IsNullOrEmpty(sphere))
                text = sphere;
            return text;
        }

        public byte[] GetTextureBytes()
        {
            var buf = new byte[TextureNameBytes];
            // The buffer length is fixed at 20 bytes whatever the length of the joined text.
            BytesStringProc.SetString(buf, GetTextureText(), 0, 253);
            return buf;
        }
        public bool TestTranslatedTextureName()
        {
            string tex = ""; string sphere = "";
            // Encodes the current names, decodes and splits them again, and returns true only when
            // both come back equal to TextureFileName and SphereFileName.
            var buf = GetTextureBytes();
            var st = PMD_Material.GetMultiTexture(BytesStringProc.GetString(buf, 0), ref tex, ref sphere);
            return (this.TextureFileName == tex) && (this.SphereFileName == sphere);
        }
        public static bool TestTranslatedTextureName(string tex, string sph)
        {
            // Runs the same round trip for a pair of names that is not yet stored in a material.
            var buf = new byte[TextureNameBytes];
            BytesStringProc.SetString(buf, GetTextureText(tex, sph), 0, 253);
            string tex2 = ""; string sphere2 = "";
            var st = PMD_Material.GetMultiTexture(BytesStringProc.GetString(buf, 0), ref tex2, ref sphere2);
            return (tex == tex2) && (sph == sphere2);
        }


        //コンストラクタ
        public PMD_Material()
        {
            // Name starts empty; TextureFileName and SphereFileName already start empty through
            // their initializers.
            this.Name = "";
        }
        public PMD_Material(PMD_Material material)
            : this()
        {
            // Copies every field. Color4 and Color3 are structs and strings are immutable, so
            // later changes to either object do not show in the other.
            this.Name = material.Name;
            this.Diffuse = material.Diffuse;
            this.Specular = material.Specular;
            this.Ambient = material.Ambient;
            this.Shininess = material.Shininess;
            this.ToonNo = material.ToonNo;
            this.Edge = material.Edge;
            this.FaceVertexCount = material.FaceVertexCount;
            this.TextureFileName = material.TextureFileName;
            this.SphereFileName = material.SphereFileName;
            this.SphereMode = material.SphereMode;
        }

        //定数

        public static readonly int UnitBytes
            = V4_BytesConvert.UnitBytes + 4
            + V3_BytesConvert.UnitBytes + V3_BytesConvert.UnitBytes
            + 2 + 4 + TextureNameBytes;

        //メソッド
        
        public int ByteCount { get { return UnitBytes; } }

        /// <summary>
        /// Layout: diffuse vector, 4-byte shininess, specular and ambient vectors, one toon byte,
        /// one edge byte, 4-byte face vertex count, then the 20-byte texture field. This matches
        /// the UnitBytes sum, and Name is not written.
        /// </summary>
        public byte[] ToBytes()
        {
            var byteList = new List<byte>();
            byteList.AddRange(V4_BytesConvert.ToBytes(Diffuse.ToVector4()));
            byteList.AddRange(BitConverter.GetBytes(Shininess));
            byteList.AddRange(V3_BytesConvert.ToBytes((SlimDX.Vector3)new V3(Specular)));
            byteList.AddRange(V3_BytesConvert.ToBytes((SlimDX.Vector3)new V3(Ambient)));
            // ToonNo passes through sbyte, so -1 is stored as 0xFF and FromBytes turns it back
            // into -1.
            byteList.Add((byte)(sbyte)ToonNo);
            byteList.Add((byte)(Edge ? 1 : 0));
            byteList.AddRange(BitConverter.GetBytes(FaceVertexCount));
            byteList.AddRange(GetTextureBytes());
            
            return byteList.ToArray();
        }

        public void FromBytes(byte[] bytes, int startIndex)
        {
            int index = startIndex;

            Diffuse = new V4(V4_BytesConvert.FromBytes(bytes, index));
            index += V4_BytesConvert.ByteCount;

            Shininess = BitConverter.ToSingle(bytes, index);
            index += 4;

            Specular = new V3(V3_BytesConvert.FromBytes(bytes, index));
            index += V3_BytesConvert.ByteCount;

            Ambient = new V3(V3_BytesConvert.FromBytes(bytes, index));
            index += V3_BytesConvert.ByteCount;

            ToonNo = (sbyte)bytes[index];
            index += 1;

            // Any nonzero byte reads as true.
            Edge = bytes[index] > 0;
            index += 1;

            FaceVertexCount = BitConverter.ToUInt32(bytes, index);
            index += 4;

            var buf = new byte[TextureNameBytes];
            Array.Copy(bytes, index, buf, 0, TextureNameBytes);
            // Splits the combined field back into TextureFileName and SphereFileName through the
            // ref parameters. The sphere mode is derived from the sphere's extension, since this
            // layout does not store it.
            SphereMode = GetMultiTexture(BytesStringProc.GetString(buf, 0), ref TextureFileName, ref SphereFileName);
        }

        #region IPmxStreamIO メンバ

        public void FromStreamEx(System.IO.Stream s, PmxElementFormat f = null)
        {
            Name = PmxStreamHelper.ReadString_v1(s);
            Diffuse = new V4(V4_BytesConvert.FromStream(s));
            // The second vector packs specular in XYZ and shininess in W.
            var v4 = new V4(V4_BytesConvert.FromStream(s));
            Shininess = v4.W;
            Specular = v4.ToV3();
            Ambient = new V3(V3_BytesConvert.FromStream(s));
            // The toon number takes a fixed four bytes here, instead of the single byte used in
            // the byte record.
            ToonNo = PmxStreamHelper.ReadElement_Int32(s, 4, true);
            Edge = s.ReadByte() > 0;
            var buf = new byte[4];
            s.Read(buf, 0, buf.Length);
            FaceVertexCount = BitConverter.ToUInt32(buf, 0);
            TextureFileName = PmxStreamHelper.ReadString_v1(s);
            SphereFileName = PmxStreamHelper.ReadString_v1(s);
            // The stream form stores the sphere mode explicitly, unlike the byte record, where it
            // comes from the extension.
            SphereMode = (SphereModeType)s.ReadByte();
        }

        public void ToStreamEx(System.IO.Stream s, PmxElementFormat f = null)
        {
            PmxStreamHelper.WriteString_v1(s, Name);
            V4_BytesConvert.ToStream(s, Diffuse.ToVector4());
            // Rebuilds the packed vector that FromStreamEx expects: specular in XYZ, shininess in
            // W.
            var v4 = new SlimDX.Vector4((SlimDX.Vector3)new V3(Specular), Shininess);
            V4_BytesConvert.ToStream(s, v4);
            V3_BytesConvert.ToStream(s, (SlimDX.Vector3)new V3(Ambient));
            PmxStreamHelper.WriteElement_Int32(s, ToonNo, 4, true);

            s.WriteByte((byte)(Edge ? 1 : 0));

            var buf = BitConverter.GetBytes(FaceVertexCount);
            s.Write(buf, 0, buf.Length);

            PmxStreamHelper.WriteString_v1(s, TextureFileName);
            PmxStreamHelper.WriteString_v1(s, SphereFileName);

            s.WriteByte((byte)SphereMode);
        }

        #endregion

        #region INXName メンバ
        public string NXName { get { return Name; } set { Name = value; } }
        #endregion

        #region ICloneable メンバ

        object ICloneable.Clone()
        {
            return new PMD_Material(this);
        }

        /// <summary>
        /// Both Clone forms build the copy through the copy constructor.
        /// </summary>
        public PMD_Material Clone()
        {
            return new PMD_Material(this);
        }

        #endregion
    }
}
