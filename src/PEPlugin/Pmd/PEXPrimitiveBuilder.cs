/*
 * Generates simple meshes and appends their vertices and faces to a target PEXPmd, putting all new
 * faces into one chosen material. AddPlane builds a grid directly. The box, sphere, cylinder,
 * torus and text methods instead create a Direct3D mesh on the shared static device, convert it
 * through MeshToPmd, and hand it to AddPrimitive, which offsets the vertices, optionally binds
 * them to one bone and copies them in. SDXDevice must be assigned before any mesh-based call.
 */
using PEPlugin;
using SDXLib;

using SDXVector3 = PEPlugin.SDX.V3;
using SDXVector2 = PEPlugin.SDX.V2;

namespace PEPlugin.Pmd
{
    public class PEXPrimitiveBuilder : IPEXPrimitiveBuilder
    {
        public PEXPmd m_target;
        public PEXPmd Target
        {
            get { return m_target; }
            set { m_target = value; }
        }
        /// <summary>
        /// This field is static, so every builder shares one device.
        /// </summary>
        public static SlimDX.Direct3D9.Device s_device;
        public static SlimDX.Direct3D9.Device SDXDevice
        {
            get { return s_device; }
            set { s_device = value; }
        }

        public PEXPrimitiveBuilder(PEXPmd pex) { Target = pex; }

        /// <summary>
        /// Width and height are half extents. A grid of uc by vc cells spans -width to +width
        /// across and +height to -height down, and is then oriented by dir and moved by pos.
        /// </summary>
        public void AddPlane(int material, IPEVector3 pos, float width, float height, int uc, int vc, int dir, bool uv, IPEXBone bone)
        {
            int usc = uc + 1;
            int vsc = vc + 1;
            SDXVector3[] svs = new SDXVector3[usc * vsc];
            int svi = 0;
            for (int vi = 0; vi < vsc; vi++)
            {
                // Rows fall from +height at vi = 0 to -height at vi = vc; with vc = 2, the rows
                // are at height, 0 and -height.
                float y = height - ((height * 2) * vi) / vc;
                for (int ui = 0; ui < usc; ui++)
                {
                    float x = width - ((width * 2) * ui) / uc;
                    // x falls from width to -width, so negating it runs the columns left to right:
                    // uc = 2 gives -width, 0 and +width.
                    svs[svi++] = new SDXVector3((float)-x, y, 0);
                }
            }
            // Each cell needs six indices for its two triangles; a uc or vc of zero yields no
            // faces.
            int fcnt = uc * vc * 2 * 3;
            int[] sfs = new int[fcnt];
            svi = 0;
            for (int vi = 0; vi < vc; vi++)
            {
                for (int ui = 0; ui < uc; ui++)
                {
                    // vx0 is the cell's top-left grid point. With uc = vc = 1 (usc = 2), the
                    // triangles are 0,1,2 and 1,3,2, which share the 1–2 diagonal.
                    int vx0 = usc * vi + ui;
                    sfs[svi++] = vx0;
                    sfs[svi++] = vx0 + 1;
                    sfs[svi++] = vx0 + usc;
                    sfs[svi++] = vx0 + 1;
                    sfs[svi++] = vx0 + usc + 1;
                    sfs[svi++] = vx0 + usc;
                }
            }
            IPEXVertex[] svrs = new IPEXVertex[svs.Length];
            for (int svsi = 0; svsi < svs.Length; svsi++)
            {
                IPEXVertex vx = new PEXVertex();
                // dir 0 keeps the grid in the XY plane facing -Z, 1 lays it in XZ at Y = 0 facing
                // +Y, and 2 lays it in YZ at X = 0 facing +X. Any other value sets neither
                // position nor normal.
                switch (dir)
                {
                    case 0:
                        vx.Position = new SDXVector3(svs[svsi]);
                        vx.Normal = new SDXVector3(0, 0, -1);
                        break;
                    case 1:
                        vx.Position = new SDXVector3(svs[svsi].X, 0, svs[svsi].Y);
                        vx.Normal = new SDXVector3(0, 1, 0);
                        break;
                    case 2:
                        vx.Position = new SDXVector3(0, svs[svsi].Y, svs[svsi].X);
                        vx.Normal = new SDXVector3(1, 0, 0);
                        break;
                }
                SDXVector3 v3 = (SDXVector3)(new SDXVector3((SDXVector3)vx.Position).ToVector3() + new SDXVector3((SDXVector3)pos).ToVector3());
                vx.Position = v3;
                if (bone != null)
                {
                    vx.Bone1 = bone;
                    vx.Bone2 = null;
                    vx.Weight = 100;
                }
                Target.Vertex.Add(vx);
                // svrs keeps the new vertices in grid order, so the local indices in sfs still
                // resolve to them wherever they land in Target.Vertex.
                svrs[svsi] = vx;
            }
            svi = 0;
            if (uv)
            {
                for (int vi = 0; vi < vsc; vi++)
                {
                    // UVs stretch from 0 to 1 across the grid, with v = 0 on the +height row; uc =
                    // 2 gives u = 0, 0.5 and 1.
                    float v = (1.0f * vi) / (vsc - 1);
                    for (int ui = 0; ui < usc; ui++)
                    {
                        float u = (1.0f * ui) / (usc - 1);
                        svrs[svi++].TextureUV = new SDXVector2(u, v);
                    }
                }
            }
            for (int svfi = 0; svfi < sfs.Length; svfi += 3)
            {
                PEXFace face = new PEXFace();
                face.Vertex1 = svrs[sfs[svfi + 0]];
                face.Vertex2 = svrs[sfs[svfi + 1]];
                face.Vertex3 = svrs[sfs[svfi + 2]];
                Target.Material[material].Faces.Add(face);
            }
        }
        public PMDEditor.MMD_Pmd MeshToPmd(SlimDX.Direct3D9.Mesh mesh)
        {
            // XModel作成
            SDXLib.XModel xmodel = new SDXLib.XModel(SDXDevice);
            xmodel.Create(mesh);

            // Conversion runs from mesh to XModel to PMX to PMD. The XModel is disposed here,
            // while the mesh is left to the caller.
            PMDEditor.MMD_Pmd pmd = PMDEditor.PmxConvert.PmxToPmd(PMDEditor.DXPmxConvert.FromX(xmodel));
            xmodel.Dispose();

            return pmd;
        }

