/*
 * Adds primitive shapes to the PMX model held in Target, appending vertices to Target.Vertex and
 * faces to one chosen material. AddPlane computes its grid of positions, UVs and triangles itself;
 * the box, sphere, cylinder, torus and text methods ask SlimDX for a Direct3D9 mesh, turn it into
 * a PMDEditor.Pmx with MeshToPmx, and pass that to AddPrimitive, which offsets the vertices by pos
 * and moves them and the first material's faces into Target. The static SDXDevice is shared by all
 * instances and must be set before any mesh-based method runs. When a bone is given, each added
 * vertex gets it as Bone1 with Weight1 1.0.
 */
using SlimDX;
using PMDEditor;
using PEPlugin;
using Data = PEPlugin.SDX;

namespace PEPlugin.Pmx
{
    /// <summary>
    /// 平面・箱・球・円柱・ドーナツ等のプリミティブ図形の生成を支援するクラスです
    /// </summary>
    public class PXPrimitiveBuilder : IPXPrimitiveBuilder
    {
        /// <summary>
        /// プリミティブ図形を追加するPMXを取得/設定します
        /// </summary>
        public IPXPmx Target { get; set; }
        /// <summary>
        /// 使用するSlimDXデバイスを設定/取得します<para></para>
        /// 使用する前にセットする必要があります
        /// </summary>
        public static SlimDX.Direct3D9.Device SDXDevice { get; set; }

        /// <summary>
        /// コンストラクタです
        /// </summary>
        /// <param name="px">プリミティブ図形を追加するPMX</param>
        public PXPrimitiveBuilder(IPXPmx px)
        {
            Target = px;
        }

