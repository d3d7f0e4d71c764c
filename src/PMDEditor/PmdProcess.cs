/*
 * Provides helpers for editing PMX model data in PMD terms: it splits mesh geometry into edges and
 * connected face clusters, and converts materials, bones, IK settings and display frames to and
 * from line-based text. The edge helpers pair triangle sides by their two vertices, and
 * CreateClusters builds on CreateEdgeList to group triangles that are joined by shared sides. The
 * text readers split their input into blocks at empty lines and resolve bone references by name,
 * through a name-to-index dictionary built from pmx.BoneList. Because names are the only link
 * between records, a bone must be found by the same name that was written. Most readers report
 * failure by returning null, false or an empty string rather than throwing.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Windows.Forms;

using PEPlugin;
using PEPlugin.Pmd;
using PEPlugin.Pmx;
using PEPlugin.SDX;
using PEPlugin.Vmd;
using SlimDX;

//pmdEditor本編ではFormが絡むのでアセンブリを分けます
namespace PMDEditor
{
    public static partial class PmdProc
    {
        #region Edge
        public partial class PmxEdgeInfo
        {
            /// <summary>
            /// Two edges are shared when they join the same pair of vertices in either direction,
            /// so a side running 0→1 in one face matches the same side running 1→0 in its
            /// neighbour. The vertices are compared with ==.
            /// </summary>
            public bool IsShareEdge(PmxEdgeInfo data)
            {
                if (Vertex0 == data.Vertex0 && Vertex1 == data.Vertex1) return true;
                if (Vertex0 == data.Vertex1 && Vertex1 == data.Vertex0) return true;
                return false;
            }
            /// <summary>
            /// Produces three edges per face, in the order V0→V1, V1→V2, V2→V0, so edge 3k+i
            /// belongs to faces[k]. Each edge carries the material that owns its face, looked up in
            /// the CreateTable_FaceToMaterial table; a face missing from that table makes the
            /// dictionary indexer throw KeyNotFoundException. ShareParent is not set here; call
            /// SetShareParent on the result.
            /// </summary>
            public static PmxEdgeInfo[] GetEdges(Pmx pmx, PmxFace[] faces)
            {
                Dictionary<PmxFace, PmxMaterial> f2m = PmdProc.CreateTable_FaceToMaterial(pmx);

                List<PmxEdgeInfo> list = new List<PmxEdgeInfo>(faces.Length);
                for (int n = 0; n < faces.Length; n++)
                {
                    PmxFace face = faces[n];
                    list.Add(new PmxEdgeInfo(face, face.V0, face.V1, f2m[face]));
                    list.Add(new PmxEdgeInfo(face, face.V1, face.V2, f2m[face]));
                    list.Add(new PmxEdgeInfo(face, face.V2, face.V0, f2m[face]));
                }
                return list.ToArray();
            }
            /// <summary>
            /// Links each duplicate edge to the first edge, in array order, that joins the same
            /// vertices; that first edge keeps ShareParent null. For example, if edges 2, 7 and 9
            /// are the same side, the pass for n = 2 points both 7 and 9 at edge 2, and later
            /// passes skip them because their parent is already set. The pairwise scan is quadratic
            /// in the edge count.
            /// </summary>
            public static void SetShareParent(PmxEdgeInfo[] edges)
            {
                // Old links are cleared first because the inner loop skips any edge whose parent
                // is already set, so stale links from an earlier call would otherwise survive.
                for (int n = 0; n < edges.Length; n++) edges[n].ShareParent = null;
                for (int n = 0; n < edges.Length; n++)
                {
                    for (int m = n + 1; m < edges.Length; m++)
                    {
                        if (edges[m].ShareParent != null) continue;
                        if (edges[n].IsShareEdge(edges[m])) edges[m].ShareParent = edges[n];
                    }
                }
            }
            /// <summary>
            /// Builds a new vertex at fraction rate along v0→v1, computing each value as v0 +
            /// rate·(v1 − v0). Rate 0 gives v0's values, 1 gives v1's, and 0.5 gives the midpoint;
            /// rate is not clamped, so values outside 0..1 extrapolate. Position, normal, UV, the
            /// four additional UV vectors and edge scale are interpolated this way, and bone
            /// weights are blended separately below.
            /// </summary>
            public static PmxVertex GetInterVertex(PmxVertex v0, PmxVertex v1, float rate)
            {
                Vector3 vp = v1.Position - v0.Position;
                Vector3 vn = v1.Normal - v0.Normal;
                Vector2 vt = v1.UV - v0.UV;
                Vector4 va0 = v1.UVA[0] - v0.UVA[0];
                Vector4 va1 = v1.UVA[1] - v0.UVA[1];
                Vector4 va2 = v1.UVA[2] - v0.UVA[2];
                Vector4 va3 = v1.UVA[3] - v0.UVA[3];
                float es = v1.EdgeScale - v0.EdgeScale;

                PmxVertex vert = new PmxVertex();
                vert.Position = v0.Position + rate * vp;
                vert.Normal = v0.Normal + rate * vn;
                vert.UV = v0.UV + rate * vt;
                vert.UVA[0] = v0.UVA[0] + rate * va0;
                vert.UVA[1] = v0.UVA[1] + rate * va1;
                vert.UVA[2] = v0.UVA[2] + rate * va2;
                vert.UVA[3] = v0.UVA[3] + rate * va3;
                vert.EdgeScale = v0.EdgeScale + rate * es;

                // bwl collects the blended weights in first-seen order, and t maps a bone index to
                // its slot in bwl, so a bone used by both vertices ends up as one summed entry.
                List<PmxVertex.BoneWeight> bwl = new List<PmxVertex.BoneWeight>(8);
                Dictionary<int, int> t = new Dictionary<int, int>();  // <ボーンIndex, bwl上のIndex>

                // v0's weights contribute with the factor (1 − rate); zero weights are skipped so
                // they take no slot.
                for (int n = 0; n < v0.Weight.Length; n++)
                {
                    PmxVertex.BoneWeight bw = v0.Weight[n];
                    if (bw.Value == 0f) continue;
                    bw.Value = bw.Value * (1 - rate);
                    if (t.ContainsKey(bw.Bone))
                    {
                        PmxVertex.BoneWeight mbw = bwl[t[bw.Bone]];
                        mbw.Value += bw.Value;
                        bwl[t[bw.Bone]] = mbw;
                    }
                    else
                    {
                        bwl.Add(bw);
                        t.Add(bw.Bone, bwl.Count - 1);
                    }
                }
                // v1's weights contribute with the factor rate and are added onto any slot v0
                // already opened for the same bone. For example, rate 0.25 with v0 = {bone 3: 1.0}
                // and v1 = {bone 3: 0.5, bone 5: 0.5} gives bone 3 = 0.75 + 0.125 = 0.875 and bone
                // 5 = 0.125.
                for (int n = 0; n < v1.Weight.Length; n++)
                {
                    PmxVertex.BoneWeight bw = v1.Weight[n];
                    if (bw.Value == 0f) continue;
                    bw.Value = bw.Value * rate;
                    if (t.ContainsKey(bw.Bone))
                    {
                        PmxVertex.BoneWeight mbw = bwl[t[bw.Bone]];
                        mbw.Value += bw.Value;
                        bwl[t[bw.Bone]] = mbw;
                    }
                    else
                    {
                        bwl.Add(bw);
                        t.Add(bw.Bone, bwl.Count - 1);
                    }
                }
                // Only the first four entries, in the order BoneWeight.Sort returns, are copied
                // into the vertex, and NormalizeWeight(false) is then applied to that truncated
                // set.
                PmxVertex.BoneWeight[] ws = PmxVertex.BoneWeight.Sort(bwl.ToArray());
                int tl = Math.Min(4, ws.Length);
                for (int n = 0; n < tl; n++) vert.Weight[n] = ws[n];
                vert.NormalizeWeight(false);
                return vert;
            }
        }
        #endregion

        #region 頂点接続情報(※打ち切りライブラリ)
        //2016/02/28
        public class PMD_Edge
        {
            /// <summary>
            /// When the edge is built by CreateEdgeList, Vertex1 holds the smaller vertex index and
            /// Vertex2 the larger one.
            /// </summary>
            public int Vertex1;
            public int Vertex2;
            /// <summary>
            /// Lists the faces that use this edge. Each entry is the face id that CreateEdgeList
            /// stored, namely the FaceList position of the triangle's first index, not a triangle
            /// number.
            /// </summary>
            public List<int> sharedFaces;
            public List<int> SharedFaceList { get { return sharedFaces; } set { sharedFaces = value; } }

            public bool ContainsFace(int fx)
            {
                return SharedFaceList.Contains(fx);
            }

            /// <summary>
            /// The parameterless constructor allocates the shared-face list; the two-index
            /// constructor chains to it, so a freshly built edge never has a null list.
            /// </summary>
            public PMD_Edge() { SharedFaceList = new List<int>(); }
            public PMD_Edge(int v1, int v2)
                : this()
            {
                this.Vertex1 = v1;
                this.Vertex2 = v2;
            }

            /// <summary>
            /// Returns one edge per distinct unordered vertex pair, each listing every face that
            /// uses it. When faces is given, its entries are FaceList positions taken three at a
            /// time as one triangle, so its length must be a multiple of 3; when it is null, every
            /// position from 0 to Count−1 is used. With fewer than three indices in FaceList there
            /// is no triangle, and null is returned.
            /// </summary>
            public static List<PMD_Edge> CreateEdgeList(Pmx pmx, int[] faces = null)
            {
                if (pmx.FaceList.Count < 3) return null;
                List<PMD_Edge> edgeList = new List<PMD_Edge>(pmx.FaceList.Count);
                if (faces == null)
                {
                    faces = new int[pmx.FaceList.Count];
                    for (int n = 0; n < pmx.FaceList.Count; n++) faces[n] = n;
                }
                // exTable maps the key "a,b" (smaller vertex index first) to the edge's slot in
                // edgeList, so a side met again from a neighbouring triangle joins the existing
                // edge instead of creating a new one.
                Dictionary<string, int> exTable = new Dictionary<string, int>(faces.Length);
                //面頂点から辺を作ります。
                Action<int, int, int> EdgeAction = (f1, f2, fc) =>
                {
                    int a = pmx.FaceList[f1];
                    int b = pmx.FaceList[f2];
                    int v;
                    // Orders the pair so that (9,4) and (4,9) produce the same key, "4,9".
                    if (a > b) { v = a; a = b; b = v; }
                    string key = a.ToString() + "," + b.ToString();
                    if (exTable.ContainsKey(key))
                    {
                        edgeList[exTable[key]].SharedFaceList.Add(fc);
                        return;
                    }
                    PMD_Edge edge = new PMD_Edge(a, b);
                    edge.SharedFaceList.Add(fc);
                    edgeList.Add(edge);
                    exTable.Add(key, edgeList.Count - 1);
                };
                // Each triangle is identified by its first FaceList position f. For example,
                // positions 6, 7 and 8 holding vertices 4, 9 and 2 yield the keys "4,9", "2,9" and
                // "2,4", each tagged with face 6.
                for (int n = 0; n < faces.Length; n += 3)
                {
                    int f = faces[n + 0];
                    int g = faces[n + 1];
                    int h = faces[n + 2];
                    EdgeAction(f, g, f);
                    EdgeAction(g, h, f);
                    EdgeAction(h, f, f);
                }
                return edgeList;
            }

            /// <summary>
            /// 「FaceIndex(三角)」をKeyとして「EdgeIndex(辺)」を引ける表を返します。
            /// </summary>
            /// <param name="edgeList"></param>
            /// <returns></returns>
            public static Dictionary<int, List<int>> GetFaceToEdgeTable(List<PMD_Edge> edgeList)
            {
                // Inverts the edge-to-faces lists: table[face] lists, in ascending order, the
                // indices of the edgeList entries that touch that face. A face that appears on no
                // edge gets no key.
                Dictionary<int, List<int>> table = new Dictionary<int, List<int>>();
                for (int n = 0; n < edgeList.Count; n++)
                {
                    for (int m = 0; m < edgeList[n].SharedFaceList.Count; m++)
                    {
                        int f = edgeList[n].SharedFaceList[m];
                        if (table.ContainsKey(f)) table[f].Add(n);
                        else
                        {
                            List<int> v = new List<int>(); v.Add(n);
                            table.Add(f, v);
                        }
                    }
                }
                return table;
            }
        }
        /// <summary>
        /// Represents a set of triangles. FaceTable keys are the FaceList positions of each
        /// triangle's first index (triangle number × 3); the values are placeholders that
        /// CreateClusters sets to 0.
        /// </summary>
        public class PMD_FaceCluster
        {
            // Int:FaceIndex
            // 注:頂点Indexとすることも可能ですが、ここでは面にしておきます。
            public Dictionary<int, int> table;
            public Dictionary<int, int> FaceTable { get { return table; } set { table = value; } }

            /// <summary>
            /// 面の頂点Indexを配列で返します。
            /// </summary>
            public int[] Faces { get { return FaceTable.Keys.ToArray(); } }

            public PMD_FaceCluster() { FaceTable = new Dictionary<int, int>(); }

            /// <summary>
            /// 面クラスタを作成します。
            /// </summary>
            /// <param name="pmx"></param>
            /// <param name="edgeList"></param>
            /// <returns></returns>
            public static PMD_FaceCluster[] CreateClusters(Pmx pmx, List<PMD_Edge> edgeList = null)
            {
                // Splits the mesh into connected pieces: two triangles land in the same cluster
                // when a chain of shared edges links them. Each edge's face ids are divided by 3
                // to give triangle numbers, and faceToGrp records each triangle's group, with −1
                // meaning no group yet. When an edge touches several groups, they are merged into
                // the smallest group number and the larger groups are removed. Triangles that
                // appear on no edge of edgeList belong to no cluster.
                if (pmx.FaceList.Count < 3) return null;

                // When no list is supplied, the edges of the whole mesh are used. An edgeList
                // built from a subset of faces restricts clustering to those triangles, although
                // faceToGrp is still sized for every triangle.
                if (edgeList == null) edgeList = PMD_Edge.CreateEdgeList(pmx);
                if (edgeList == null) return null;

                int faceCount = pmx.FaceList.Count / 3;
                int[] faceToGrp = new int[faceCount];
                for (int n = 0; n < faceCount; n++) faceToGrp[n] = -1; //グループ分けがされていないので-1

                int grpIndex = 0;
                Dictionary<int, List<int>> grpTable = new Dictionary<int, List<int>>();

                //UnitのFaceは面Index(配列Indexに3を掛けた値が実体)です
                //辺を順に回して、共有する面から属するべきグループを割り出す
                List<int> searchList = new List<int>();
                for (int n = 0; n < edgeList.Count; n++)
                {
                    int ec = edgeList[n].SharedFaceList.Count;
                    if (ec <= 0) continue; //多分起きえない。
                    // minGrp stays int.MaxValue only if none of this edge's faces has a group yet.
                    int minGrp = int.MaxValue; //有り得ない大きさを設定しておきます。
                    searchList.Clear(); //一旦検索表を空に
                    // fs holds the triangle numbers on this edge, and searchList collects those
                    // still ungrouped so they can join whatever group this edge ends up in.
                    int[] fs = new int[ec];
                    //辺に属する三角を引いて
                    for (int m = 0; m < ec; m++)
                    {
                        //辺の[FaceUnit=頂点*3(Index要素数が3の単位)]を
                        fs[m] = edgeList[n].SharedFaceList[m] / 3;
                        //FaceToGrpから対応するグループ番号を引きます。(この値が-1の場合はグループが割り振られていない)
                        int g = faceToGrp[fs[m]];
                        //検索対象グループとして記録しておきます。
                        if (g < 0) searchList.Add(fs[m]);
                        else minGrp = Math.Min(minGrp, g);
                    }
                    //辺に対応する面がすべて未グループの場合
                    if (minGrp == int.MaxValue)
                    {
                        //新規グループに登録します。
                        List<int> lst = new List<int>();
                        // All faces on this edge are new, so they start the group grpIndex; group
                        // numbers only increase and are never reused.
                        for (int m = 0; m < searchList.Count; m++)
                        {
                            int f = searchList[m];
                            lst.Add(f);
                            faceToGrp[f] = grpIndex;
                        }
                        grpTable.Add(grpIndex, lst);
                        grpIndex++;
                    }
                    else
                    {
                        //既存のグループがあるので登録していたグループ情報を引きます。
                        List<int> lst = grpTable[minGrp];
                        // Ungrouped faces join the smallest existing group found on this edge.
                        for (int m = 0; m < searchList.Count; m++)
                        {
                            int f = searchList[m];
                            lst.Add(f);
                            faceToGrp[f] = minGrp;
                        }
                        //見つけた辺に属する面について
                        for (int m = 0; m < fs.Length; m++)
                        {
                            //小さいグループ番号を除外
                            int g = faceToGrp[fs[m]];
                            // Faces already in minGrp are skipped, as are faces of a group merged
                            // earlier in this loop, because their entry now reads minGrp. For
                            // example, if an edge's faces are in groups 2 and 5, minGrp is 2;
                            // group 5's faces are relabelled 2 and appended to group 2's list, and
                            // key 5 is removed.
                            if (g <= minGrp) continue;
                            //登録されていたグループ面を加えて
                            List<int> lst2 = grpTable[g];
                            for (int k = 0; k < lst2.Count; k++)
                            {
                                int face = lst2[k];
                                //小さいグループ番号に置き換えて
                                faceToGrp[face] = minGrp;
                                lst.Add(face);
                            }
                            grpTable.Remove(g);
                        }
                    }
                }

                // Each surviving group becomes one cluster, in Keys enumeration order. Triangle
                // numbers are turned back into FaceList positions by multiplying by 3, so triangle
                // 4 becomes key 12.
                int[] keys = grpTable.Keys.ToArray();
                PMD_FaceCluster[] clusters = new PMD_FaceCluster[keys.Length];
                for (int n = 0; n < keys.Length; n++)
                {
                    PMD_FaceCluster cl = new PMD_FaceCluster();
                    List<int> v = grpTable[keys[n]];
                    for (int m = 0; m < v.Count; m++) cl.FaceTable.Add(v[m] * 3, 0);
                    clusters[n] = cl;
                }
                return clusters;
            }
        }
        #endregion

        #region 材質テキスト
        /// <summary>
        /// Writes a material as tagged lines such as "[Diffuse] a,r,g,b" and reads them back with
        /// one regular expression per tag. As a result, tags may appear in any order, and a missing
        /// tag leaves its field unchanged.
        /// </summary>
        public static class MaterialText
        {
            public const string Header = "[PMD_MATERIAL_TEXT]";
            public const string Diffuse = "[Diffuse]";
            public const string Specular = "[Specular]";
            public const string Ambient = "[Ambient]";
            public const string Shininess = "[Shininess]";
            public const string Edge = "[Edge]";
            public const string Toon = "[Toon]";
            public const string Texture = "[Texture]";
            public const string Sphere = "[Sphere]";
            public const string FaceVertex = "[FaceVertex]";

            /// <summary>
            /// Values use the invariant culture's number format, so the decimal mark is always a
            /// period and the comma only separates the values that Text_ColorRGB reads.
            /// </summary>
            public static string ColorRGB_Text(V3 c)
            {
                return c.R.ToString(CultureInfo.InvariantCulture) + "," + c.G.ToString(CultureInfo.InvariantCulture) + "," + c.B.ToString(CultureInfo.InvariantCulture);
            }
            /// <summary>
            /// Uses the same invariant-culture, comma-separated form as ColorRGB_Text, with alpha
            /// first (A,R,G,B), which is the order Text_ColorARGB expects.
            /// </summary>
            public static string ColorARGB_Text(V4 c)
            {
                return c.A.ToString(CultureInfo.InvariantCulture) + "," + c.R.ToString(CultureInfo.InvariantCulture) + "," + c.G.ToString(CultureInfo.InvariantCulture) + "," + c.B.ToString(CultureInfo.InvariantCulture);
            }
            /// <summary>
            /// Parses the "R,G,B" text written by ColorRGB_Text. Any failure (null input, fewer
            /// than three parts, or a bad number) is swallowed: components parsed before the
            /// failure keep their values, and the rest keep those of a new V3. Parts after the
            /// third are ignored.
            /// </summary>
            public static V3 Text_ColorRGB(string s)
            {
                V3 c = new V3();
                try
                {
                    string[] vs = s.Split(new char[] { ',' });
                    c.R = float.Parse(vs[0], CultureInfo.InvariantCulture);
                    c.G = float.Parse(vs[1], CultureInfo.InvariantCulture);
                    c.B = float.Parse(vs[2], CultureInfo.InvariantCulture);
                }
                catch { }
                return c;
            }
            /// <summary>
            /// Four-part counterpart of Text_ColorRGB for "A,R,G,B", with the same partial result
            /// on malformed input.
            /// </summary>
            public static V4 Text_ColorARGB(string s)
            {
                V4 c = new V4();
                try
                {
                    string[] vs = s.Split(new char[] { ',' });
                    c.A = float.Parse(vs[0], CultureInfo.InvariantCulture);
                    c.R = float.Parse(vs[1], CultureInfo.InvariantCulture);
                    c.G = float.Parse(vs[2], CultureInfo.InvariantCulture);
                    c.B = float.Parse(vs[3], CultureInfo.InvariantCulture);
                }
                catch { }
                return c;
            }
            /// <summary>
            /// Escapes square brackets so that a tag such as [Edge] is matched literally inside a
            /// regular expression. The tag constants contain no other regex metacharacters.
            /// </summary>
            public static string ToMatchText(string s)
            {
                return s
                    .Replace("[", @"\[")
                    .Replace("]", @"\]");
            }

            /// <summary>
            /// Returns true when the trimmed text starts with the header tag in any letter case;
            /// anything may follow the tag. A new Regex is built on every call.
            /// </summary>
            public static bool IsMaterialText(string s)
            {
                System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(
                  "^" + ToMatchText(Header) + ".*",
                  System.Text.RegularExpressions.RegexOptions.Compiled
                  | System.Text.RegularExpressions.RegexOptions.IgnoreCase
                  );
                System.Text.RegularExpressions.Match m = reg.Match(s.Trim());
                return m.Success;
            }

            /// <summary>
            /// Writes the header and eight tagged lines, each ended by AppendLine, in the layout
            /// that FromText parses.
            /// </summary>
            public static string ToText(PmxMaterial material)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(ToText(PmdProc.MaterialText.MaterialType.Header, material));
                sb.AppendLine(ToText(PmdProc.MaterialText.MaterialType.Diffuse, material));
                sb.AppendLine(ToText(PmdProc.MaterialText.MaterialType.Specular, material));
                sb.AppendLine(ToText(PmdProc.MaterialText.MaterialType.Ambient, material));
                sb.AppendLine(ToText(PmdProc.MaterialText.MaterialType.Shininess, material));
                sb.AppendLine(ToText(PmdProc.MaterialText.MaterialType.Edge, material));
                sb.AppendLine(ToText(PmdProc.MaterialText.MaterialType.Toon, material));
                sb.AppendLine(ToText(PmdProc.MaterialText.MaterialType.Texture, material));
                sb.AppendLine(ToText(PmdProc.MaterialText.MaterialType.Sphere, material));
                return sb.ToString();
            }
            /// <summary>
            /// Formats one tagged line. Colors use the invariant culture, whereas Power and
            /// EdgeSize use the current culture's ToString, which matches the culture-default
            /// parsing in FromText. Toon, texture and sphere names are wrapped in double quotes.
            /// </summary>
            public static string ToText(MaterialType type, PmxMaterial material)
            {
                string s = "";
                switch (type)
                {
                    case MaterialType.Header: s = Header; break;
                    case MaterialType.Diffuse: s = Diffuse + " " + PmdProc.MaterialText.ColorARGB_Text(material.Diffuse); break;
                    case MaterialType.Specular: s = Specular + " " + PmdProc.MaterialText.ColorRGB_Text(material.Specular); break;
                    case MaterialType.Ambient: s = Ambient + " " + PmdProc.MaterialText.ColorRGB_Text(material.Ambient); break;
                    case MaterialType.Shininess: s = Shininess + " " + material.Power.ToString(); break;
                    case MaterialType.Edge: s = Edge + " " + material.EdgeSize.ToString(); break;
                    case MaterialType.Toon: s = Toon + " \"" + material.Toon + "\""; break;
                    case MaterialType.Texture: s = Texture + " \"" + material.Tex + "\""; break;
                    case MaterialType.Sphere: s = Sphere + " \"" + material.Sphere + "\""; break;
                    default: break;
                }
                return s;
            }

            /// <summary>
            /// Updates the given material in place and returns that same object, or returns null
            /// without touching it when the header is missing. Each tag is searched for
            /// independently in the trimmed text, and only its first occurrence counts. A tag that
            /// is absent, or a number that fails to parse, leaves its field unchanged; malformed
            /// color text instead replaces the color with a partially filled value.
            /// </summary>
            public static PmxMaterial FromText(PmxMaterial material, string s)
            {
                if (!IsMaterialText(s)) return null;
                // テクスチャーは"で区切ってエンドポイントとする
                string pdif = ToMatchText(Diffuse) + @"\s*(?<dif>[^\n\[$]+)";
                string pspe = ToMatchText(Specular) + @"\s*(?<spe>[^\n\[$]+)";
                string pamb = ToMatchText(Ambient) + @"\s*(?<amb>[^\n\[$]+)";
                string pshn = ToMatchText(Shininess) + @"\s*(?<shine>[^\n\[$]+)";
                string pedg = ToMatchText(Edge) + @"\s*(?<edge>[^\n\[$]+)";
                // A quoted name is captured from the opening quote to the next quote, so "" yields
                // an empty name; if no closing quote follows, the rest of the text is taken.
                string ptn = ToMatchText(Toon) + @"\s*""(?<toon>[^""]*)";
                string ptex = ToMatchText(Texture) + @"\s*""(?<tex>[^""]*)";
                string psph = ToMatchText(Sphere) + @"\s*""(?<sph>[^""]*)";
                System.Text.RegularExpressions.RegexOptions opt =
                    System.Text.RegularExpressions.RegexOptions.Compiled |
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase |
                    System.Text.RegularExpressions.RegexOptions.Multiline;
                System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(pdif, opt);
                System.Text.RegularExpressions.Match m = reg.Match(s.Trim());
                if (m.Groups["dif"].Success) material.Diffuse = PmdProc.MaterialText.Text_ColorARGB(m.Groups["dif"].Value);
                reg = new System.Text.RegularExpressions.Regex(pspe, opt);
                m = reg.Match(s.Trim());
                if (m.Groups["spe"].Success) material.Specular = PmdProc.MaterialText.Text_ColorRGB(m.Groups["spe"].Value);
                reg = new System.Text.RegularExpressions.Regex(pamb, opt);
                m = reg.Match(s.Trim());
                if (m.Groups["amb"].Success) material.Ambient = PmdProc.MaterialText.Text_ColorRGB(m.Groups["amb"].Value);
                reg = new System.Text.RegularExpressions.Regex(pshn, opt);
                m = reg.Match(s.Trim());
                if (m.Groups["shine"].Success)
                {
                    // Power is parsed with the current culture, the same culture ToText wrote it
                    // in; a failed parse keeps the old value.
                    try { material.Power = float.Parse(m.Groups["shine"].Value); }
                    catch { }
                }
                reg = new System.Text.RegularExpressions.Regex(pedg, opt);
                m = reg.Match(s.Trim());
                if (m.Groups["edge"].Success)
                {
                    try { material.EdgeSize = int.Parse(m.Groups["edge"].Value); }
                    catch { }
                }
                reg = new System.Text.RegularExpressions.Regex(ptn, opt);
                m = reg.Match(s.Trim());
                if (m.Groups["toon"].Success)
                {
                    try { material.Toon = m.Groups["toon"].Value; }
                    catch { }
                }
                reg = new System.Text.RegularExpressions.Regex(ptex, opt);
                m = reg.Match(s.Trim());
                if (m.Groups["tex"].Success) material.Tex = m.Groups["tex"].Value;
                reg = new System.Text.RegularExpressions.Regex(psph, opt);
                m = reg.Match(s.Trim());
                if (m.Groups["sph"].Success) material.Sphere = m.Groups["sph"].Value;
                return material;
            }
            /// <summary>
            /// Has one member per line that ToText(MaterialType, ...) can emit; ToText(PmxMaterial)
            /// writes them in this declaration order.
            /// </summary>
            public enum MaterialType { Header, Diffuse, Specular, Ambient, Shininess, Edge, Toon, Texture, Sphere }
        }
        #endregion

        #region PMDテキスト
        public static partial class PMDText
        {
            /// <summary>
            /// Readers compare a whole untrimmed line with this value, so the placeholder is
            /// recognised only when it appears exactly as written, leading space included.
            /// </summary>
            public static string NullText = " [Null]"; //テキストの「間隔」を取りながら存在確認もしたいので適当に前に空白を入れました。

            #region ボーン
            /// <summary>
            /// Each bone is a block of seven lines: name, English name, PMD bone kind as an
            /// integer, parent name, target bone name (or the axis "x,y,z" for twist bones), tail
            /// flag, and position "x,y,z". Missing references are written as NullName.
            /// </summary>
            public static class Bone
            {
                /// <summary>
                /// The kind, target bone and tail flag come from PmxConvert's nearest PMD
                /// equivalent of the PMX bone; if GetPmdBonePara reports failure, the bone's own
                /// To_Bone is used as the target. Numbers are written in the invariant culture. Any
                /// exception, such as an out-of-range boneIndex, yields an empty string.
                /// </summary>
                public static string ToText(Pmx pmx, int boneIndex)
                {
                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        PmxBone bone = pmx.BoneList[boneIndex];
                        string str = bone.Name;
                        if (str == "") str = PmdProc.PMDText.NullText;
                        sb.AppendLine(str);
                        str = bone.NameE;
                        if (str == "") str = PmdProc.PMDText.NullText;
                        sb.AppendLine(str);
                        PMD_Bone.KindType t = PmxConvert.GetNearPmdBoneKind(bone);
                        sb.AppendLine(((int)t).ToString());
                        str = PMDText.Bone.NullName;
                        if (bone.Parent >= 0) str = pmx.BoneList[bone.Parent].Name;
                        sb.AppendLine(str);
                        int toboneIndex, tailFlag;
                        if (!PmxConvert.GetPmdBonePara(bone, t, out toboneIndex, out tailFlag))
                            toboneIndex = bone.To_Bone;
                        str = PMDText.Bone.NullName;
                        if (t == PMD_Bone.KindType.Twist)
                            str = bone.Axis.X.ToString(CultureInfo.InvariantCulture) + "," + bone.Axis.Y.ToString(CultureInfo.InvariantCulture) + "," + bone.Axis.Z.ToString(CultureInfo.InvariantCulture);
                        else if (toboneIndex >= 0) str = pmx.BoneList[toboneIndex].Name;
                        sb.AppendLine(str);
                        sb.AppendLine(tailFlag.ToString());
                        str = bone.Position.X.ToString(CultureInfo.InvariantCulture) + "," + bone.Position.Y.ToString(CultureInfo.InvariantCulture) + "," + bone.Position.Z.ToString(CultureInfo.InvariantCulture);
                        sb.AppendLine(str);
                        return sb.ToString();
                    }
                    catch { return ""; }
                }
                /// <summary>
                /// Rebuilds a bone from one seven-line block. indexTable maps every known bone name
                /// to its final index, including the names of blocks not yet read, so a parent or
                /// target may refer to a bone defined later in the same text; names not in the
                /// table become −1. The kind line is read after the target and tail lines because
                /// SetPmxBoneFromKind needs both. An unparsable kind leaves kind at 0 and skips
                /// that call. Any exception, such as a block shorter than seven lines, yields null.
                /// </summary>
                public static PmxBone FromText_Unit(Pmx pmd, string[] lines, Dictionary<string, int> indexTable)
                {
                    try
                    {
                        PmxBone bone = new PmxBone();
                        string str = lines[0];
                        if (str == PmdProc.PMDText.NullText) str = "";
                        bone.Name = str.Trim();
                        str = lines[1];
                        if (str == PmdProc.PMDText.NullText) str = "";
                        bone.NameE = str.Trim();
                        // Parent, target and tail lines are trimmed before lookup, so surrounding
                        // spaces in the block have no effect.
                        str = lines[3].Trim();
                        bone.Parent = -1;
                        if (str != PMDText.Bone.NullName && indexTable.ContainsKey(str))
                            bone.Parent = indexTable[str];
                        str = lines[4].Trim();
                        bone.SetFlag(PmxBone.BoneFlags.ToBone, true);
                        bone.To_Bone = -1;
                        int toboneIndex = -1;
                        if (str != PMDText.Bone.NullName && indexTable.ContainsKey(str))
                        {
                            toboneIndex = indexTable[str];
                            // Only an index above 0 is stored in To_Bone, whereas
                            // SetPmxBoneFromKind receives the raw toboneIndex, which can be 0.
                            if (toboneIndex > 0) bone.To_Bone = toboneIndex;
                        }
                        str = lines[5].Trim();
                        int tailFlag;
                        int tailOffsetIndex = -1;
                        if (int.TryParse(str, out tailFlag)) tailOffsetIndex = tailFlag;
                        str = lines[2].Trim();
                        int kind; //種類
                        if (int.TryParse(str, out kind))
                            PmxConvert.SetPmxBoneFromKind(bone, (PMD_Bone.KindType)kind, toboneIndex, tailOffsetIndex);
                        if (kind == (int)PMD_Bone.KindType.Twist)
                        {
                            #region ねじり回転
                            string[] vs = lines[4].Trim().Split(new char[] { ',' });
                            if (vs.Length == 3)
                            {
                                str = vs[0];
                                float f;
                                if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) bone.Axis.X = f;
                                str = vs[1];
                                if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) bone.Axis.Y = f;
                                str = vs[2];
                                if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) bone.Axis.Z = f;
                            }
                            #endregion
                        }
                        // The position must have exactly three comma-separated parts; otherwise it
                        // is left as a new PmxBone has it.
                        string[] vs2 = lines[6].Split(new char[] { ',' });
                        if (vs2.Length == 3)
                        {
                            str = vs2[0];
                            float f;
                            if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) bone.Position.X = f;
                            str = vs2[1];
                            if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) bone.Position.Y = f;
                            str = vs2[2];
                            if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) bone.Position.Z = f;
                        }
                        return bone;
                    }
                    catch { return null; }
                }
                /// <summary>
                /// Parses several bone blocks and returns new bones for the caller to append; pmx
                /// itself is only read. The final line always closes a block, so text that does not
                /// end with a blank line is still read. A block whose name already exists in pmx,
                /// or repeats an earlier block, is dropped, and new names get indices counting up
                /// from BoneList.Count in block order. For example, with 10 existing bones and the
                /// blocks A, B, A, bone A gets index 10, B gets 11, and the second A is ignored.
                /// </summary>
                public static List<PmxBone> FromText(Pmx pmx, string[] lines)
                {
                    try
                    {
                        int n = pmx.BoneList.Count;
                        Dictionary<string, int> dicIndex = new Dictionary<string, int>(n);
                        // If pmx contains duplicate names, the first bone with each name wins.
                        for (int t = 0; t < n; t++)
                        {
                            string str = pmx.BoneList[t].Name;
                            if (!dicIndex.ContainsKey(str)) dicIndex.Add(str, t);
                        }
                        List<PmxBone> list = new List<PmxBone>();
                        #region ラインセットリスト作成
                        int i = 0; int q = lines.Length; int v = q - 1;
                        bool flag = false;
                        List<string> us = new List<string>();
                        List<List<string>> rs = new List<List<string>>();
                        for (; i < q; i++)
                        {
                            // Only a truly empty string separates blocks; a line of spaces is kept
                            // as block content. Consecutive empty lines flush an empty list, which
                            // is skipped.
                            if (lines[i] == "") flag = true;
                            else if (i == v)
                            {
                                us.Add(lines[i]);
                                flag = true;
                            }
                            else us.Add(lines[i]);
                            if (flag)
                            {
                                if (us.Count > 0)
                                {
                                    rs.Add(us);
                                    us = new List<string>();
                                }
                                flag = false;
                            }
                        }
                        #endregion
                        int count = pmx.BoneList.Count;
                        n = rs.Count;
                        // All new names are registered before any block is converted, which is
                        // what allows a bone to reference a bone that appears later in the text.
                        for (int j = 0; j < n; j++)
                        {
                            us = rs[j];
                            string name = us[0].Trim();
                            if (!dicIndex.ContainsKey(name)) dicIndex.Add(name, count++);
                            else rs[j] = null;
                        }
                        for (int j = 0; j < n; j++)
                        {
                            us = rs[j];
                            if (us == null) continue;
                            PmxBone bone = FromText_Unit(pmx, us.ToArray(), dicIndex);
                            if (bone != null) list.Add(bone);
                        }
                        return list;
                    }
                    catch { return null; }
                }
                public static string NullName = "-";
            }
            #endregion

            #region IK
            /// <summary>
            /// Each IK block lists the IK bone's name, "loopCount,angle", the target bone name (or
            /// NullName), and one line per link bone name. Reading a block applies it to an
            /// existing bone of that name rather than creating a new bone.
            /// </summary>
            public static class IK
            {
                /// <summary>
                /// Link bones whose index is out of range are omitted rather than written as
                /// NullName. The angle uses the invariant culture, and any exception returns an
                /// empty string.
                /// </summary>
                public static string ToText(Pmx pmx, PmxBone ikBone)
                {
                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine(ikBone.Name);
                        PmxIK ik = ikBone.IK;
                        string s1 = ik.LoopCount.ToString();
                        string s2 = ik.Angle.ToString(CultureInfo.InvariantCulture);
                        sb.AppendLine(s1 + "," + s2);
                        if (PmdProc.IsInRange(pmx.BoneList, ik.Target))
                            sb.AppendLine(pmx.BoneList[ik.Target].Name);
                        else sb.AppendLine(PmdProc.PMDText.IK.NullName);
                        int n = ik.LinkList.Count;
                        for (int i = 0; i < n; i++)
                        {
                            int q = ik.LinkList[i].Bone;
                            if (PmdProc.IsInRange(pmx.BoneList, q)) sb.AppendLine(pmx.BoneList[q].Name);
                        }
                        return sb.ToString();
                    }
                    catch { return ""; }
                }
                public static bool FromText_Unit(Pmx pmx, string[] lines)
                {
                    try
                    {
                        Dictionary<string, int> dicIndex = new Dictionary<string, int>();
                        int n = pmx.BoneList.Count;
                        for (int i = 0; i < n; i++)
                        {
                            string str = pmx.BoneList[i].Name;
                            if (!dicIndex.ContainsKey(str)) dicIndex.Add(str, i);
                        }
                        bool b1 = !dicIndex.ContainsKey(lines[0].Trim());
                        bool b2 = !dicIndex.ContainsKey(lines[2].Trim());
                        if (b1 || b2) return false;
                        int index = dicIndex[lines[0].Trim()];
                        if (!PmdProc.IsInRange(pmx.BoneList, index)) return false;
                        PmxBone bone = pmx.BoneList[index];
                        bone.SetFlag(PmxBone.BoneFlags.IK, true);
                        bone.IK.Target = dicIndex[lines[2].Trim()];
                        string[] vs0 = lines[1].Split(new char[] { ',' });
                        bone.IK.LoopCount = int.Parse(vs0[0].Trim());
                        bone.IK.Angle = float.Parse(vs0[1].Trim(), CultureInfo.InvariantCulture);
                        bone.IK.LinkList.Clear();
                        n = lines.Length - 3;
                        for (int i = 0; i < n; i++)
                        {
                            string name = lines[i + 3].Trim();
                            if (dicIndex.ContainsKey(name))
                            {
                                bone.IK.LinkList.Add(new PmxIK.IKLink() { Bone = dicIndex[name] });
                                // The link just added is the last entry in the list, so its index
                                // is Count − 1.
                                PmxConvert.SetPmxIKAngleFromName(bone.IK.LinkList[bone.IK.LinkList.Count - 1], name);
                            }
                        }
                        return true;
                    }
                    catch { return false; }
                }
                /// <summary>
                /// Splits the lines into blocks at empty lines, as Bone.FromText does, and applies
                /// each block to pmx immediately. The results of individual blocks are ignored, so
                /// true only means that no exception escaped, not that any bone changed.
                /// </summary>
                public static bool FromText(Pmx pmx, string[] lines)
                {
                    try
                    {
                        int i = 0; int q = lines.Length; int v = q - 1;
                        bool flag = false;
                        List<string> us = new List<string>();
                        for (; i < q; i++)
                        {
                            if (lines[i] == "") flag = true;
                            else if (i == v)
                            {
                                us.Add(lines[i]);
                                flag = true;
                            }
                            else us.Add(lines[i]);
                            if (flag)
                            {
                                if (us.Count > 0)
                                {
                                    // ToArray copies the block before us is cleared and reused for
                                    // the next block.
                                    FromText_Unit(pmx, us.ToArray());
                                    us.Clear();
                                }
                                flag = false;
                            }
                        }
                        return true;
                    }
                    catch { return false; }
                }
                public static string NullName = "-";
            }
            #endregion

            #region 表示枠
            /// <summary>
            /// Each display-frame block holds the frame name, its English name, and then one line
            /// per bone element; empty names are written as NullText.
            /// </summary>
            public static class FrameNode
            {
                /// <summary>
                /// Only bone elements are written; other element types and out-of-range bone
                /// indices are skipped. Any exception returns an empty string.
                /// </summary>
                public static string ToText(Pmx pmx, PmxNode node)
                {
                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        string str = node.Name;
                        if (str == "") str = PmdProc.PMDText.NullText;
                        sb.AppendLine(str);
                        str = node.NameE;
                        if (str == "") str = PmdProc.PMDText.NullText;
                        sb.AppendLine(str);
                        int n = node.ElementList.Count;
                        for (int i = 0; i < n; i++) if (node.ElementList[i].ElementType == PmxNode.ElementType.Bone)
                            {
                                int q = node.ElementList[i].Index;
                                if (PmdProc.IsInRange(pmx.BoneList, q))
                                {
                                    str = pmx.BoneList[node.ElementList[i].Index].Name;
                                    if (str == "") str = PmdProc.PMDText.NullText;
                                    sb.AppendLine(str);
                                }
                            }
                        return sb.ToString();
                    }
                    catch { return ""; }
                }
                /// <summary>
                /// Builds a new frame from one block; pmx itself is only read. Bone lines are
                /// resolved by trimmed name, where the first bone with a given name wins, and names
                /// that are not found are dropped. A NullText line becomes the empty name, which
                /// resolves to the first bone whose name is empty, matching what ToText writes for
                /// such bones. Returns null on any exception, such as a block with fewer than two
                /// lines.
                /// </summary>
                public static PmxNode FromText_Unit(Pmx pmx, string[] lines)
                {
                    try
                    {
                        Dictionary<string, int> dicIndex = new Dictionary<string, int>();
                        int n = pmx.BoneList.Count;
                        for (int i = 0; i < n; i++)
                        {
                            string str = pmx.BoneList[i].Name;
                            if (!dicIndex.ContainsKey(str)) dicIndex.Add(str, i);
                        }
                        PmxNode node = new PmxNode();
                        node.Name = lines[0];
                        if (node.Name == PmdProc.PMDText.NullText) node.Name = "";
                        node.Name = node.Name.Trim();
                        node.NameE = lines[1];
                        if (node.NameE == PmdProc.PMDText.NullText) node.NameE = "";
                        node.NameE = node.NameE.Trim();
                        n = lines.Length;
                        for (int i = 2; i < n; i++)
                        {
                            string str = lines[i];
                            if (str == PmdProc.PMDText.NullText) str = "";
                            str = str.Trim();
                            if (dicIndex.ContainsKey(str))
                                node.ElementList.Add(new PmxNode.NodeElement()
                                {
                                    ElementType = PmxNode.ElementType.Bone,
                                    Index = dicIndex[str]
                                });
                        }
                        return node;
                    }
                    catch { return null; }
                }
                /// <summary>
                /// Parses every frame block, splitting at empty lines like the other readers, and
                /// returns the frames for the caller to add. Blocks that fail to convert are
                /// skipped, and the name table is rebuilt for each block.
                /// </summary>
                public static List<PmxNode> FromText(Pmx pmx, string[] lines)
                {
                    try
                    {
                        List<PmxNode> list = new List<PmxNode>();
                        #region ラインセットリスト作成
                        int i = 0; int q = lines.Length; int v = q - 1;
                        bool flag = false;
                        List<string> us = new List<string>();
                        for (; i < q; i++)
                        {
                            if (lines[i] == "") flag = true;
                            else if (i == v)
                            {
                                us.Add(lines[i]);
                                flag = true;
                            }
                            else us.Add(lines[i]);
                            if (flag)
                            {
                                if (us.Count > 0)
                                {
                                    PmxNode node = FromText_Unit(pmx, us.ToArray());
                                    if (node != null) list.Add(node);
                                    us.Clear();
                                }
                                flag = false;
                            }
                        }
                        #endregion
                        return list;
                    }
                    catch { return null; }
                }
            }
            #endregion
        }
        #endregion
    }
}
