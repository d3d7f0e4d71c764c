/*
 * Builds line meshes for a half sphere, a cylinder and a capsule for SlimDX Direct3D 9, plus a box
 * that is drawn filled with its outline on top. Each shape computes PositionColored vertices and
 * ushort indices in pairs, one pair per line segment, using static helpers. It stores them in
 * m_vertex and m_index, then calls CreateVertexBuffer and CreateIndexBuffer in that order.
 * LineCapsule reuses the half-sphere and cylinder helpers: it concatenates their vertex arrays and
 * shifts their indices by the vertex counts placed before them. FillBox keeps a second set of
 * vertices, indices and buffers for its triangles and draws them before the base lines.
 */
using System;
using System.Drawing;
using SlimDX;
using SlimDX.Direct3D9;


namespace SDXLib
{
    /// <summary>
    /// 半球ライン図形
    /// </summary>
    public class LineHalhSphere : PrimitiveLineModel
    {
        /// <summary>
        /// Radius from the last CreateHalhSphere call; zero until that method runs.
        /// </summary>
        public float m_r = 0;
        public float Radius { get { return m_r; } }

        /// <summary>
        /// Creates a new instance of LineHalhSphere.
        /// </summary>
        public LineHalhSphere(Device d)
            : base(d)
        {
        }

        public LineHalhSphere(Device d, float r, int slices, int stacks, int lineSlices, int lineStacks, bool up, Vector3 offse, System.Drawing.Color col)
            : this(d)
        {
            CreateHalhSphere(r, slices, stacks, lineSlices, lineStacks, up, offse, col);
        }

        /// <summary>
        /// Division counts and direction stored by the last CreateHalhSphere call; the initial
        /// values apply only until it runs.
        /// </summary>
        public int m_slices = 32;
        public int m_stacks = 16;
        public int m_lineSlices = 8;
        public int m_lineStacks = 4;
        public bool m_up = false;

        /// <summary>
        /// slices and stacks set how finely each drawn line is divided, while lineSlices and
        /// lineStacks set how many meridians and parallels are drawn. up picks the upper (y ≥ 0) or
        /// lower half around offse.
        /// </summary>
        public void CreateHalhSphere(float r, int slices, int stacks, int lineSlices, int lineStacks, bool up, Vector3 offse, System.Drawing.Color col)
        {
            m_r = r;
            m_slices = slices;
            m_stacks = stacks;
            m_lineSlices = lineSlices;
            m_lineStacks = lineStacks;
            m_up = up;
            m_col = col;

            // Meridian vertices are stored first and parallel vertices after them.
            // GetHalfSphereIndexs depends on this order when it shifts parallel indices by
            // lineSlices*(stacks+1).
            CustomVertex.PositionColored[] meridians = GetHalfSphereMeridians(r, lineSlices, stacks, up, offse,col);
            int paral_vertexCount = meridians.Length;

            CustomVertex.PositionColored[] parallels = GetHalfSphereParallels(r, slices, lineStacks, up, offse, col);
            int merid_vertexCount = parallels.Length;

            int vertexCount = paral_vertexCount + merid_vertexCount;

            m_vertex = new CustomVertex.PositionColored[vertexCount];

            int c_vert = 0;
            for (int i = 0; i < paral_vertexCount; i++) m_vertex[c_vert++] = meridians[i];
            for (int i = 0; i < merid_vertexCount; i++) m_vertex[c_vert++] = parallels[i];

            CreateVertexBuffer();

            m_index = GetHalfSphereIndexs(slices, stacks, lineSlices, lineStacks);

            CreateIndexBuffer();
		}

