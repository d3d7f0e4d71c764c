/*
 * Holds a whole model in memory as public lists and converts it to and from two byte layouts: a
 * fixed-order binary layout through ToBytes and FromBytes, and a stream layout through ToStreamEx
 * and FromStreamEx whose index widths come from a PmxHeader element format. The binary layout
 * stores morphs relative to a generated base morph. FromBytes turns stored morphs into
 * model-vertex-indexed ones with ToVertexSkinList, while ToBytes and ByteCount rebuild the stored
 * form with ToSkinList; the stream layout keeps SkinList as it is. English names sit in a separate
 * block whose length depends on the bone, morph and frame node counts already loaded, so that
 * block is read after those sections. File helpers, a deep copy (FromPmd, Clone) and reset helpers
 * build on these.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace PMDEditor
{
    public class MMD_Pmd : IBytesConvert, IPmxStreamIO, ICloneable
    {
        #region 宣言

        /// <summary>
        /// Number of toon name slots a new model gets. The binary layout writes toon names with no
        /// count, so reader and writer both rely on the array's current length.
        /// </summary>
        public const int ToonCount = 10;

        public PMD_Header Header = new PMD_Header();
        public List<PMD_Vertex> VertexList = new List<PMD_Vertex>();
        public List<int> FaceList = new List<int>();
        public List<PMD_Material> MaterialList = new List<PMD_Material>();
        public List<PMD_Bone> BoneList = new List<PMD_Bone>();
        public List<PMD_IK> IKList = new List<PMD_IK>();
        public List<PMD_Skin> SkinList = new List<PMD_Skin>();
        public PMD_FrameWindow FrameWindow = new PMD_FrameWindow();
        public bool EnglishFlag = false;
        /// <summary>
        /// A fixed-size array rather than a list. The parameterless constructor fills each slot,
        /// and FromStreamEx may replace the array with one whose length comes from the stream.
        /// </summary>
        public PMD_ToonName[] ToonNames = new PMD_ToonName[ToonCount];

        public bool IsToonRejection = false;

        public List<PMD_Body> BodyList = new List<PMD_Body>();
        public List<PMD_Joint> JointList = new List<PMD_Joint>();

        #endregion

        #region 生成・代入・消去

        /// <summary>
        /// Fills every toon slot with an empty name, then gives each slot its default name. When
        /// PMDEditorLibClass.IsLocked() returns true it returns at once and leaves the toon slots
        /// null. Clear, FromPmd and InitializeToon dereference those slots.
        /// </summary>
        public MMD_Pmd()
        {
            if (PMDEditorLibClass.IsLocked()) { return; }

            int n = this.ToonNames.Length;
            for (int i = 0; i < n; i++)
                this.ToonNames[i] = new PMD_ToonName("");

            this.InitializeToon();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the toon slots exist before FromPmd
        /// copies names into them.
        /// </summary>
        public MMD_Pmd(MMD_Pmd pmd)
            : this()
        {
            this.FromPmd(pmd);
        }

        /// <summary>
        /// Same chaining as above; loading errors go through the confirmation dialog in FromFile.
        /// </summary>
        public MMD_Pmd(string path)
            : this()
        {
            this.FromFile(path);
        }

        /// <summary>
        /// Parses from offset 0; a buffer whose header fails the check throws out of the
        /// constructor.
        /// </summary>
        public MMD_Pmd(byte[] buf)
            : this()
        {
            this.FromBytes(buf, 0);
        }

        /// <summary>
        /// Empties every list and resets the flag and names. It keeps the toon slot objects and
        /// clears each one in place. IsToonRejection is not reset.
        /// </summary>
        public void Clear()
        {
            this.Header.Clear();
            this.VertexList.Clear();
            this.FaceList.Clear();
            this.MaterialList.Clear();
            this.BoneList.Clear();
            this.IKList.Clear();
            this.SkinList.Clear();
            this.FrameWindow.Clear();
            this.EnglishFlag = false;
            int n = this.ToonNames.Length;
            for (int i = 0; i < n; i++)
                this.ToonNames[i].Clear();
            this.BodyList.Clear();
            this.JointList.Clear();
        }

        /// <summary>
        /// Produces a minimal model: Clear, then a single root bone, no frame nodes and the default
        /// toon names.
        /// </summary>
        public void Initialize()
        {
            this.Clear();
            this.InitializeBone();
            this.InitializeFrameNode();
            this.InitializeToon();
        }

        public void InitializeBone()
        {
            this.BoneList.Clear();
            var bone = new PMD_Bone();
            bone.Name = "センター";
            bone.NameE = "center";
            // -1 marks a bone with no parent.
            bone.Parent = -1;
            bone.Kind = PMD_Bone.KindType.RotateMove;
            this.BoneList.Add(bone);
        }

        public void InitializeFrameNode()
        {
            this.FrameWindow.NodeList.Clear();
        }

        /// <summary>
        /// Morphs and the frame window's expression list are cleared together.
        /// </summary>
        public void InitializeSkin()
        {
            this.SkinList.Clear();
            this.FrameWindow.ExpressionList.Clear();
        }

        /// <summary>
        /// Reads the whole file into memory and parses it. Any exception, including file access
        /// errors, shows a Yes/No dialog. Yes keeps whatever FromBytes had filled before the
        /// failure. Any other answer rethrows, and the bare throw keeps the original stack trace.
        /// </summary>
        public void FromFile(string path)
        {
            try
            {
                byte[] buf = File.ReadAllBytes(path);
                this.FromBytes(buf, 0);
            }
            catch
            {
                if ( MessageBox.Show("読み込み中にエラーが発生しました.無視して継続しますか？", "確認", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    throw;
            }
        }

        /// <summary>
        /// ToBytes builds the full image in memory before anything is written, so an exception
        /// there leaves the file untouched.
        /// </summary>
        public void ToFile(string path)
        {
            byte[] buf = this.ToBytes();
            File.WriteAllBytes(path, buf);
        }

        /// <summary>
        /// FileMode.Open requires the file to exist. The using block closes the stream even when
        /// parsing throws.
        /// </summary>
        public void FromFileEx(string path)
        {
            using (var fs = new FileStream(path, FileMode.Open))
            {
                this.FromStreamEx(fs);
            }
        }

        /// <summary>
        /// FileMode.Create truncates an existing file before ToStreamEx writes to it.
        /// </summary>
        public void ToFileEx(string path)
        {
            using (var fs = new FileStream(path, FileMode.Create))
            {
                this.ToStreamEx(fs);
            }
        }

        /// <summary>
        /// Makes a deep copy. It calls Clear, then rebuilds each element through its copy
        /// constructor, with list capacities preset to the source counts. FaceList holds ints, so
        /// those are copied as values.
        /// </summary>
        public void FromPmd(MMD_Pmd pmd)
        {
            this.Clear();
            this.Header = new PMD_Header(pmd.Header);
            int n = pmd.VertexList.Count;
            this.VertexList.Capacity = n;
            for (int i = 0; i < n; i++) this.VertexList.Add(new PMD_Vertex(pmd.VertexList[i]));
            n = pmd.FaceList.Count;
            this.FaceList.Capacity = n;
            for (int i = 0; i < n; i++) this.FaceList.Add(pmd.FaceList[i]);
            n = pmd.MaterialList.Count;
            this.MaterialList.Capacity = n;
            for (int i = 0; i < n; i++) this.MaterialList.Add(new PMD_Material(pmd.MaterialList[i]));
            n = pmd.BoneList.Count;
            this.BoneList.Capacity = n;
            for (int i = 0; i < n; i++) this.BoneList.Add(new PMD_Bone(pmd.BoneList[i]));
            n = pmd.IKList.Count;
            this.IKList.Capacity = n;
            for (int i = 0; i < n; i++) this.IKList.Add(new PMD_IK(pmd.IKList[i]));
            n = pmd.SkinList.Count;
            this.SkinList.Capacity = n;
            for (int i = 0; i < n; i++) this.SkinList.Add(new PMD_Skin(pmd.SkinList[i]));
            this.FrameWindow = new PMD_FrameWindow(pmd.FrameWindow);
            this.EnglishFlag = pmd.EnglishFlag;
            n = pmd.ToonNames.Length;
            // Copies names into the existing slots instead of replacing the objects. This array
            // must be at least as long as pmd.ToonNames, which holds when both have the default
            // ToonCount length.
            for (int i = 0; i < n; i++) this.ToonNames[i].Name = pmd.ToonNames[i].Name;
            n = pmd.BodyList.Count;
            this.BodyList.Capacity = n;
            for (int i = 0; i < n; i++) this.BodyList.Add(new PMD_Body(pmd.BodyList[i]));
            n = pmd.JointList.Count;
            this.JointList.Capacity = n;
            for (int i = 0; i < n; i++) this.JointList.Add(new PMD_Joint(pmd.JointList[i]));
        }

        /// <summary>
        /// Slot i gets PMD_ToonName.GetDefaultToonName(i). ToStreamEx uses the same default to
        /// decide whether a name is written.
        /// </summary>
        public void InitializeToon()
        {
            var ns = this.ToonNames;
            for (int i = 0; i < ns.Length; i++)
                ns[i].Name = PMD_ToonName.GetDefaultToonName(i);
        }

        #endregion

        #region 頂点モーフ関連

        /// <summary>
        /// Maps each position in the base morph's vertex list to the model vertex index stored
        /// there. For example, a base list holding vertices 2, 5 and 9 gives {0→2, 1→5, 2→9}.
        /// </summary>
        public Dictionary<int, int> GetBaseSkinIndexTable(PMD_Skin baseSkin)
        {
            int n = baseSkin.VertexList.Count;
            var dic = new Dictionary<int, int>(n);
            for (int i = 0; i < n; i++)
                dic.Add(i, baseSkin.VertexList[i].Index);
            return dic;
        }

        /// <summary>
        /// Builds the base morph that the binary layout needs. It takes the union of every vertex
        /// index used by skinList, drops duplicates, sorts it ascending and pairs each index with
        /// that vertex's current position from VertexList. Every index must be below
        /// VertexList.Count. Example: morphs using {5, 2} and {2, 9} give a base of vertices 2, 5
        /// and 9.
        /// </summary>
        public PMD_Skin CreateBaseSkin(List<PMD_Skin> skinList)
        {
            // Used only as a set of indices already collected; the values are ignored.
            var isAdded = new Dictionary<int, int>();
            var indices = new List<int>();

            int n = skinList.Count;
            for (int i = 0; i < n; i++)
            {
                var skin = skinList[i];
                int m = skin.VertexList.Count;
                for (int j = 0; j < m; j++)
                {
                    int k = skin.VertexList[j].Index;
                    if (!isAdded.ContainsKey(k))
                    {
                        isAdded.Add(k, 0);
                        indices.Add(k);
                    }
                }
            }

            indices.Sort();
            var bskin = new PMD_Skin();
            bskin.Category = 0;
            bskin.Name = "base";
            n = indices.Count;
            bskin.VertexList.Capacity = n;
            for (int i = 0; i < n; i++)
            {
                var vertIndex = indices[i];
                var v = (PEPlugin.SDX.V3)this.VertexList[vertIndex].Position;
                var svert = new PMD_Skin.SkinVertex(vertIndex, v);
                bskin.VertexList.Add(svert);
            }

            return bskin;
        }

        /// <summary>
        /// Turns morphs read in binary form into the in-memory form. skinList[0] is taken as the
        /// base. Each other morph is copied, and its indices, which are positions in the base, are
        /// replaced by model vertex indices. Example: with base 2, 5, 9, a stored index 1 becomes
        /// vertex 5. A position missing from the base becomes vertex 0. The base itself is dropped,
        /// and with zero or one morph the result is empty.
        /// </summary>
        public List<PMD_Skin> ToVertexSkinList(List<PMD_Skin> skinList)
        {
            var exList = new List<PMD_Skin>();
            int nSkin = skinList.Count;
            if (nSkin <= 1)
                return exList;
            var dic = this.GetBaseSkinIndexTable(skinList[0]);

            exList.Capacity = nSkin - 1;
            for (int i = 1; i < nSkin; i++)
            {
                var exs = new PMD_Skin(skinList[i]);
                int n = exs.VertexList.Count;
                exs.VertexList.Capacity = n;
                for (int j = 0; j < n; j++)
                {
                    int k = exs.VertexList[j].Index;
                    if (dic.ContainsKey(k))
                        exs.VertexList[j].Index = dic[k];
                    else
                        exs.VertexList[j].Index = 0;
                }
                exList.Add(exs);
            }

            return exList;
        }

        /// <summary>
        /// The reverse of ToVertexSkinList, used by ToBytes and ByteCount. It prepends a base morph
        /// built from exList, then copies each morph with its model vertex indices replaced by base
        /// positions. Example: base 2, 5, 9 gives {2→0, 5→1, 9→2}, so a morph on vertices 5 and 2
        /// is stored as 1 and 0. An empty input gives an empty result with no base.
        /// </summary>
        public List<PMD_Skin> ToSkinList(List<PMD_Skin> exList)
        {
            var skinList = new List<PMD_Skin>(this.SkinList.Count + 1);

            if (exList.Count <= 0)
                return skinList;

            var bs = this.CreateBaseSkin(exList);
            skinList.Add(bs);

            int nBase = bs.VertexList.Count;
            var dic = new Dictionary<int, int>(nBase);
            for (int i = 0; i < nBase; i++)
                dic.Add(bs.VertexList[i].Index, i);

            int n = exList.Count;
            // exList.Count is at least 1 here and the list already holds the base, so this
            // capacity never drops below the current count.
            skinList.Capacity = n;
            for (int i = 0; i < n; i++)
            {
                var skin = new PMD_Skin(exList[i]);
                int m = skin.VertexList.Count;
                skin.VertexList.Capacity = m;
                for (int j = 0; j < m; j++)
                {
                    int k = skin.VertexList[j].Index;
                    if (dic.ContainsKey(k))
                        skin.VertexList[j].Index = dic[k];
                    else
                        skin.VertexList[j].Index = 0;
                }
                skinList.Add(skin);
            }

            return skinList;
        }

        #endregion

        #region 英語名・配列

        /// <summary>
        /// Blanks every English name that the English block stores, so a later write with
        /// EnglishFlag set emits empty fields.
        /// </summary>
        public void Clear_NameE()
        {
            this.Header.ModelNameE = "";
            this.Header.CommentE = "";
            int n = this.BoneList.Count;
            for (int i = 0; i < n; i++)
                this.BoneList[i].NameE = "";
            n = this.SkinList.Count;
            for (int i = 0; i < n; i++)
                this.SkinList[i].NameE = "";
            n = this.FrameWindow.NodeList.Count;
            for (int i = 0; i < n; i++)
                this.FrameWindow.NodeList[i].NameE = "";
        }

        /// <summary>
        /// Size of the English block: 20 bytes for the model name plus 256 for the comment
        /// (together 276), then 20 per bone, 20 per morph and 50 per frame node. Example: 3 bones,
        /// 2 morphs and 1 node give 276 + 60 + 40 + 50 = 426. The morph count is the in-memory one,
        /// without the base morph, which matches what ToBytes_NameE writes.
        /// </summary>
        public int ByteCount_NameE
        {
            get { return 276 + 20 * BoneList.Count + 20 * Math.Max(0, this.SkinList.Count) + 50 * Math.Max(0, this.FrameWindow.NodeList.Count); }
        }

        /// <summary>
        /// Writes fixed-width fields in the order FromBytes_NameE reads them, so the output length
        /// equals ByteCount_NameE.
        /// </summary>
        public byte[] ToBytes_NameE()
        {
            int n = 0;
            List<byte> res = new List<byte>();
            var buf20 = new byte[20];
            BytesStringProc.SetString(buf20, this.Header.ModelNameE, 0, 253);
            res.AddRange(buf20);
            var buf256 = new byte[256];
            BytesStringProc.SetString(buf256, this.Header.CommentE, 0, 253);
            res.AddRange(buf256);
            // Each buffer is reused across entries; AddRange copies its current contents into res
            // on each pass.
            buf20 = new byte[20];
            n = this.BoneList.Count;
            for (int i = 0; i < n; i++)
            {
                BytesStringProc.SetString(buf20, this.BoneList[i].NameE, 0, 253);
                res.AddRange(buf20);
            }
            buf20 = new byte[20];
            n = this.SkinList.Count;
            for (int i = 0; i < n; i++)
            {
                BytesStringProc.SetString(buf20, this.SkinList[i].NameE, 0, 253);
                res.AddRange(buf20);
            }
            var buf50 = new byte[50];
            n = this.FrameWindow.NodeList.Count;
            for (int i = 0; i < n; i++)
            {
                BytesStringProc.SetString(buf50, this.FrameWindow.NodeList[i].NameE, 0, 253);
                res.AddRange(buf50);
            }
            return res.ToArray();
        }

        /// <summary>
        /// Reads the English block laid out by ToBytes_NameE. The field counts come from BoneList,
        /// SkinList and FrameWindow.NodeList, so those must already be loaded. The method returns
        /// nothing, so the caller advances its own offset by ByteCount_NameE.
        /// </summary>
        public void FromBytes_NameE(byte[] bytes, int startIndex)
        {
            int index = startIndex;
            int n = 0;
            byte[] buf20 = new byte[20];
            Array.Copy(bytes, index, buf20, 0, buf20.Length);
            this.Header.ModelNameE = BytesStringProc.GetString(buf20, 0);
            index += buf20.Length;
            byte[] buf256 = new byte[256];
            Array.Copy(bytes, index, buf256, 0, buf256.Length);
            this.Header.CommentE = BytesStringProc.GetString(buf256, 0);
            index += buf256.Length;
            buf20 = new byte[20];
            n = this.BoneList.Count;
            for (int i = 0; i < n; i++)
            {
                Array.Copy(bytes, index, buf20, 0, buf20.Length);
                this.BoneList[i].NameE = BytesStringProc.GetString(buf20, 0);
                index += buf20.Length;
            }
            buf20 = new byte[20];
            n = this.SkinList.Count;
            for (int i = 0; i < n; i++)
            {
                Array.Copy(bytes, index, buf20, 0, buf20.Length);
                this.SkinList[i].NameE = BytesStringProc.GetString(buf20, 0);
                index += buf20.Length;
            }
            var buf50 = new byte[50];
            n = this.FrameWindow.NodeList.Count;
            for (int i = 0; i < n; i++)
            {
                Array.Copy(bytes, index, buf50, 0, buf50.Length);
                this.FrameWindow.NodeList[i].NameE = BytesStringProc.GetString(buf50, 0);
                index += buf50.Length;
            }
        }

        #endregion

        #region バイト列化

        /// <summary>
        /// Predicts the length of the output of ToBytes. It adds the fixed unit size times each
        /// count, plus the width of each count field: 4 bytes for vertices, faces, materials,
        /// bodies and joints, and 2 for bones, IKs and morphs. Faces take 2 bytes each, toon names
        /// have no count field, and IK and morph sizes are summed per element because they vary.
        /// </summary>
        public int ByteCount
        {
            get
            {
                int res = 0;
                int n = 0;
                // Header
                res += PMD_Header.UnitBytes;
                // Vertex
                res += 4;
                n = this.VertexList.Count;
                res += PMD_Vertex.UnitBytes * n;
                // Face
                res += 4;
                n = this.FaceList.Count;
                res += 2 * n;
                // Material
                res += 4;
                n = this.MaterialList.Count;
                res += PMD_Material.UnitBytes * n;
                // Bone
                res += 2;
                n = this.BoneList.Count;
                res += PMD_Bone.UnitBytes * n;
                // IK
                res += 2;
                n = this.IKList.Count;
                for (int i = 0; i < n; i++)
                    res += this.IKList[i].ByteCount;
                // Skin
                var exList = ToSkinList(this.SkinList);
                // Sized from the stored form, which includes the generated base morph.
                res += 2;
                n = exList.Count;
                for (int i = 0; i < n; i++)
                    res += exList[i].ByteCount;
                // FrameWindow
                res += this.FrameWindow.ByteCount;
                // English Flag
                res += 1;
                if (this.EnglishFlag)
                {
                    res += ByteCount_NameE;
                }
                // ToonName
                n = this.ToonNames.Length;
                res += PMD_ToonName.UnitBytes * n;
                // Body
                res += 4;
                n = this.BodyList.Count;
                res += PMD_Body.UnitBytes * n;
                // Joint
                res += 4;
                n = this.JointList.Count;
                res += PMD_Joint.UnitBytes * n;

                return res;
            }
        }

        public byte[] ToBytes()
        {
            int n = 0;

            // An initial guess from vertices and faces only; the list grows as needed.
            var capacity = PMD_Vertex.UnitBytes * this.VertexList.Count + 4 * this.FaceList.Count;
            List<byte> res = new List<byte>(capacity);

            // Header
            res.AddRange(this.Header.ToBytes());
            // Vertex
            n = this.VertexList.Count;
            res.AddRange(BitConverter.GetBytes((uint)n));
            for (int i = 0; i < n; i++)
                res.AddRange(this.VertexList[i].ToBytes());
            // Face
            n = this.FaceList.Count;
            // Face indices are written as 16-bit values, so they must lie in 0..65535 to come back
            // unchanged. The bone, IK and morph counts below are 16-bit as well.
            res.AddRange(BitConverter.GetBytes((uint)n));
            for (int i = 0; i < n; i++)
                res.AddRange(BitConverter.GetBytes((UInt16)this.FaceList[i]));
            // Material
            n = this.MaterialList.Count;
            res.AddRange(BitConverter.GetBytes((uint)n));
            for (int i = 0; i < n; i++)
                res.AddRange(this.MaterialList[i].ToBytes());
            // Bone
            n = this.BoneList.Count;
            res.AddRange(BitConverter.GetBytes((UInt16)n));
            for (int i = 0; i < n; i++)
                res.AddRange(this.BoneList[i].ToBytes());
            // IK
            n = this.IKList.Count;
            res.AddRange(BitConverter.GetBytes((UInt16)n));
            for (int i = 0; i < n; i++)
                res.AddRange(this.IKList[i].ToBytes());
            // Skin
            var exList = ToSkinList(this.SkinList);
            // Morphs are converted to the stored form with a base morph first. The count written
            // is therefore one more than SkinList.Count whenever SkinList is not empty.
            n = exList.Count;
            res.AddRange(BitConverter.GetBytes((UInt16)n));
            for (int i = 0; i < n; i++)
                res.AddRange(exList[i].ToBytes());
            // FrameWindow
            res.AddRange(this.FrameWindow.ToBytes());
            // English Flag
            if (this.EnglishFlag)
            {
                // One flag byte, then the English block only when the flag is set; FromBytes reads
                // any nonzero byte as set.
                res.Add(1);
                res.AddRange(this.ToBytes_NameE());
            }
            else
                res.Add(0);
            // ToonName
            n = this.ToonNames.Length;
            // Every toon slot is written, with no count before them.
            for (int i = 0; i < n; i++)
                res.AddRange(this.ToonNames[i].ToBytes());
            // Body
            n = this.BodyList.Count;
            res.AddRange(BitConverter.GetBytes((uint)n));
            for (int i = 0; i < n; i++)
            {
                // Each body in this model, not a copy, is handed the bone list before it is
                // serialized. FromBytes applies NormalizePosition after reading, so bones are
                // loaded before bodies on both paths.
                this.BodyList[i].NormalizePositionFromBone(this.BoneList);
                res.AddRange(this.BodyList[i].ToBytes());
            }
            // Joint
            n = this.JointList.Count;
            res.AddRange(BitConverter.GetBytes((uint)n));
            for (int i = 0; i < n; i++)
                res.AddRange(this.JointList[i].ToBytes());

            return res.ToArray();
        }

        /// <summary>
        /// Parses the binary layout from startIndex in a fixed order and moves index forward by
        /// each element's ByteCount. Each list it reads replaces the old contents instead of
        /// appending. Morphs are read into a temporary list and then converted, so SkinList ends up
        /// without the base morph.
        /// </summary>
        public void FromBytes(byte[] bytes, int startIndex)
        {
            int index = startIndex;
            int n = 0;
            // Header
            this.Header.FromBytes(bytes, index);
            index += this.Header.ByteCount;
            // A header that fails IsEnableHeader stops parsing with an exception before any list
            // is touched.
            if (!this.Header.IsEnableHeader())
                throw new Exception("PMDファイルではありません");
            // Vertex
            n = (int)BitConverter.ToUInt32(bytes, index);
            index += 4;
            this.VertexList.Clear();
            for (int i = 0; i < n; i++)
            {
                var v = new PMD_Vertex();
                v.FromBytes(bytes, index);
                index += v.ByteCount;
                this.VertexList.Add(v);
            }
            // Face
            n = (int)BitConverter.ToUInt32(bytes, index);
            index += 4;
            this.FaceList.Clear();
            for (int i = 0; i < n; i++)
            {
                var k = BitConverter.ToUInt16(bytes, index);
                index += 2;
                this.FaceList.Add(k);
            }
            // Material
            n = (int)BitConverter.ToUInt32(bytes, index);
            index += 4;
            this.MaterialList.Clear();
            for (int i = 0; i < n; i++)
            {
                var v = new PMD_Material();
                v.FromBytes(bytes, index);
                index += v.ByteCount;
                this.MaterialList.Add(v);
            }
            // Bone
            n = BitConverter.ToUInt16(bytes, index);
            index += 2;
            this.BoneList.Clear();
            for (int i = 0; i < n; i++)
            {
                var v = new PMD_Bone();
                v.FromBytes(bytes, index);
                index += v.ByteCount;
                this.BoneList.Add(v);
            }
            // IK
            n = BitConverter.ToUInt16(bytes, index);
            index += 2;
            this.IKList.Clear();
            for (int i = 0; i < n; i++)
            {
                var v = new PMD_IK();
                v.FromBytes(bytes, index);
                index += v.ByteCount;
                this.IKList.Add(v);
            }
            // Skin
            n = BitConverter.ToUInt16(bytes, index);
            index += 2;
            var exList = new List<PMD_Skin>();
            for (int i = 0; i < n; i++)
            {
                var v = new PMD_Skin();
                v.FromBytes(bytes, index);
                index += v.ByteCount;
                exList.Add(v);
            }
            this.SkinList = this.ToVertexSkinList(exList);
            // FrameWindow
            this.FrameWindow.FromBytes(bytes, index);
            index += this.FrameWindow.ByteCount;

            // Data may end after the frame window. EnglishFlag, ToonNames, BodyList and JointList
            // then keep the values they had before the call.
            if (index >= bytes.Length)
                return;

            // English
            if (bytes[index] == 0)
            {
                // With no English block, the English names are blanked rather than left over from
                // earlier data.
                this.Clear_NameE();
                this.EnglishFlag = false;
                index += 1;
            }
            else
            {
                this.EnglishFlag = true;
                index += 1;
                this.FromBytes_NameE(bytes, index);
                // Uses the counts loaded above, so this matches the length FromBytes_NameE
                // consumed.
                index += this.ByteCount_NameE;
            }
            // ToonName
            n = this.ToonNames.Length;
            // Reads as many toon names as the array currently has slots.
            for (int i = 0; i < n; i++)
            {
                this.ToonNames[i].FromBytes(bytes, index);
                index += this.ToonNames[i].ByteCount;
            }

            // Extended Body & Joint List
            this.BodyList.Clear();
            this.JointList.Clear();
            // Bodies and joints are cleared before this check, so data that ends after the toon
            // names leaves both lists empty.
            if (index >= bytes.Length)
                return;
            n = (int)BitConverter.ToUInt32(bytes, index);
            index += 4;
            for (int i = 0; i < n; i++)
            {
                var v = new PMD_Body();
                v.FromBytes(bytes, index);
                index += v.ByteCount;
                // Needs BoneList, which is read earlier in this method.
                v.NormalizePosition(this.BoneList);
                this.BodyList.Add(v);
            }
            n = (int)BitConverter.ToUInt32(bytes, index);
            index += 4;
            for (int i = 0; i < n; i++)
            {
                var v = new PMD_Joint();
                v.FromBytes(bytes, index);
                index += v.ByteCount;
                this.JointList.Add(v);
            }
        }

        #endregion

        #region PMX2.0

        /// <summary>
        /// Reads a signed 32-bit count and rejects negative values. On seekable streams it also
        /// rejects a count above the number of bytes left. Example: with 100 bytes left, a count of
        /// 1000 throws InvalidDataException before any Capacity is set. Non-seekable streams get
        /// only the sign check.
        /// </summary>
        internal static int ReadElementCountEx(Stream s)
        {
            int count = PmxStreamHelper.ReadElement_Int32(s, 4, true);
            if (count < 0 || (s.CanSeek && count > s.Length - s.Position))
                throw new InvalidDataException("要素数が不正です");
            return count;
        }

        /// <summary>
        /// Reads the stream layout. A PmxHeader comes first, and its ElementFormat then sets the
        /// width of face indices and is passed to each element's own read. Unlike FromBytes, morphs
        /// go straight into SkinList with no base morph, and bodies are not normalized against
        /// bones.
        /// </summary>
        public void FromStreamEx(Stream s, PmxElementFormat f = null)
        {
            var header = new PmxHeader(1f);
            header.FromStreamEx(s, null);
            this.Header.FromStreamEx(s, header.ElementFormat);
            // ReadByte returns -1 at the end of the stream, which reads as false here.
            this.EnglishFlag = s.ReadByte() > 0;

            int count = 0;
            
            count = ReadElementCountEx(s);
            this.VertexList.Clear();
            this.VertexList.Capacity = count;
            for (int i = 0; i < count; i++)
            {
                var v = new PMD_Vertex();
                v.FromStreamEx(s, header.ElementFormat);
                this.VertexList.Add(v);
            }

            count = ReadElementCountEx(s);
            this.FaceList.Clear();
            this.FaceList.Capacity = count;
            for (int i = 0; i < count; i++)
            {
                // The width of each face index comes from the header's VertexSize, and the index
                // is read unsigned.
                var t = PmxStreamHelper.ReadElement_Int32(s, header.ElementFormat.VertexSize, false);
                this.FaceList.Add(t);
            }

            count = ReadElementCountEx(s);
            this.MaterialList.Clear();
            this.MaterialList.Capacity = count;
            for (int i = 0; i < count; i++)
            {
                var v = new PMD_Material();
                v.FromStreamEx(s, header.ElementFormat);
                this.MaterialList.Add(v);
            }

            count = ReadElementCountEx(s);
            this.BoneList.Clear();
            this.BoneList.Capacity = count;
            for (int i = 0; i < count; i++)
            {
                var v = new PMD_Bone();
                v.FromStreamEx(s, header.ElementFormat);
                this.BoneList.Add(v);
            }

            count = ReadElementCountEx(s);
            this.IKList.Clear();
            this.IKList.Capacity = count;
            for (int i = 0; i < count; i++)
            {
                var v = new PMD_IK();
                v.FromStreamEx(s, header.ElementFormat);
                this.IKList.Add(v);
            }

            count = ReadElementCountEx(s);
            this.SkinList.Clear();
            this.SkinList.Capacity = count;
            for (int i = 0; i < count; i++)
            {
                var v = new PMD_Skin();
                v.FromStreamEx(s, header.ElementFormat);
                this.SkinList.Add(v);
            }

            this.FrameWindow.FromStreamEx(s, header.ElementFormat);

            count = ReadElementCountEx(s);
            // Replaces the array, so its length follows the stream and may differ from ToonCount.
            this.ToonNames = new PMD_ToonName[count];
            for (int i = 0; i < count; i++)
            {
                this.ToonNames[i] = new PMD_ToonName();
                // Flag byte: nonzero means a stored name follows, zero means the slot gets its
                // default name.
                if (s.ReadByte() > 0)
                    this.ToonNames[i].FromStreamEx(s, header.ElementFormat);
                else
                    this.ToonNames[i].Name = PMD_ToonName.GetDefaultToonName(i);
            }

            count = ReadElementCountEx(s);
            this.BodyList.Clear();
            this.BodyList.Capacity = count;
            for (int i = 0; i < count; i++)
            {
                var v = new PMD_Body();
                v.FromStreamEx(s, header.ElementFormat);
                this.BodyList.Add(v);
            }

            count = ReadElementCountEx(s);
            this.JointList.Clear();
            this.JointList.Capacity = count;
            for (int i = 0; i < count; i++)
            {
                var v = new PMD_Joint();
                v.FromStreamEx(s, header.ElementFormat);
                this.JointList.Add(v);
            }
        }

        /// <summary>
        /// Mirror of FromStreamEx, writing the sections in the same order. The PmxHeader built from
        /// this model supplies the element format used for every section after it.
        /// </summary>
        public void ToStreamEx(Stream s, PmxElementFormat f = null)
        {
            var header = new PmxHeader(this);
            header.ToStreamEx(s, null);
            this.Header.ToStreamEx(s, header.ElementFormat);
            s.WriteByte((byte)(this.EnglishFlag ? 1 : 0));

            PmxStreamHelper.WriteElement_Int32(s, this.VertexList.Count, 4, true);
            for (int i = 0; i < this.VertexList.Count; i++)
                this.VertexList[i].ToStreamEx(s, header.ElementFormat);

            PmxStreamHelper.WriteElement_Int32(s, this.FaceList.Count, 4, true);
            for (int i = 0; i < this.FaceList.Count; i++)
                PmxStreamHelper.WriteElement_Int32(s, this.FaceList[i], header.ElementFormat.VertexSize, false);

            PmxStreamHelper.WriteElement_Int32(s, this.MaterialList.Count, 4, true);
            for (int i = 0; i < this.MaterialList.Count; i++)
                this.MaterialList[i].ToStreamEx(s, header.ElementFormat);

            PmxStreamHelper.WriteElement_Int32(s, this.BoneList.Count, 4, true);
            for (int i = 0; i < this.BoneList.Count; i++)
                this.BoneList[i].ToStreamEx(s, header.ElementFormat);

            PmxStreamHelper.WriteElement_Int32(s, this.IKList.Count, 4, true);
            for (int i = 0; i < this.IKList.Count; i++)
                this.IKList[i].ToStreamEx(s, header.ElementFormat);

            PmxStreamHelper.WriteElement_Int32(s, this.SkinList.Count, 4, true);
            for (int i = 0; i < this.SkinList.Count; i++)
                this.SkinList[i].ToStreamEx(s, header.ElementFormat);

            this.FrameWindow.ToStreamEx(s, header.ElementFormat);

            PmxStreamHelper.WriteElement_Int32(s, this.ToonNames.Length, 4, true);
            for (int i = 0; i < this.ToonNames.Length; i++)
            {
                // A slot still holding GetDefaultToonName(i) costs a single 0 byte. Any other name
                // is written as 1 followed by the name, and FromStreamEx restores the default for
                // 0.
                bool notDefName = !this.ToonNames[i].Name.Equals(PMD_ToonName.GetDefaultToonName(i));
                s.WriteByte((byte)(notDefName ? 1 : 0));
                if ( notDefName )
                    this.ToonNames[i].ToStreamEx(s, header.ElementFormat);
            }

            PmxStreamHelper.WriteElement_Int32(s, this.BodyList.Count, 4, true);
            for (int i = 0; i < this.BodyList.Count; i++)
                this.BodyList[i].ToStreamEx(s, header.ElementFormat);

            PmxStreamHelper.WriteElement_Int32(s, this.JointList.Count, 4, true);
            for (int i = 0; i < this.JointList.Count; i++)
                this.JointList[i].ToStreamEx(s, header.ElementFormat);
        }

        #endregion

        #region ICloneable メンバー

        /// <summary>
        /// Both Clone methods return a deep copy made through the copy constructor, that is,
        /// through FromPmd.
        /// </summary>
        object ICloneable.Clone()
        {
            return new MMD_Pmd(this);
        }

        public MMD_Pmd Clone()
        {
            return new MMD_Pmd(this);
        }

        #endregion
    }
}