        public void AddPrimitive(PMDEditor.MMD_Pmd pmd, int material, IPEVector3 pos, IPEXBone bone)
        {
            // The PMD is converted back to PMX and wrapped as a PEXPmd, so its vertices and faces
            // become IPEX objects that Target can take.
            PEXPmd spmd = new PEXPmd(new PEPmd(PMDEditor.PmxConvert.PmdToPmx(pmd)));
            for (int vxi = 0; vxi < spmd.Vertex.Count; vxi++)
            {
                IPEXVertex vx = spmd.Vertex[vxi];
                vx.Position.X += pos.X;
                vx.Position.Y += pos.Y;
                vx.Position.Z += pos.Z;
                if (bone != null)
                {
                    vx.Bone1 = bone;
                    vx.Bone2 = null;
                    vx.Weight = 100;
                }
                Target.Vertex.Add(vx);
            }
            // Only faces of the converted model's first material are copied. Those faces refer to
            // the vertex objects just added, so no index remapping is needed.
            for (int fi = 0; fi < spmd.Material[0].Faces.Count; fi++)
                Target.Material[material].Faces.Add(spmd.Material[0].Faces[fi]);
        }

        public void AddBox(int material, IPEVector3 pos, float width, float height, float depth, IPEXBone bone)
        {
            var mesh = SlimDX.Direct3D9.Mesh.CreateBox(SDXDevice, width, height, depth);
            AddPrimitive(MeshToPmd(mesh), material, pos, bone);
            mesh.Dispose();
        }

        public void AddSphere(int material, IPEVector3 pos, float r, int slices, int stacks, IPEXBone bone)
        {
            var mesh = SlimDX.Direct3D9.Mesh.CreateSphere(SDXDevice, r, slices, stacks);
            AddPrimitive(MeshToPmd(mesh), material, pos, bone);
            mesh.Dispose();
        }

        public void AddCylinder(int material, IPEVector3 pos, float r1, float r2, float length, int slices, int stacks, IPEXBone bone)
        {
            var mesh = SlimDX.Direct3D9.Mesh.CreateCylinder(SDXDevice, r1, r2, length, slices, stacks);
            AddPrimitive(MeshToPmd(mesh), material, pos, bone);
            mesh.Dispose();
        }

        public void AddTorus(int material, IPEVector3 pos, float r1, float r2, int sides, int rings, IPEXBone bone)
        {
            var mesh = SlimDX.Direct3D9.Mesh.CreateTorus(SDXDevice, r1, r2, sides, rings);
            AddPrimitive(MeshToPmd(mesh), material, pos, bone);
            mesh.Dispose();
        }

        public void AddText(int material, IPEVector3 pos, System.Drawing.Font font, string text, float d, float ex, IPEXBone bone)
        {
            var mesh = SlimDX.Direct3D9.Mesh.CreateText(SDXDevice, font, text, d, ex);
            var pmd = MeshToPmd(mesh);

            // Scales X and Y by font.Size / 9 and leaves Z unchanged; a font.Size of 18 gives fsc
            // = 2. Scaling happens before AddPrimitive, so pos is not scaled.
            float fsc = font.Size / 9.0f;
            SlimDX.Matrix s = SlimDX.Matrix.Scaling(fsc, fsc, 1.0f);
            for (int i = 0; i < pmd.VertexList.Count; i++)
            {
                SlimDX.Vector3 v = pmd.VertexList[i].Position;
                SlimDX.Vector3 nv = SlimDX.Vector3.TransformCoordinate(v, s);
                pmd.VertexList[i].Position = nv;
            }

            AddPrimitive(pmd, material, pos, bone);
            mesh.Dispose();
        }
    }
}
