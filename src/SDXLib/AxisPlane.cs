/*
 * Draws a square reference grid: grid lines spaced GridSize apart, two centre lines and a border,
 * all built in the XZ plane at y = 0. For XY or YZ, the grid is rotated at draw time through the
 * world transform. Setters that change geometry or colour set m_updateFlag, and DrawModel calls
 * CreateVertex on the next draw to rebuild the buffer. PlaneRegion needs no rebuild because its
 * rotation is applied to the saved world matrix on each draw and then undone.
 */
using System.Drawing;
using SlimDX;
using SlimDX.Direct3D9;

namespace SDXLib
{
    public class AxisPlane : PrimitiveModel
    {
        public enum PlaneType
        {
            XZ,
            XY,
            YZ
        }

        /// <summary>
        /// Lines in the buffer and the primitive count for drawing: 6 fixed lines (two centre lines
        /// and four border edges) plus the grid lines.
        /// </summary>
        public int m_lineCount = 0;
        public PlaneType m_planeType = PlaneType.XZ;
        public bool m_zEnable;
        public bool m_updateFlag = true;

        /// <summary>
        /// Half-width of the square; each line spans from -PlaneSize to PlaneSize.
        /// </summary>
        public float m_planeSize = 10;
        public float m_gridSize = 2;
        public bool m_enableGrid = true;

        public Color m_axisColor = Color.Gray;
        public Color m_gridColor = Color.Gray;

        public PlaneType PlaneRegion
        {
            get => m_planeType;
            set => m_planeType = value;
        }

        public float PlaneSize
        {
            get => m_planeSize;
            set
            {
                m_planeSize = value;
                m_updateFlag = true;
            }
        }

        public float GridSize
        {
            get => m_gridSize;
            set
            {
                // Values below 0.5 are ignored. This rejects zero or negative spacing, which would
                // never advance the counting loop in CreateVertex.
                if (value < 0.5f) return;
                m_gridSize = value;
                m_updateFlag = true;
            }
        }

        public bool EnableGrid
        {
            get => m_enableGrid;
            set
            {
                m_enableGrid = value;
                m_updateFlag = true;
            }
        }

        public Color AxisColor
        {
            get => m_axisColor;
            set
            {
                m_axisColor = value;
                m_updateFlag = true;
            }
        }

        public Color GridColor
        {
            get => m_gridColor;
            set
            {
                m_gridColor = value;
                m_updateFlag = true;
            }
        }

        public bool ZEnable
        {
            get => m_zEnable;
            set => m_zEnable = value;
        }

        public AxisPlane(Device d3dDevice) : base(d3dDevice)
        {
            ZEnable = true;
            CreateVertex();
        }

