using SlimDX;
using SlimDX.Direct3D9;

namespace SDXLib
{
    /// <summary>
    /// ボックスのライン図形
    /// </summary>
    public class LineBox : PrimitiveLineModel
    {
        /// <summary>
        /// The corners of the back face (+Z, m_pos[0]) and the front face (-Z, m_pos[1]), each in the
        /// order top-left, top-right, bottom-right, bottom-left; vertex i of the box is
        /// m_pos[i / 4][i % 4].
        /// </summary>
        protected Vector3[][] m_pos;

        public LineBox(Device d)
            : base(d)
        {
        }

        /// <summary>
        /// Builds the 8 corners around offset and the 12 edges.
        /// </summary>
        public void CreateBox(float width, float height, float depth, Vector3 offset, System.Drawing.Color col)
        {
            m_col = col;
            float w = width / 2, h = height / 2, d = depth / 2;
            m_pos = new Vector3[2][];
            for (int i = 0; i < 2; i++)
            {
                float z = i == 0 ? d : -d;
                m_pos[i] = new Vector3[] { new Vector3(-w, h, z) + offset, new Vector3(w, h, z) + offset,
                                           new Vector3(w, -h, z) + offset, new Vector3(-w, -h, z) + offset };
            }

            m_vertex = new CustomVertex.PositionColored[8];
            int iCol = col.ToArgb();
            for (int i = 0; i < 8; i++) m_vertex[i] = new CustomVertex.PositionColored(m_pos[i / 4][i % 4], iCol);

            CreateVertexBuffer();

            m_index = new ushort[] { 0, 1, 1, 2, 2, 3, 3, 0,//奥
                                     4, 5, 5, 6, 6, 7, 7, 4,//手前
                                     0, 4, 1, 5, 2, 6, 3, 7 //奥行き
            };

            CreateIndexBuffer();
        }
    }
}
