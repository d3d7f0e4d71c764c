/*
 * Draws up to three coloured axis line segments with Direct3D 9 through SlimDX. Each segment lies
 * on its own axis and runs from that axis's origin component to origin plus length, with the other
 * two coordinates zero. The enable, origin, length and colour setters only set m_updateFlag, and
 * DrawModel rebuilds the vertex buffer through CreateVertex before the next draw, so those changes
 * take effect lazily. SetAxis writes the fields directly and rebuilds the buffer at once.
 */
using System.Drawing;
using SlimDX;
using SlimDX.Direct3D9;

namespace SDXLib
{
    public class Axis : PrimitiveModel
    {
        public enum AxisType
        {
            ALL,
            X,
            Y,
            Z
        }

        /// <summary>
        /// Number of enabled axes, which is also the line count passed to DrawPrimitives; the
        /// buffer holds twice this many vertices.
        /// </summary>
        public int m_vertexCount = 0;
        public bool m_zEnable;
        /// <summary>
        /// True while the vertex buffer no longer matches the fields. CreateVertex clears it only
        /// after a buffer has been filled.
        /// </summary>
        public bool m_updateFlag = true;

        public bool m_enableX = true;
        public bool m_enableY = true;
        public bool m_enableZ = true;

        /// <summary>
        /// Only the component that matches an axis is used: X for the X segment, Y for the Y
        /// segment and Z for the Z segment.
        /// </summary>
        public Vector3 m_org = new Vector3(0, 0, 0);
        /// <summary>
        /// With origin 0 and length 100, the X segment runs from (0,0,0) to (100,0,0).
        /// </summary>
        public Vector3 m_length = new Vector3(100, 100, 100);

        public Color m_colorX = Color.Red;
        public Color m_colorY = Color.Green;
        public Color m_colorZ = Color.Blue;

        public bool EnableX
        {
            get => m_enableX;
            set
            {
                m_enableX = value;
                m_updateFlag = true;
            }
        }

        public bool EnableY
        {
            get => m_enableY;
            set
            {
                m_enableY = value;
                m_updateFlag = true;
            }
        }

        public bool EnableZ
        {
            get => m_enableZ;
            set
            {
                m_enableZ = value;
                m_updateFlag = true;
            }
        }

        public float OrgX
        {
            get => m_org.X;
            set
            {
                m_org.X = value;
                m_updateFlag = true;
            }
        }

        public float OrgY
        {
            get => m_org.Y;
            set
            {
                m_org.Y = value;
                m_updateFlag = true;
            }
        }

        public float OrgZ
        {
            get => m_org.Z;
            set
            {
                m_org.Z = value;
                m_updateFlag = true;
            }
        }

        public float LengthX
        {
            get => m_length.X;
            set
            {
                m_length.X = value;
                m_updateFlag = true;
            }
        }

        public float LengthY
        {
            get => m_length.Y;
            set
            {
                m_length.Y = value;
                m_updateFlag = true;
            }
        }

        public float LengthZ
        {
            get => m_length.Z;
            set
            {
                m_length.Z = value;
                m_updateFlag = true;
            }
        }

        public Color ColorX
        {
            get => m_colorX;
            set
            {
                m_colorX = value;
                m_updateFlag = true;
            }
        }

        public Color ColorY
        {
            get => m_colorY;
            set
            {
                m_colorY = value;
                m_updateFlag = true;
            }
        }

        public Color ColorZ
        {
            get => m_colorZ;
            set
            {
                m_colorZ = value;
                m_updateFlag = true;
            }
        }

        /// <summary>
        /// Depth-test state applied for each draw and restored afterwards. It does not set the
        /// update flag because no vertex data depends on it.
        /// </summary>
        public bool ZEnable
        {
            get => m_zEnable;
            set => m_zEnable = value;
        }

        /// <summary>
        /// Depth testing is turned off so the axes are not hidden by geometry in front of them. The
        /// buffer is built from the field defaults: origin 0, length 100, red/green/blue.
        /// </summary>
        public Axis(Device d3dDevice) : base(d3dDevice)
        {
            ZEnable = false;
            InitializeAxis();
        }

        /// <summary>
        /// ZEnable keeps the bool default of false. The same start, length and colour go to all
        /// three axes.
        /// </summary>
        public Axis(Device d3dDevice, float st, float length, Color col) : base(d3dDevice)
        {
            SetAxis(st, length, col);
        }

        public void InitializeAxis()
        {
            SetAxis(AxisType.X, m_org.X, m_length.X, m_colorX);
            SetAxis(AxisType.Y, m_org.Y, m_length.Y, m_colorY);
            SetAxis(AxisType.Z, m_org.Z, m_length.Z, m_colorZ);
        }