        /// <summary>
        /// 平面図形を生成し、指定したPMXのMaterial[material]のFacesに追加します<para></para>
        /// PrimitiveBuilder.SDXDeviceを設定しておく必要があります
        /// </summary>
        /// <param name="material">追記するMaterialのインデックス</param>
        /// <param name="pos">図形を描く基準位置</param>
        /// <param name="width">横の長さ</param>
        /// <param name="height">高さ</param>
        /// <param name="uc">横の分割数</param>
        /// <param name="vc">縦の分割数</param>
        /// <param name="dir">平面が向く方向[ X:0, Y:1, Z:2 ]</param>
        /// <param name="uv">UVを設定するかどうか</param>
        /// <param name="bone">ウェイトを0.0にした時に位置が変わらないようBONEWEIGHTを設定する(nullで割り当てない)</param>
        public void AddPlane(int material, Data.V3 pos, float width, float height, int uc, int vc, int dir, bool uv, IPXBone bone)
        {
            // The grid has one more vertex than cells along each axis: uc = 2, vc = 1 gives 3 × 2
            // = 6 vertices, stored row by row.
            int vcount = (uc + 1) * (vc + 1);
            Data.V3[] vs = new Data.V3[vcount];
            int vi; int ic = 0;
            for (vi = 0; vi < vc + 1; vi++)
            {
                // Rows run from +height at vi = 0 to -height at vi = vc, and x = -u runs from
                // -width to +width, so the plane spans twice the given width and height; with uc =
                // 2 and width = 1 the x values are -1, 0, 1. With uc or vc at 0 the float division
                // gives non-finite values and no triangles are made.
                float v = height - height * 2 * vi / vc;
                for (int ui = 0; ui < uc + 1; ui++)
                {
                    float u = width - width * 2 * ui / uc;
                    vs[ic++] = new Data.V3(-u, v, 0.0F);
                }
            }
            // Each cell becomes two triangles of three indices, so uc = 2, vc = 1 needs 12
            // indices.
            int icount = uc * vc * 2 * 3;
            int[] its = new int[icount];

            int uct1 = uc + 1;
            ic = 0;
            for (vi = 0; vi < vc; vi++)
            {
                for (int ui = 0; ui < uc; ui++)
                {
                    // i is the cell's top-left vertex and uct1 the row stride; for uc = 2 the
                    // first cell gives triangles (0, 1, 3) and (1, 4, 3), and every cell uses this
                    // winding.
                    int i = uct1 * vi + ui;
                    its[ic++] = i;
                    its[ic++] = i + 1;
                    its[ic++] = i + uct1;
                    its[ic++] = i + 1;
                    its[ic++] = i + uct1 + 1;
                    its[ic++] = i + uct1;
                }
            }
            IPXVertex[] pvs = new PXVertex[vs.Length];
            for (int i = 0; i < vs.Length; i++)
            {
                IPXVertex pv = new PXVertex();
                // dir picks the plane: 0 keeps the grid in X-Y facing -Z, 1 maps grid y to Z at
                // height 0 facing +Y, 2 maps grid x to Z at X 0 facing +X; any other value leaves
                // Position and Normal as the PXVertex constructor set them.
                switch (dir)
                {
                    case 0: //X
                        pv.Position = new Data.V3(vs[i]);
                        pv.Normal = new Data.V3(0, 0, -1);
                        break;
                    case 1: //Y
                        pv.Position = new Data.V3(vs[i].X, 0, vs[i].Y);
                        pv.Normal = new Data.V3(0, 1, 0);
                        break;
                    case 2: //Z
                        pv.Position = new Data.V3(0, vs[i].Y, vs[i].X);
                        pv.Normal = new Data.V3(1, 0, 0);
                        break;
                }
                Data.V3 v = new Data.V3(pv.Position);
                pv.Position = (Data.V3)(v.ToVector3() + new Data.V3(pos).ToVector3()); //Posを自分に反映される様に設定
                if (bone != null)
                {
                    // Bone1 with Weight1 1.0 binds the vertex wholly to that bone; without a bone
                    // no weight is written.
                    pv.Bone1 = bone;
                    pv.Weight1 = 1.0F;
                }
                // The vertex enters Target now and is also kept in pvs, so the UV pass and the
                // faces below can reach it by grid index.
                this.Target.Vertex.Add(pv);
                pvs[i] = pv;
            }
            ic = 0;
            if (uv)
            {
                for (vi = 0; vi < vc + 1; vi++)
                {
                    // UVs follow the same row-major order as the positions, so ic again matches
                    // each vertex; U goes 0 to 1 across a row and V goes from 0 on the +height row
                    // to 1 on the -height row.
                    float v = (float)vi / (vc);
                    for (int ui = 0; ui < uc + 1; ui++)
                    {
                        float u = (float)ui / (uc);
                        pvs[ic++].UV = new Data.V2(u, v);
                    }
                }
            }
            // Faces hold the vertex objects from pvs directly, not indices, and go into
            // Target.Material[material], which must already exist.
            for (vi = 0; vi < its.Length; vi += 3)
            {
                IPXFace pf = new PXFace();
                pf.Vertex1 = pvs[its[vi]];
                pf.Vertex2 = pvs[its[vi + 1]];
                pf.Vertex3 = pvs[its[vi + 2]];
                Target.Material[material].Faces.Add(pf);
            }
        }
        /// <summary>
        /// メッシュをPMX化します
        /// </summary>
        public PMDEditor.Pmx MeshToPmx(SlimDX.Direct3D9.Mesh mesh)
        {
            // XModel is built on the shared SDXDevice and disposed once DXPmxConvert.FromX has
            // produced the Pmx; the mesh passed in stays with the caller, which disposes it.
            SDXLib.XModel xm = new SDXLib.XModel(SDXDevice);
            xm.Create(mesh);
            PMDEditor.Pmx re = DXPmxConvert.FromX(xm);
            xm.Dispose();
            return re;
        }
        /// <summary>
        /// PMXの形状をプリミティブ図形として追加します
        /// </summary>
        /// <param name="pmx"></param>
        /// <param name="material"></param>
        /// <param name="pos"></param>
        /// <param name="bone"></param>
        public void AddPrimitive(PMDEditor.Pmx pmx, int material, Data.V3 pos, IPXBone bone)
        {
            //必要な物以外は捨てて、位置だけ修正する
            IPXPmx ptmp = new PXPmx(pmx);
            // Each vertex is shifted by pos, optionally bound to the bone, and moved into Target.
            for (int vi = 0; vi < ptmp.Vertex.Count; vi++)
            {
                IPXVertex pv = (PXVertex)ptmp.Vertex[vi];
                pv.Position.X += pos.X;
                pv.Position.Y += pos.Y;
                pv.Position.Z += pos.Z;
                if (bone != null)
                {
                    pv.Bone1 = bone;
                    pv.Weight1 = 1.0F;
                }
                Target.Vertex.Add(pv);
            }
            // Only faces of the wrapper's first material are copied, into
            // Target.Material[material].
            for (int fi=0;fi<ptmp.Material[0].Faces.Count;fi++)
                Target.Material[material].Faces.Add(ptmp.Material[0].Faces[fi]);
        }
        /// <summary>
        /// 箱をPMX化し指定したPMXのメッシュに追加します
        /// </summary>
        /// <param name="material">[pmx]の[material]番目に格納</param>
        /// <param name="pos">[pmx]内での位置座標</param>
        /// <param name="width">幅(x)</param>
        /// <param name="height">高さ(y)</param>
        /// <param name="depth">奥行(z)</param>
        /// <param name="bone">ウェイトを0.0にした時に位置が変わらないようBONEWEIGHTを設定する(nullで割り当てない)</param>
        public void AddBox(int material, Data.V3 pos, float width, float height, float depth, IPXBone bone)
        {
            // The mesh is disposed only after AddPrimitive has taken what it needs; sphere,
            // cylinder, torus and text keep the same create, convert, add, dispose order.
            SlimDX.Direct3D9.Mesh mes = SlimDX.Direct3D9.Mesh.CreateBox(SDXDevice, width, height, depth);
            AddPrimitive(MeshToPmx(mes), material, pos, bone);
            mes.Dispose();
        }
        /// <summary>
        /// 球をPMX化し指定したPMXのメッシュに追加します
        /// </summary>
        /// <param name="material">[pmx]の[material]番目に格納</param>
        /// <param name="pos">[pmx]内での位置座標</param>
        /// <param name="r">半径</param>
        /// <param name="slices">縦方向の分割数</param>
        /// <param name="stacks">横方向の分割数</param>
        /// <param name="bone">ウェイトを0.0にした時に位置が変わらないようBONEWEIGHTを設定する(nullで割り当てない)</param>
        public void AddSphere(int material, Data.V3 pos, float r, int slices, int stacks, IPXBone bone)
        {
            SlimDX.Direct3D9.Mesh mes = SlimDX.Direct3D9.Mesh.CreateSphere(SDXDevice, r, slices, stacks);
            AddPrimitive(MeshToPmx(mes), material, pos, bone);
            mes.Dispose();
        }
        /// <summary>
        /// 円柱をPMX化し指定したPMXのメッシュに追加します
        /// </summary>
        /// <param name="material">[pmx]の[material]番目に格納</param>
        /// <param name="pos">[pmx]内での位置座標</param>
        /// <param name="slices">縦方向の分割数</param>
        /// <param name="stacks">横方向の分割数</param>
        /// <param name="bone">ウェイトを0.0にした時に位置が変わらないようBONEWEIGHTを設定する(nullで割り当てない)</param>
        public void AddCylinder(int material, Data.V3 pos, float r1, float r2, float length, int slices, int stacks, IPXBone bone)
        {
            SlimDX.Direct3D9.Mesh mes = SlimDX.Direct3D9.Mesh.CreateCylinder(SDXDevice, r1, r2, length, slices, stacks);
            AddPrimitive(MeshToPmx(mes), material, pos, bone);
            mes.Dispose();
        }
        /// <summary>
        /// ドーナツをPMX化し指定したPMXのメッシュに追加します
        /// </summary>
        /// <param name="material">[pmx]の[material]番目に格納</param>
        /// <param name="pos">[pmx]内での位置座標</param>
        /// <param name="bone">ウェイトを0.0にした時に位置が変わらないようBONEWEIGHTを設定する(nullで割り当てない)</param>
        public void AddTorus(int material, Data.V3 pos, float r1, float r2, int sides, int rings, IPXBone bone)
        {
            SlimDX.Direct3D9.Mesh mes = SlimDX.Direct3D9.Mesh.CreateTorus(SDXDevice, r1, r2, sides, rings);
            AddPrimitive(MeshToPmx(mes), material, pos, bone);
            mes.Dispose();
        }
        /// <summary>
        /// 文字列をPMX化し指定したPMXのメッシュに追加します
        /// </summary>
        /// <param name="material">[pmx]の[material]番目に格納</param>
        /// <param name="pos">[pmx]内での位置座標</param>
        /// <param name="font">フォント</param>
        /// <param name="text">文字列</param>
        /// <param name="d">偏差</param>
        /// <param name="ex">拡張</param>
        /// <param name="bone">ウェイトを0.0にした時に位置が変わらないようBONEWEIGHTを設定する(nullで割り当てない)</param>
        public void AddText(int material, Data.V3 pos, System.Drawing.Font font, string text, float d, float ex, IPXBone bone)
        {
            // d and ex go to Mesh.CreateText as its deviation and extrusion arguments.
            SlimDX.Direct3D9.Mesh mes = SlimDX.Direct3D9.Mesh.CreateText(SDXDevice, font, text, d, ex);
            PMDEditor.Pmx pmx = MeshToPmx(mes);
            // Glyphs are scaled in X and Y by font.Size / 9 while Z keeps the extrusion depth:
            // font.Size 18 gives sc = 2, turning (0.5, 1, 0.2) into (1, 2, 0.2).
            float sc = font.Size / 9.0F;
            Matrix matrix = Matrix.Scaling(sc, sc, 1);
            for(int i=0;i<pmx.VertexList.Count;i++)
            {
                // Vector3 is a value type, so the transformed result is stored back explicitly.
                Vector3 org = pmx.VertexList[i].Position;
                Vector3 tr = Vector3.TransformCoordinate(org, matrix);
                pmx.VertexList[i].Position = tr;
            }
            // Scaling has already run, so pos itself is not scaled by the font size.
            AddPrimitive(pmx, material, pos, bone);
            mes.Dispose();
        }
    }
}
