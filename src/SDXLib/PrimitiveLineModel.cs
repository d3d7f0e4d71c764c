/*
 * Turns the subclass's vertex and index arrays into managed-pool Direct3D buffers and draws them
 * as a line list on the device given at construction. Each Create call disposes the buffer it
 * replaces, so a shape can be rebuilt, and Dispose releases both.
 */
using System;
using SlimDX.Direct3D9;

namespace SDXLib
{
    /// <summary>
    /// Base of the wireframe shapes: subclasses fill m_vertex and m_index (pairs of vertex indices,
    /// one pair a line) and call CreateVertexBuffer and CreateIndexBuffer; DrawModel draws the lines
    /// unlit.
    /// </summary>
    public class PrimitiveLineModel : IDisposable
    {
        protected Device m_d3d;
        protected CustomVertex.PositionColored[] m_vertex;
        protected ushort[] m_index;
        protected System.Drawing.Color m_col;
        protected VertexBuffer m_vb;
        protected IndexBuffer m_ib;

        public PrimitiveLineModel(Device d)
        {
            m_d3d = d;
        }

        /// <summary>
        /// A null m_vertex leaves m_vb null, and DrawModel then draws nothing.
        /// </summary>
        protected virtual void CreateVertexBuffer()
        {
            if (m_vb != null) { m_vb.Dispose(); m_vb = null; }
            if (m_vertex == null) return;

            m_vb = new VertexBuffer(m_d3d, CustomVertex.PositionColored.StrideSize * m_vertex.Length, Usage.None, CustomVertex.PositionColored.Format, Pool.Managed);
            BufferProc.SetVertexData(m_vb, m_vertex);
        }

        protected virtual void CreateIndexBuffer()
        {
            if (m_ib != null) { m_ib.Dispose(); m_ib = null; }
            if (m_index == null) return;

            // Two bytes per index, because the last argument selects 16-bit indices; this limits a
            // shape to 65536 vertices.
            m_ib = new IndexBuffer(m_d3d, m_index.Length * 2, Usage.None, Pool.Managed, true);
            BufferProc.SetIndexData(m_ib, m_index);
        }

        public void Draw()
        {
            DrawModel();
        }

        protected virtual void DrawModel()
        {
            if (m_vb == null || m_ib == null) return;
            Device d = m_d3d;
            // Lighting is saved and restored so the caller's render state survives; with it off
            // and no texture bound, each line shows its vertex colour unchanged.
            bool light = d.GetRenderState<bool>(RenderState.Lighting);
            d.SetRenderState(RenderState.Lighting, false);
            d.SetTexture(0, null);
            d.Indices = m_ib;
            d.SetStreamSource(0, m_vb, 0, CustomVertex.PositionColored.StrideSize);
            d.VertexFormat = CustomVertex.PositionColored.Format;
            // The primitive count is the index count over two: LineBox's 24 indices draw 12 lines
            // across 8 vertices.
            d.DrawIndexedPrimitives(PrimitiveType.LineList, 0, 0, m_vertex.Length, 0, m_index.Length / 2);
            d.SetRenderState(RenderState.Lighting, light);
        }

        public virtual void Dispose()
        {
            if (m_vb != null) { m_vb.Dispose(); m_vb = null; }
            if (m_ib != null) { m_ib.Dispose(); m_ib = null; }
        }
    }
}