        /// <summary>
        /// インデックスを取得
        /// </summary>
        public static ushort[] GetHalfSphereIndexs(int slices, int stacks, int lineSlices, int lineStacks)
        {
            int meridiansCount = lineSlices * stacks;
            int mc = meridiansCount * 2;
            int[] meridiansIndexs = new int[mc];
            int c = 0;
            int ci = 0;
            // Each meridian has stacks+1 vertices and stacks segments. The extra ci++ after each
            // inner loop skips the meridian's last vertex, so the next pair starts on the next
            // meridian instead of joining the two meridians.
            for (int i = 0; i < lineSlices; i++)
            {
                for (int j = 0; j < stacks; j++)
                {
                    meridiansIndexs[c++] = ci++;
                    meridiansIndexs[c++] = ci;
                }
                ci++;
            }

            // Each of the lineStacks+1 rings has slices vertices and slices segments; the last
            // segment closes back to the ring's first vertex, saved in top.
            int parallelsCount= slices * (lineStacks+1);
            int pc = parallelsCount * 2;
            int[] parallelsIndexs = new int[pc];
            c = 0;
            ci = 0;
            for (int i = 0; i < lineStacks+1; i++)
            {
                int top = ci;
                for (int j = 0; j < slices-1; j++)
                {
                    parallelsIndexs[c++] = ci++;
                    parallelsIndexs[c++] = ci;
                }
                parallelsIndexs[c++] = ci++;
                parallelsIndexs[c++] = top;
            }

            int idxCount = mc + pc;
            ushort[] indexs = new ushort[idxCount];
            c = 0;
            for (int i = 0; i < mc; i++) indexs[c++] = (ushort)meridiansIndexs[i];
            // Example with slices 32, stacks 16, lineSlices 8, lineStacks 4: 136 meridian vertices
            // with 256 indices, then 160 parallel vertices whose 320 indices are shifted by 136.
            for (int i = 0; i < pc; i++) indexs[c++] = (ushort)(parallelsIndexs[i] + (lineSlices*(stacks+1)));

            return indexs;
        }

        /// <summary>
        /// 半球の子午線頂点を取得
        /// </summary>
        public static CustomVertex.PositionColored[] GetHalfSphereMeridians(
                    float r, int slices, int stacks, bool up, Vector3 offset, System.Drawing.Color col)
        {
            // slices here is the number of meridians. Each meridian starts at latitude pi/2 (up)
            // or 0 and descends in stacks equal steps of pi/(2*stacks), ending at the equator for
            // the upper half or at the bottom pole for the lower half. For example, stacks 16
            // gives 17 points 5.625 degrees apart.
            int count = slices;
            int c = stacks + 1;

            Vector3[][] vertex = new Vector3[count][];
            for (int i = 0; i < count; i++) vertex[i] = new Vector3[c];

            float r2 = r * r;
            float slc = MathUtil.TwoPI / slices;//子午線の分割
            float t = 0;//経度
            float p = MathUtil.PI / (stacks * 2);//緯線の角度間隔

            for (int j = 0; j < count; j++)
            {
                float a = up ? MathUtil.PIOverTwo : 0.0f;//緯度
                float y = r * (float)Math.Sin(a);
                
                float cos_t = (float)Math.Cos(t);
                float sin_t = (float)Math.Sin(t);
                for (int i = 0; i < c; i++)
                {
                    // Ring radius at height y. It is derived from y so that the point lies on the
                    // sphere, giving r·cos(a) for a between -pi/2 and pi/2.
                    float r_cos_a = (float)Math.Sqrt(r2 - y * y);
                    float x = r_cos_a * cos_t;
                    float z = r_cos_a * sin_t;
                    vertex[j][i] = new Vector3(x, y, z)+offset;
                    a -= p;
                    y = r * (float)Math.Sin(a);
                }
                t += slc;
            }

            //バーテックスバッファの作成
            count = slices * (stacks + 1);
            // Flattened one meridian at a time, so the points of meridian j occupy indices
            // j*(stacks+1) through j*(stacks+1)+stacks.
            CustomVertex.PositionColored[] v = new CustomVertex.PositionColored[count];
            int iCol = col.ToArgb();
            int vc = 0;
            for (int j = 0; j < slices; j++)
            {
                for (int i = 0; i < stacks + 1; i++) v[vc++] = new CustomVertex.PositionColored(vertex[j][i], iCol);
            }

            return v;
        }