        public void SetAxis(float st, float length, Color col)
        {
            SetAxis(AxisType.ALL, st, length, col);
        }

        /// <summary>
        /// ALL makes the origin and length vectors uniform and gives every axis the same colour; X,
        /// Y and Z change only their own component and colour. The buffer is rebuilt immediately,
        /// whatever the update flag holds.
        /// </summary>
        public void SetAxis(AxisType axisType, float st, float length, Color col)
        {
            switch (axisType)
            {
                case AxisType.ALL:
                    m_org = new Vector3(st, st, st);
                    m_length = new Vector3(length, length, length);
                    m_colorX = col;
                    m_colorY = col;
                    m_colorZ = col;
                    break;
                case AxisType.X:
                    m_org.X = st;
                    m_length.X = length;
                    m_colorX = col;
                    break;
                case AxisType.Y:
                    m_org.Y = st;
                    m_length.Y = length;
                    m_colorY = col;
                    break;
                case AxisType.Z:
                    m_org.Z = st;
                    m_length.Z = length;
                    m_colorZ = col;
                    break;
            }

            CreateVertex();
        }

        /// <summary>
        /// Counts the enabled axes, disposes the old buffer, then allocates two PositionColored
        /// vertices per enabled axis in the managed pool. The pairs are written in X, Y, Z order,
        /// and disabled axes are skipped.
        /// </summary>
        public void CreateVertex()
        {
            int vrc = 0;
            if (m_enableX) vrc++;
            if (m_enableY) vrc++;
            if (m_enableZ) vrc++;
            m_vertexCount = vrc;
            if (m_vb != null)
            {
                m_vb.Dispose();
                m_vb = null;
            }

            // With no axis enabled, the buffer stays null and m_updateFlag stays set. Each draw
            // then retries the rebuild and returns early.
            if (vrc <= 0) return;
            m_vb = new VertexBuffer(m_d3d, CustomVertex.PositionColored.StrideSize * vrc * 2, Usage.None,
                CustomVertex.PositionColored.Format, Pool.Managed);
            // Lock(0, 0) locks the whole buffer, and each Write advances through it in order.
            using (var vbuf = m_vb.Lock(0, 0, LockFlags.None))
            {
                if (m_enableX)
                {
                    vbuf.Write(new CustomVertex.PositionColored(m_org.X, 0, 0, m_colorX.ToArgb()));
                    vbuf.Write(new CustomVertex.PositionColored(m_org.X + m_length.X, 0, 0, m_colorX.ToArgb()));
                }

                if (m_enableY)
                {
                    vbuf.Write(new CustomVertex.PositionColored(0, m_org.Y, 0, m_colorY.ToArgb()));
                    vbuf.Write(new CustomVertex.PositionColored(0, m_org.Y + m_length.Y, 0, m_colorY.ToArgb()));
                }

                if (m_enableZ)
                {
                    vbuf.Write(new CustomVertex.PositionColored(0, 0, m_org.Z, m_colorZ.ToArgb()));
                    vbuf.Write(new CustomVertex.PositionColored(0, 0, m_org.Z + m_length.Z, m_colorZ.ToArgb()));
                }

                m_vb.Unlock();
            }

            m_updateFlag = false;
        }

        /// <summary>
        /// Rebuilds if stale, then saves the lighting and depth states. Lighting is turned off so
        /// the vertex colours show unlit. The texture at stage 0 and the material are cleared
        /// before drawing, and the two saved states are restored afterwards.
        /// </summary>
        protected override void DrawModel()
        {
            if (m_updateFlag) CreateVertex();
            if (m_vb == null) return;
            bool oldLight = m_d3d.GetRenderState<bool>(RenderState.Lighting);
            m_d3d.SetRenderState(RenderState.Lighting, false);
            bool oldDepth = m_d3d.GetRenderState<bool>(RenderState.ZEnable);
            m_d3d.SetRenderState(RenderState.ZEnable, ZEnable);
            m_d3d.Material = new Material();
            m_d3d.SetTexture(0, null);
            m_d3d.SetStreamSource(0, m_vb, 0, CustomVertex.PositionColored.StrideSize);
            m_d3d.VertexFormat = CustomVertex.PositionColored.Format;
            // In a LineList each pair of vertices is one line, so m_vertexCount lines consume all
            // 2 × m_vertexCount vertices.
            m_d3d.DrawPrimitives(PrimitiveType.LineList, 0, m_vertexCount);
            m_d3d.SetRenderState(RenderState.Lighting, oldLight);
            m_d3d.SetRenderState(RenderState.ZEnable, oldDepth);
        }
    }
}
