using System;
using SlimDX.Direct3D9;

namespace SDXLib
{
    /// <summary>
    /// Base of the models drawn from one vertex buffer (axes, grid, immediate shapes). Subclasses
    /// build m_vb and draw it in DrawModel; Enable lets a subclass skip drawing.
    /// </summary>
    public class PrimitiveModel : IDisposable
    {
        protected Device m_d3d;
        protected VertexBuffer m_vb;

        public bool Enable = true;

        protected PrimitiveModel(Device d)
        {
            m_d3d = d;
        }

        public void Draw()
        {
            DrawModel();
        }

        protected virtual void DrawModel()
        {
        }

        public virtual void Dispose()
        {
            if (m_vb != null) { m_vb.Dispose(); m_vb = null; }
        }
    }
}