        /// <summary>
        /// 半球の緯線頂点を取得
        /// </summary>
        public static CustomVertex.PositionColored[] GetHalfSphereParallels(
            float r, int slices, int stacks, bool up, Vector3 offset, System.Drawing.Color col)
		{
            // Rings are spaced evenly in height, not in angle: y starts at r (up) or 0 and drops
            // by r/stacks per ring. The upper half therefore runs from top to equator and the
            // lower half from equator to bottom. The ring at y = ±r has radius 0, so all its
            // points coincide.
            int count = stacks + 1;
            Vector3[][] vertex = new Vector3[count][];
            for (int i = 0; i < count; i++) vertex[i] = new Vector3[slices];

            float r2 = r * r;
            float y = up ? r : 0;//緯線の配置

            float s = r / stacks;//緯線の分割
            float slc = MathUtil.TwoPI / slices;//子午線の分割

            for (int j = 0; j < count; j++)
            {
                float r_sin_a = (float)Math.Sqrt(r2 - y * y);

                float t = 0;//経度
                for (int i = 0; i < slices; i++)
                {
                    float x = r_sin_a * (float)Math.Cos(t);
                    float z = r_sin_a * (float)Math.Sin(t);
                    vertex[j][i] = new Vector3(x, y, z) + offset;
                    t += slc;
                }
                y -= s;
            }

            //バーテックスバッファの作成
            count = slices * (stacks + 1);
            CustomVertex.PositionColored[] v = new CustomVertex.PositionColored[count];
            int iCol = col.ToArgb();
            int vc = 0;
            // Stored one ring at a time, each ring's slices points in order of increasing
            // longitude.
            for (int j = 0; j < stacks+1; j++)
            {
                for (int i = 0; i < slices; i++) v[vc++] = new CustomVertex.PositionColored(vertex[j][i], iCol);
            }

            return v;
        }
	}

    /// <summary>
    /// 円柱ライン図形
    /// </summary>
    public class LineCylinder : PrimitiveLineModel
    {
        public float m_r = 0;
        public float m_height = 0;
        public float Radius { get { return m_r; } }
        public float Height { get { return m_height; } }
        /// <summary>
        /// Division count from the last CreateCylinder call.
        /// </summary>
        public int m_slices = 8;

        /// <summary>
        /// Creates a new instance of LineCylinder.
        /// </summary>
        public LineCylinder(Device d)
            : base(d)
        {
        }

        public LineCylinder(Device d, float r, float height, int slices, Vector3 offset, System.Drawing.Color col)
            : this(d)
        {
            CreateCylinder(r, height, slices, offset, col);
        }

        /// <summary>
        /// 円柱生成
        /// </summary>
        public void CreateCylinder(float r, float height, int slices, Vector3 offset, System.Drawing.Color col)
        {
            m_r = r;
            m_height = height;
            m_slices = slices;
            m_col = col;

            // The cylinder is centered on offset with its axis along y, running from -height/2 to
            // +height/2 around it.
            m_vertex = GetCylinderVertex(r, height, slices, offset, col);

            CreateVertexBuffer();

            m_index = GetCylinderIndexs(slices);

            CreateIndexBuffer();
        }

        /// <summary>
        /// 円柱頂点取得
        /// </summary>
        public static CustomVertex.PositionColored[] GetCylinderVertex(float r, float height, int slices, Vector3 offset, System.Drawing.Color col)
        {
            int count = slices;

            // Half height, so the two rings sit at offset.y ± height/2.
            float h = height / 2;

            Vector3[][] vertex = null;
            vertex = new Vector3[2][];
            vertex[0] = new Vector3[count];
            vertex[1] = new Vector3[count];

            float slc = MathUtil.TwoPI / slices;//円柱の分割

            
            float t = 0;
            for (int i = 0; i < count; i++)
            {
                float x = r * (float)Math.Cos(t);
                float z = r * (float)Math.Sin(t);
                vertex[0][i] = new Vector3(x, h, z)+offset;
                vertex[1][i] = new Vector3(x, -h, z)+offset;
                t += slc;
            }

            //バーテックスバッファの作成
            count = slices * 2;
            CustomVertex.PositionColored[] v = new CustomVertex.PositionColored[count];
            int iCol = col.ToArgb();
            // The top ring fills indices 0 to slices-1 and the bottom ring fills slices to
            // 2*slices-1. GetCylinderIndexs and LineCapsule rely on this layout.
            for (int i = 0; i < slices; i++)
            {
                v[i] = new CustomVertex.PositionColored(vertex[0][i], iCol);
				v[i+slices] = new CustomVertex.PositionColored(vertex[1][i], iCol);
            }

            return v;
        }