        public void CreateVertex()
        {
            m_lineCount = 6;
            if (EnableGrid)
            {
                float d = GridSize;
                float am0 = 0f;
                int am2 = 0;
                // Finds the smallest i where (i+1)*d >= PlaneSize; that gives i lines on each side
                // of each centre line. Example: size 10 and grid 2 gives i = 4, so 16 grid lines
                // plus 6 make 22. The loop stops once the plane size is reached.
                for (int i = 0; am0 < PlaneSize; i++)
                {
                    am0 += d;
                    if (am0 >= PlaneSize)
                    {
                        am2 = i;
                        break;
                    }
                }

                // am2 grid lines are written in each of four directions (+x, -x, +z, -z), which is
                // why the count is multiplied by 4.
                m_lineCount += am2 * 4;
            }

            if (m_vb != null)
            {
                m_vb.Dispose();
                m_vb = null;
            }

            // Two vertices per line. The counting loop above and the writing loops below
            // accumulate the same step, so they agree on how many lines fit.
            m_vb = new VertexBuffer(m_d3d, CustomVertex.PositionColored.StrideSize * m_lineCount * 2, Usage.None,
                CustomVertex.PositionColored.Format, Pool.Managed);
            var vbuf = m_vb.Lock(0, 0, LockFlags.None);
            // gst and ged are the shared far ends, so every grid line crosses the full square.
            float gst = -PlaneSize;
            float ged = PlaneSize;
            int colAxis = AxisColor.ToArgb();
            if (EnableGrid)
            {
                float d = GridSize;
                float fd = d;
                int col = GridColor.ToArgb();
                // The first two loops place lines parallel to Z at x = d, 2d, … and x = -d, -2d,
                // …; the next two do the same parallel to X along z. The zero positions are
                // skipped, because the centre lines are written in the axis colour below.
                for (; fd < PlaneSize; fd += d)
                {
                    vbuf.Write(new CustomVertex.PositionColored(fd, 0, gst, col));
                    vbuf.Write(new CustomVertex.PositionColored(fd, 0, ged, col));
                }

                fd = -d;
                for (; fd > -PlaneSize; fd -= d)
                {
                    vbuf.Write(new CustomVertex.PositionColored(fd, 0, gst, col));
                    vbuf.Write(new CustomVertex.PositionColored(fd, 0, ged, col));
                }

                fd = d;
                for (; fd < PlaneSize; fd += d)
                {
                    vbuf.Write(new CustomVertex.PositionColored(gst, 0, fd, col));
                    vbuf.Write(new CustomVertex.PositionColored(ged, 0, fd, col));
                }

                fd = -d;
                for (; fd > -PlaneSize; fd -= d)
                {
                    vbuf.Write(new CustomVertex.PositionColored(gst, 0, fd, col));
                    vbuf.Write(new CustomVertex.PositionColored(ged, 0, fd, col));
                }
            }

            {
                    // The six fixed lines: the X centre line, the Z centre line, then four border
                    // edges from (-s,-s) to (s,-s) to (s,s) to (-s,s) and back to (-s,-s).
                    vbuf.Write(new CustomVertex.PositionColored(gst, 0, 0, colAxis));
                    vbuf.Write(new CustomVertex.PositionColored(ged, 0, 0, colAxis));
                    vbuf.Write(new CustomVertex.PositionColored(0, 0, gst, colAxis));
                    vbuf.Write(new CustomVertex.PositionColored(0, 0, ged, colAxis));
                    vbuf.Write(new CustomVertex.PositionColored(gst, 0, gst, colAxis));
                    vbuf.Write(new CustomVertex.PositionColored(ged, 0, gst, colAxis));
                    vbuf.Write(new CustomVertex.PositionColored(ged, 0, gst, colAxis));
                    vbuf.Write(new CustomVertex.PositionColored(ged, 0, ged, colAxis));
                    vbuf.Write(new CustomVertex.PositionColored(ged, 0, ged, colAxis));
                    vbuf.Write(new CustomVertex.PositionColored(gst, 0, ged, colAxis));
                    vbuf.Write(new CustomVertex.PositionColored(gst, 0, ged, colAxis));
                    vbuf.Write(new CustomVertex.PositionColored(gst, 0, gst, colAxis));
            }

            m_vb.Unlock();
            m_updateFlag = false;
        }


        /// <summary>
        /// Nothing is drawn while Enable is false. XY rotates 90° about X, turning the grid's Z
        /// extent into Y; YZ rotates 90° about Z, turning its X extent into Y. The rotation is
        /// multiplied after the current world matrix.
        /// </summary>
        protected override void DrawModel()
        {
            if (!Enable) return;
            if (m_updateFlag) CreateVertex();
            if (m_vb == null) return;
            // The world matrix is saved here and restored after drawing, so the rotation does not
            // carry over to later draws.
            var oldWorld = m_d3d.GetTransform(TransformState.World);
            var matWorld = oldWorld;
            switch (m_planeType)
            {
                case PlaneType.XY:
                    matWorld *= Matrix.RotationX(Geometry.DegreeToRadian(90.0f));
                    break;
                case PlaneType.YZ:
                    matWorld *= Matrix.RotationZ(Geometry.DegreeToRadian(90.0f));
                    break;
                case PlaneType.XZ:
                default:
                    break;
            }

            m_d3d.SetTransform(TransformState.World, matWorld);
            bool oldLight = m_d3d.GetRenderState<bool>(RenderState.Lighting);
            m_d3d.SetRenderState(RenderState.Lighting, false);
            bool oldDepth = m_d3d.GetRenderState<bool>(RenderState.ZEnable);
            m_d3d.SetRenderState(RenderState.ZEnable, ZEnable);
            m_d3d.Material = new Material();
            m_d3d.SetTexture(0, null);
            m_d3d.SetStreamSource(0, m_vb, 0, CustomVertex.PositionColored.StrideSize);
            m_d3d.VertexFormat = CustomVertex.PositionColored.Format;
            // Draws m_lineCount lines, which covers every vertex pair written by CreateVertex.
            m_d3d.DrawPrimitives(PrimitiveType.LineList, 0, m_lineCount);
            m_d3d.SetTransform(TransformState.World, oldWorld);
            m_d3d.SetRenderState(RenderState.Lighting, oldLight);
            m_d3d.SetRenderState(RenderState.ZEnable, oldDepth);
        }
    }
}
