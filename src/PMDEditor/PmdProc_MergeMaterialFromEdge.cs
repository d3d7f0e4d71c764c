/*
 * Splits model triangles along a line given by two 2D end points, using the projected vertex
 * positions in projPos. Execute first collects the faces built from those vertices. It can keep
 * only front-facing faces and only faces inside a material mask, then works on their edges, three
 * per face. SetCutRateFromCutLine gives each edge a crossing rate, and faces whose three rates are
 * all negative are dropped. Each crossing edge without a share parent gets one new interpolated
 * vertex appended to the model, while shared edges reuse the parent's vertex if it already has
 * one. Faces with one or two cut edges are passed to the RepairFace methods. EdgeCutContext
 * carries this object and the vertex-to-position table handed to SetCutRateFromCutLine.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PMDEditor
{
    public static partial class PmdProc
    {
        /// <summary>
        /// 画面上のカット線による面の分割
        /// </summary>
        public sealed partial class EdgeCutSplit
        {
            public Pmx pmx;
            /// <summary>
            /// Each entry pairs a model vertex index with its projected position. Indices must be
            /// distinct, because both the onlyFaced table and v2ixTable are filled with
            /// Dictionary.Add, which throws on a duplicate key.
            /// </summary>
            public VertexIndexPosition[] projPos;
            /// <summary>
            /// End points of the cut line, passed with projPos to SetCutRateFromCutLine for every
            /// edge.
            /// </summary>
            public SlimDX.Vector2 cutLineSt;
            public SlimDX.Vector2 cutLineEd;
            /// <summary>
            /// When not null, this array is passed to EnumSelectedMaterialFaces, and only faces in
            /// the returned set are cut. When onlyFaced is set, faces whose projected normal does
            /// not point toward positive Z are dropped.
            /// </summary>
            public int[] maskFaces;
            public bool onlyFaced;

            //エッジ切りの実行
            public void Execute(Pmx pmx0)
            {
                EdgeCutContext context = new EdgeCutContext();
                context.Owner = this;

                //作業用
                int[] faceIndices = new int[projPos.Length];
                for (int i = 0; i < projPos.Length; i++) faceIndices[i] = projPos[i].Index;
                // faces holds positions in the flat FaceList, three consecutive entries per
                // triangle. The loops below read them as faces[i], faces[i + 1] and faces[i + 2].
                int[] faces = PmdProc.GetFaceIndex_Vertex(pmx, faceIndices);

                //裏面を除外する
                if (onlyFaced)
                {
                    Dictionary<int, int> vx2id = new Dictionary<int, int>(projPos.Length);
                    for (int i = 0; i < projPos.Length; i++) vx2id.Add(projPos[i].Index, i);

                    List<int> fx = new List<int>(faces.Length);
                    // A triangle survives only if all three of its corners appear in projPos and
                    // its projected normal has Z greater than zero. A face with a corner outside
                    // projPos is dropped as well, even if it faces forward.
                    for (int i = 0; i < faces.Length; i += 3)
                    {
                        int f0 = pmx.FaceList[faces[i]];
                        int f1 = pmx.FaceList[faces[i + 1]];
                        int f2 = pmx.FaceList[faces[i + 2]];

                        if (vx2id.ContainsKey(f0) && vx2id.ContainsKey(f1) && vx2id.ContainsKey(f2))
                        {
                            SlimDX.Vector3 v0 = projPos[vx2id[f0]].Position;
                            SlimDX.Vector3 v1 = projPos[vx2id[f1]].Position;
                            SlimDX.Vector3 v2 = projPos[vx2id[f2]].Position;

                            //法線を得て、裏面ならば除外する
                            SlimDX.Vector3 fn = PmdProc.GetFaceNormal(v0, v1, v2);

                            if (fn.Z > 0.0f)
                            {
                                fx.Add(faces[i]);
                                fx.Add(faces[i + 1]);
                                fx.Add(faces[i + 2]);
                            }
                        }
                    }

                    faces = fx.ToArray();
                }

                //作業用
                Dictionary<int, PmxFace> faceIndex2Obj = new Dictionary<int, PmxFace>(pmx.FaceList.Count);
                // Keys are the FaceList position of each face's first corner, counted material by
                // material in list order. The second face overall gets key 3, the third gets key
                // 6. These keys match FaceList only when the faces are stored back to back in
                // material order.
                int ff_ix = 0;
                for (int i = 0; i < pmx.MaterialList.Count; i++)
                {
                    for (int j = 0; j < pmx.MaterialList[i].FaceList.Count; j++)
                    {
                        faceIndex2Obj.Add(ff_ix * 3, pmx.MaterialList[i].FaceList[j]);
                        ff_ix++;
                    }
                }


                //辞書作成
                int vxCount = projPos.Length;

                //辞書を作成していく
                context.v2ixTable = new Dictionary<PmxVertex, int>(vxCount);
                // Maps each candidate vertex object to its position in projPos. The table is
                // handed to SetCutRateFromCutLine together with projPos.
                for (int i = 0; i < vxCount; i++)
                    context.v2ixTable.Add(pmx.VertexList[projPos[i].Index], i);


                //面取得
                List<PmxFace> _fx = new List<PmxFace>(pmx.FaceList.Count / 3);
                if(maskFaces == null)
                {
                    // faces[i] is always the first corner of a triangle here, so it matches a key
                    // built above.
                    for (int i = 0; i < faces.Length; i += 3)
                        _fx.Add(faceIndex2Obj[faces[i]]);
                }
                else
                {
                    // The mask is turned into a dictionary used only as a set, so each candidate
                    // face is tested in constant time. Faces outside the mask are skipped.
                    PmxFace[] maskedFaces = PmdProc.EnumSelectedMaterialFaces(pmx, maskFaces);

                    //検索を高速にするために面を辞書化しておく
                    Dictionary<PmxFace, int> faceObj2Index = new Dictionary<PmxFace, int>(maskedFaces.Length);
                    for (int i = 0; i < maskedFaces.Length; i++)
                        faceObj2Index.Add(maskedFaces[i],0);

                    for (int i = 0; i < faces.Length; i += 3)
                    {
                        PmxFace fx = faceIndex2Obj[faces[i]];
                        if(faceObj2Index.ContainsKey(fx))
                            _fx.Add(fx);
                    }                    
                }
                PmxFace[] unitFaces = _fx.ToArray();

                //作業用のエッジ情報をもたせた面情報を生成する
                PmxEdgeInfo[] workEdges = PmxEdgeInfo.GetEdges(pmx, unitFaces);

                //カットに該当するエッジの判定
                Action<PmxEdgeInfo> up_edge = e => PmdProc.SetCutRateFromCutLine(e, projPos, context.v2ixTable, cutLineSt, cutLineEd);

                //線分をまたぐエッジ以外を除外する(IsCrossの結果がマイナスならダメ)
                List<PmxEdgeInfo> __wx = new List<PmxEdgeInfo>(workEdges.Length);

                // Edges are kept or dropped as whole triplets, so workEdges stays aligned at three
                // per face for SetShareParent and for the repair loop.
                for (int i = 0; i < workEdges.Length; i += 3)
                {
                    PmxEdgeInfo e0 = workEdges[i];
                    PmxEdgeInfo e1 = workEdges[i + 1];
                    PmxEdgeInfo e2 = workEdges[i + 2];

                    up_edge(e0);
                    up_edge(e1);
                    up_edge(e2);

                    //対象無しの場合は切りなし
                    if (e0.CrossRate < 0.0f && e1.CrossRate < 0.0f && e2.CrossRate < 0.0f)
                        continue;

                    //ひとつでもマッチするなら含める
                    __wx.Add(e0);
                    __wx.Add(e1);
                    __wx.Add(e2);
                }

                //対象選定後
                workEdges = __wx.ToArray();

                //共有部分の設定はエッジの段階で行っておく
                PmxEdgeInfo.SetShareParent(workEdges);

                //共有がなければ頂点を追加しておく
                for (int i = 0; i < workEdges.Length; i++)
                {
                    // An edge with a share parent takes the parent's crossing vertex when the
                    // parent already has one. Two faces cut along a common edge therefore get one
                    // new vertex instead of two, and nothing is added to the model for the child
                    // edge.
                    PmxEdgeInfo edgeInfo = workEdges[i];

                    {
                        if (edgeInfo.ShareParent != null)
                        {
                            if (edgeInfo.ShareParent.CrossVertex != null)
                                edgeInfo.CrossVertex = edgeInfo.ShareParent.CrossVertex;
                        }
                        else//通常はここ。共有関係にない場合は頂点を生成する必要がある
                        {
                            //後続の面補修部分で、切れ込み頂点は必ず発生するので、ここで追加しておく
                            if (edgeInfo.CrossRate >= 0.0f)
                            {
                                // The new vertex is interpolated between the edge's ends by
                                // CrossRate and appended to the end of VertexList, so every vertex
                                // index already in use keeps its meaning.
                                edgeInfo.CrossVertex = PmxEdgeInfo.GetInterVertex(edgeInfo.Vertex0, edgeInfo.Vertex1, edgeInfo.CrossRate);
                                pmx.VertexList.Add(edgeInfo.CrossVertex);
                            }
                            else
                                edgeInfo.CrossVertex = null;
                        }
                    }
                }

                //ここで3つ1組のエッジ情報を面情報にする
                for (int i = 0; i < workEdges.Length; i += 3)
                {
                    PmxEdgeInfo[] e = new PmxEdgeInfo[] { workEdges[i], workEdges[i + 1], workEdges[i + 2] };

                    // Counts the edges that ended up with a crossing vertex. For example cut, not
                    // cut, cut gives 2 and goes to RepairFace_CutEdge2. A count of 1 goes to
                    // RepairFace_CutEdge1, and a count of 0 or 3 leaves the face unchanged.
                    int eCross;
                    if (e[0].CrossVertex == null)
                        eCross = 0;
                    else
                        eCross = 1;

                    int cCross;
                    if (e[1].CrossVertex == null)
                        cCross = 0;
                    else
                        cCross = 1;

                    int sum = eCross + cCross;

                    int _cSum;
                    if (e[2].CrossVertex == null)
                        _cSum = 0;
                    else
                        _cSum = 1;

                    int cs = sum + _cSum;

                    //面修正を行う
                    if (cs == 1)
                        RepairFace_CutEdge1(e);
                    else if (cs == 2)
                        RepairFace_CutEdge2(e);
                }
            }

            
            public sealed partial class EdgeCutContext
            {
                //最後の面整え用面変換で使用する辞書
                //共有頂点の処理がややこしいので、追加した
                //頂点から追加した頂点配列へのマッピングの辞書
                public EdgeCutSplit Owner;
                public Dictionary<PmxVertex, int> v2ixTable;
            }

        }
    }
}