        /// <summary>
        /// Returns 6*slices indices: the top ring loop, the bottom ring loop, then one vertical
        /// segment per slice. For example, slices 8 gives 48 indices, of which the first 32 draw
        /// the two rings.
        /// </summary>
        public static ushort[] GetCylinderIndexs(int slices)
        {
            int count = slices;
            int c = count * 2;
            ushort[] indexs = new ushort[(c + count) * 2];
            int idxCount = 0;
            int c_idx = 0;
            for (int i = 0; i < count - 1; i++)
            {
                indexs[idxCount++] = (ushort)c_idx++;
                indexs[idxCount++] = (ushort)c_idx;
            }
			// Closes the top ring back to vertex 0.
			indexs[idxCount++] = (ushort)c_idx++;
			indexs[idxCount++] = 0;
            for (int i = 0; i < count - 1; i++)
            {
                indexs[idxCount++] = (ushort)c_idx++;
                indexs[idxCount++] = (ushort)c_idx;
            }
			indexs[idxCount++] = (ushort)c_idx++;
			// Closes the bottom ring back to its first vertex, whose index equals count.
			indexs[idxCount++] = (ushort)count;
            // Vertical segments join top vertex i to the bottom vertex directly below it, i +
            // count.
            for (int i = 0; i < count; i++)
            {
                indexs[idxCount++] = (ushort)i;
                indexs[idxCount++] = (ushort)(i + count);
            }

            return indexs;
        }


    }

    /// <summary>
    /// カプセルライン図形
    /// </summary>
    public class LineCapsule : PrimitiveLineModel
    {
        public float m_r = 0;
        public float m_height = 0;
        public float Radius { get { return m_r; } }
        public float Height { get { return m_height; } }

        public int m_slices = 32;
        public int m_stacks = 16;
        public int m_lineSlices = 8;
        public int m_lineStacks = 4;

        /// <summary>
        /// Creates a new instance of LineCapsule.
        /// </summary>
        public LineCapsule(Device d)
            : base(d)
        {
        }

        public LineCapsule(Device d, float r, float height, int slices, int stacks, int lineSlices, int lineStacks, Vector3 offset, System.Drawing.Color col)
            : this(d)
        {
            CreateCapsule(r, height, slices, stacks, lineSlices, lineStacks, offset, col);
        }

        /// <summary>
        /// Builds two hemispheres centered at offset ± height/2, joined by the cylinder's vertical
        /// lines, so the capsule's total length along y is height + 2r.
        /// </summary>
        public void CreateCapsule(float r, float height, int slices, int stacks, int lineSlices, int lineStacks, Vector3 offset, System.Drawing.Color col)
        {
            m_r=r;
            m_height=height;
            m_slices = slices;
            m_stacks = stacks;
            m_lineSlices = lineSlices;
            m_lineStacks = lineStacks;
            m_col = col;

            m_col = col;

            float h2 = height / 2f;
            // Vertex order is upper meridians, upper parallels, lower meridians, lower parallels,
            // then the cylinder vertices; the index offsets below follow this order.
            CustomVertex.PositionColored[] upms = LineHalhSphere.GetHalfSphereMeridians(r, lineSlices, stacks, true, new Vector3(0,h2,0) + offset, col);
            CustomVertex.PositionColored[] upps = LineHalhSphere.GetHalfSphereParallels(r, slices, lineStacks, true, new Vector3(0, h2, 0) + offset, col);
            int upms_vc = upms.Length;
            int upps_vc = upps.Length;
            CustomVertex.PositionColored[] downms = LineHalhSphere.GetHalfSphereMeridians(r, lineSlices, stacks, false, new Vector3(0, -h2, 0) + offset, col);
            CustomVertex.PositionColored[] downps = LineHalhSphere.GetHalfSphereParallels(r, slices, lineStacks, false, new Vector3(0, -h2, 0) + offset, col);
            int downms_vc = downms.Length;
            int downps_vc = downps.Length;

            // The cylinder uses lineSlices divisions starting at angle 0, the same angles as the
            // hemisphere meridians. Its vertical lines therefore run on from the meridians'
            // equator ends.
            CustomVertex.PositionColored[] cyv = LineCylinder.GetCylinderVertex(r, height, lineSlices, offset, col);
            int cyv_vc = cyv.Length;

            int vertexCount = upms_vc + upps_vc + downms_vc + downps_vc + cyv_vc;

            m_vertex = new CustomVertex.PositionColored[vertexCount];

            int c_vert = 0;
            for (int i = 0; i < upms_vc; i++) m_vertex[c_vert++] = upms[i];
            for (int i = 0; i < upps_vc; i++) m_vertex[c_vert++] = upps[i];
            for (int i = 0; i < downms_vc; i++) m_vertex[c_vert++] = downms[i];
            for (int i = 0; i < downps_vc; i++) m_vertex[c_vert++] = downps[i];
            for (int i = 0; i < cyv_vc; i++) m_vertex[c_vert++] = cyv[i];

            CreateVertexBuffer();

            // Both hemispheres have identical vertex counts, so one index list serves both: used
            // as-is for the upper one and shifted by its vertex count for the lower one.
            ushort[] upidx = LineHalhSphere.GetHalfSphereIndexs(slices, stacks, lineSlices, lineStacks);
            ushort[] cyidx = LineCylinder.GetCylinderIndexs(lineSlices);

            int upidx_vc = upidx.Length;
            int cyidx_vc = cyidx.Length;
            // The first 4*lineSlices cylinder indices are its two ring loops. They are skipped,
            // leaving only the vertical segments, because each hemisphere's parallels already draw
            // a ring at its equator.
            int cyidx_vc1 = lineSlices * 4;

            m_index = new ushort[upidx_vc * 2 + cyidx_vc-cyidx_vc1];

            c_vert = 0;
            for (int i = 0; i < upidx_vc; i++) m_index[c_vert++] = upidx[i];
            int addidx_c = upms_vc + upps_vc;
            for (int i = 0; i < upidx_vc; i++) m_index[c_vert++] = (ushort)(upidx[i] + addidx_c);
            addidx_c += downms_vc + downps_vc;
            // Cylinder indices are shifted by the vertex total of all four hemisphere blocks,
            // which come before the cylinder vertices.
            for (int i = cyidx_vc1; i < cyidx_vc; i++) m_index[c_vert++] = (ushort)(cyidx[i] + addidx_c);

            CreateIndexBuffer();
        }
    }

    /// <summary>
    /// 塗りつぶし用のボックス
    /// </summary>
    public class FillBox : LineBox
    {
        /// <summary>
        /// Triangle data kept alongside the base line data: the fill vertices, their vertex buffer,
        /// the index buffer and the triangle indices.
        /// </summary>
        protected CustomVertex.PositionColored[] m_vertex2;
        protected VertexBuffer m_vb2;
        protected IndexBuffer m_ib2;
        protected ushort[] m_index2;

        protected System.Drawing.Color m_fillCol = System.Drawing.Color.Yellow;
        public System.Drawing.Color FillColor {
            get { return m_fillCol; }
            // Rewrites every fill vertex with its position kept and the new color. It then
            // rebuilds the vertex buffers, which through the override also rebuilds the base one.
            set
            {
                m_fillCol = value;
                if (m_vertex2 != null)
                {
                    int iCol = m_fillCol.ToArgb();
                    for (int i = 0; i < m_vertex2.Length; i++) m_vertex2[i] = new CustomVertex.PositionColored(m_vertex2[i].Position, iCol);
                }
                CreateVertexBuffer();
            }
        }

        public bool EnableDrawLine = true;//ラインも描画するかどうか
        /// <summary>
        /// When true, DrawModel clears the depth buffer to 1.0 before the fill, so depth values
        /// left by earlier drawing cannot hide the box.
        /// </summary>
        public bool ZClear=true;//バッファクリアするかどうか

        public FillBox(Device d)
            : base(d)
        {
        }

        public FillBox(Device d, float width, float height, float depth, Vector3 offset, System.Drawing.Color col,System.Drawing.Color fillCol)
            : this(d)
        {
            CreateBox(width,height,depth,offset,col,fillCol);
        }

        public void CreateBox(float width, float height, float depth, Vector3 offset, System.Drawing.Color col, System.Drawing.Color fillCol)
        {
            // The line box is built first; the fill corners are then read from m_pos.
            CreateBox(width, height, depth, offset, col);

            //塗りつぶし用
            int vertexCount = 8;
            m_vertex2 = new CustomVertex.PositionColored[vertexCount];
            m_fillCol = fillCol;
            int iCol = m_fillCol.ToArgb();
            // Corner i comes from m_pos[i/4][i%4], two groups of four; e.g. corner 5 is
            // m_pos[1][1].
            for (int i = 0; i < vertexCount; i++) m_vertex2[i] = new CustomVertex.PositionColored(m_pos[i / 4][i % 4], iCol);

            CreateVertexBuffer();

            // Twelve triangles, two per face, giving 36 indices into the eight fill vertices.
            m_index2 = new ushort[] {0,1,2,2,3,0,//奥
                                     2,6,5,5,1,2,//右
                                     0,1,4,4,5,1,//上
                                     0,3,4,4,7,3,//左
                                     2,6,3,3,7,6,//下
                                     4,5,6,6,4,7 //手前
            };

            CreateIndexBuffer();
        }

        protected override void CreateVertexBuffer()
        {
            base.CreateVertexBuffer();
			// Until m_vertex2 exists only the base buffers are built, so a call made before the
			// fill data is set does nothing further.
			if ( this.m_vertex2 == null )
				return;
				
            // The previous fill buffer is disposed before it is replaced, so rebuilding after a
            // color change or a repeated CreateBox releases it.
            if (m_vb2 != null) { m_vb2.Dispose(); m_vb2 = null; }

            m_vb2 = new VertexBuffer(m_d3d, CustomVertex.PositionColored.StrideSize * m_vertex2.Length, Usage.None, CustomVertex.PositionColored.Format, Pool.Managed);
            BufferProc.SetVertexData(m_vb2, m_vertex2);
        }

        protected override void CreateIndexBuffer()
        {
            base.CreateIndexBuffer();
			if ( this.m_index2 == null )
				return;
				
            if (m_ib2 != null) { m_ib2.Dispose(); m_ib2 = null; }

            // The size is two bytes per index, and the final true selects 16-bit indices to match
            // the ushort array.
            m_ib2 = new IndexBuffer(m_d3d, m_index2.Length * 2, Usage.None, Pool.Managed, true);
            BufferProc.SetIndexData(m_ib2, m_index2);
        }

        protected override void DrawModel()
        {
            Device d = m_d3d;

            if (ZClear)//元のZバッファクリア
                d.Clear(ClearFlags.ZBuffer, 0, 1.0f, 0);

			// Lighting, depth test and cull mode are saved here and restored after the fill draw,
			// leaving the device as it was for other drawing.
			bool light = d.GetRenderState<bool>( RenderState.Lighting );
			// Lighting is off so the vertex colors appear as given.
			d.SetRenderState( RenderState.Lighting, false );

            bool zenable;
            Cull state;
            zenable = d.GetRenderState<bool>(RenderState.ZEnable);
            state = d.GetRenderState<Cull>(RenderState.CullMode);
            d.SetRenderState(RenderState.ZEnable, true);
			// With culling off, each triangle is drawn whatever its winding, so every face shows
			// from any side.
			d.SetRenderState<Cull>( RenderState.CullMode, Cull.None );

            //ステージの初期化とインデックスVBのセット
            d.SetTexture(0, null);
            d.Indices = m_ib2;
			d.SetStreamSource( 0, m_vb2, 0, CustomVertex.PositionColored.StrideSize );
			d.VertexFormat = CustomVertex.PositionColored.Format;
            // Draws m_index2.Length/3 triangles, which is 12 for the box.
            d.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, m_vertex.Length, 0, m_index2.Length / 3);

            d.SetRenderState(RenderState.ZEnable, zenable);
            d.SetRenderState<Cull>(RenderState.CullMode, state);
			d.SetRenderState( RenderState.Lighting, light );

            // Lines are drawn after the fill, using the restored render states.
            if (EnableDrawLine) base.DrawModel();//ラインを描画
        }

        /// <summary>
        /// Returns the three corner positions of fill triangle faceIndex, valid from 0 to 11; an
        /// index outside that range throws from the array access.
        /// </summary>
        public Vector3[] GetFacePosition(int faceIndex)
        {
            return new Vector3[3] { m_vertex2[m_index2[faceIndex * 3]].Position, 
                                    m_vertex2[m_index2[faceIndex * 3+1]].Position, 
                                    m_vertex2[m_index2[faceIndex * 3+2]].Position };
        }

        /// <summary>
        /// Base resources are released first, then the fill buffers, whose fields are set to null.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (m_vb2 != null) { m_vb2.Dispose(); m_vb2 = null; }
            if (m_ib2 != null) { m_ib2.Dispose(); m_ib2 = null; }
        }
    }
}
