/*
 * Wraps a render target texture that has its own depth stencil, and draws a source texture over it
 * as a full-screen quad through an effect. The manager's ResetUnload and ResetLoad events release
 * the texture and surfaces before a device reset and rebuild them after it, from the size, format,
 * usage, pool and multisample settings that InitializeTexture stored. CreateBuffer makes the
 * quad's vertex and index buffers when SrcTexSize changes. Those buffers must exist before
 * RenderToTexture, which wraps DrawToTexture in the scene and effect Begin/End calls.
 */
using System;
using SlimDX;
using SlimDX.Direct3D9;

namespace PMDEditor
{
	public class RenderTexture : System.IDisposable
	{
		public SDXLib.D3DManager m_manager;

		public System.Drawing.Size m_targetSize;
		public System.Drawing.Size TargetSize
		{
			get { return m_targetSize; }
			// Assigning a size rebuilds the texture and surfaces with the current format, usage,
			// pool and multisample settings.
			set { InitializeTexture(value, TargetFormat, TargetUsage, TargetPool, TargetMultisampleType, TargetMultisampleQuality); }
		}

		public Texture m_targetTexture;
		public Texture TargetTexture
		{
			get { return m_targetTexture; }
			set { m_targetTexture = value; }
		}

		public Surface m_targetSurface;
		public Surface TargetSurface
		{
			get { return m_targetSurface; }
			set { m_targetSurface = value; }
		}
		public Surface m_targetStencil;
		public Surface TargetStencil
		{
			get { return m_targetStencil; }
			set { m_targetStencil = value; }
		}

		public Usage m_targetUsage;
		public Usage TargetUsage
		{
			get { return m_targetUsage; }
			set { m_targetUsage = value; }
		}

		public Pool m_targetPool;
		public Pool TargetPool
		{
			get { return m_targetPool; }
			set { m_targetPool = value; }
		}

		public Format m_targetFormat;
		public Format TargetFormat
		{
			get { return m_targetFormat; }
			set { m_targetFormat = value; }
		}

		public MultisampleType m_targetMultisampleType;
		public MultisampleType TargetMultisampleType
		{
			get { return m_targetMultisampleType; }
			set { m_targetMultisampleType = value; }
		}

		public int m_targetMultisampleQuality;
		public int TargetMultisampleQuality
		{
			get { return m_targetMultisampleQuality; }
			set { m_targetMultisampleQuality = value; }
		}

		public VertexBuffer m_vb;
		public IndexBuffer m_ib;

		public System.Drawing.Size m_srcTexSize;
		public System.Drawing.Size SrcTexSize
		{
			get { return m_srcTexSize; }
			set
			{
				// An unchanged size returns early; since the default is 0x0, assigning an empty
				// size never builds the buffers.
				if (m_srcTexSize == value) return;
				m_srcTexSize = value;
				CreateBuffer();
			}
		}

		public System.Drawing.Color ClearColor = System.Drawing.Color.White;

		#region コンストラクタなど
		public RenderTexture(SDXLib.D3DManager manager, System.Drawing.Size s)
			:this(manager, s, 
					  Usage.RenderTarget,
					  Pool.Default,
					  MultisampleType.None,
					  0
			)
		{

		}
		public RenderTexture(SDXLib.D3DManager manager, System.Drawing.Size s, 
					Usage usage, Pool pool,
					MultisampleType mt, int mq)
		{
			m_manager = manager;
			// Dispose removes these subscriptions; until then the manager's events hold a
			// reference to this object.
			m_manager.ResetUnload += new System.EventHandler(Event_DeviceUnload);
			m_manager.ResetLoad += new System.EventHandler(Event_DeviceReset);

			InitializeTexture(s, Format.A8R8G8B8, usage, pool, mt, mq);
		}

		public RenderTexture(SDXLib.D3DManager manager, System.Drawing.Size srcSize, System.Drawing.Size dstSize)
		{
			m_manager = manager;
			m_manager.ResetUnload += new System.EventHandler(Event_DeviceUnload);
			m_manager.ResetLoad += new System.EventHandler(Event_DeviceReset);

			// The texture is built here and the buffers by the SrcTexSize assignment; the
			// TargetSize assignment then rebuilds the texture with the same settings.
			InitializeTexture(dstSize);
			this.SrcTexSize = srcSize;
			this.TargetSize = dstSize;
		}

		public void InitializeTexture(System.Drawing.Size s)
		{
			this.InitializeTexture(s, Format.A8R8G8B8, Usage.RenderTarget, Pool.Default, MultisampleType.None, 0);
		}

		public void InitializeTexture(System.Drawing.Size s, Format f, Usage usage, Pool pool, MultisampleType mt, int mq)
		{
			// Releasing first means repeated calls replace the previous objects. The depth stencil
			// is D16 at the same size, with the given multisample settings and discard enabled.
			ReleaseTexture();

			m_targetSize = s;

			TargetTexture = new Texture(
					m_manager.Direct3DDevice, s.Width, s.Height, 1,
					usage, f, pool);

			TargetSurface = TargetTexture.GetSurfaceLevel(0);

			TargetStencil = Surface.CreateDepthStencil(
					m_manager.Direct3DDevice, s.Width, s.Height, Format.D16,
					mt, mq, true);

			TargetFormat = f;
			TargetUsage = usage;
			TargetPool = pool;
			TargetMultisampleType = mt;
			TargetMultisampleQuality = mq;
		}


		public void ReleaseTexture()
		{
			// The surface from GetSurfaceLevel is disposed before the texture it belongs to.
			if (TargetStencil != null) { TargetStencil.Dispose(); TargetStencil = null; }
			if (TargetSurface != null) { TargetSurface.Dispose(); TargetSurface = null; }
			if (TargetTexture != null) { TargetTexture.Dispose(); TargetTexture = null; }
		}

		public void ResetTexture()
		{
			ReleaseTexture();
			InitializeTexture(m_targetSize, TargetFormat, TargetUsage, TargetPool, TargetMultisampleType, TargetMultisampleQuality);
		}
		#endregion

		#region イベント
		public void Event_DeviceReset(object sender, System.EventArgs e)
		{
			// After a reset the texture is rebuilt from the stored settings; the managed-pool
			// vertex and index buffers are left alone.
			ResetTexture();
		}
		public void Event_DeviceUnload(object sender, System.EventArgs e)
		{
			ReleaseTexture();
		}
		#endregion

		public static Effect LoadDefaultEffect(Device d, byte[] data)
		{
			return Effect.FromMemory(d, data, ShaderFlags.SkipValidation);
		}
		public static EffectHandle GetTextureHandle(Effect ef)
		{
			return ef.GetParameter(null, "Tex1");
		}

		public void CreateBuffer()
		{
			ReleaseBuffer();

			#region 頂点
			int joint = 4;
			SDXLib.CustomVertex.PositionTextured[] vertices = new SDXLib.CustomVertex.PositionTextured[joint];

			// Adds half a texel so each pixel samples the centre of its source texel under
			// Direct3D 9 pixel mapping; for a 512-wide source the U offset is 0.5/512 ≈ 0.00098.
			float texOffsetX = ((0.5f / (float)m_srcTexSize.Width));	// 幅(単位:テクセル)
			float texOffsetY = ((0.5f / (float)m_srcTexSize.Height)); // 高さ(単位:テクセル)
			// The corners run clockwise from top-left in clip space at depth 0.5, with V growing
			// downward.
			vertices[0] = new SDXLib.CustomVertex.PositionTextured(new Vector3(-1, +1, 0.5f),
				texOffsetX + 0.0f, texOffsetY + 0.0f);
			vertices[1] = new SDXLib.CustomVertex.PositionTextured(new Vector3(+1, +1, 0.5f),
				texOffsetX + 1.0f, texOffsetY + 0.0f);
			vertices[2] = new SDXLib.CustomVertex.PositionTextured(new Vector3(+1, -1, 0.5f),
				texOffsetX + 1.0f, texOffsetY + 1.0f);
			vertices[3] = new SDXLib.CustomVertex.PositionTextured(new Vector3(-1, -1, 0.5f),
				texOffsetX + 0.0f, texOffsetY + 1.0f);

			Device d = m_manager.Direct3DDevice;

			m_vb = new VertexBuffer(d,
					SDXLib.CustomVertex.PositionTextured.StrideSize * joint,
					Usage.None,
					SDXLib.CustomVertex.PositionTextured.Format,
					Pool.Managed);

			SDXLib.BufferProc.SetVertexData(m_vb, vertices);
			#endregion

			#region インデックス
			// Two triangles, 0-1-2 and 2-3-0, cover the quad; 16-bit indices make the buffer 6 × 2
			// = 12 bytes.
			const int inds = 6;
			ushort[] indices = new ushort[inds]
			{
				0,1,2,
				2,3,0
			};

			m_ib = new IndexBuffer(d, inds * 2, Usage.None, Pool.Managed, true);
			SDXLib.BufferProc.SetIndexData(m_ib, indices);
			#endregion
		}

		public void ReleaseBuffer()
		{
			if (m_vb != null) { m_vb.Dispose(); m_vb = null; }
			if (m_ib != null) { m_ib.Dispose(); m_ib = null; }
		}

		/// <summary>
		/// Turns off depth testing, binds the quad and makes this object's surface and depth
		/// stencil the targets. It then clears them to ClearColor and depth 1.0 and draws with pass
		/// 0 of an effect whose Begin has already been called. The device keeps these target and
		/// state settings afterwards. Exceptions are swallowed, and the pass is ended first if it
		/// had begun.
		/// </summary>
		public void DrawToTexture(Effect ef, EffectHandle texHandle, Texture tex)
		{
			bool passBegun = false;
			try
			{
				Device d = m_manager.Direct3DDevice;

				d.SetRenderState(RenderState.ZEnable, false);
				d.SetStreamSource(0, m_vb, 0, SDXLib.CustomVertex.PositionTextured.StrideSize);
				d.VertexFormat = SDXLib.CustomVertex.PositionTextured.Format;
				d.Indices = m_ib;

				d.SetRenderTarget(0, this.TargetSurface);
				d.DepthStencilSurface = this.TargetStencil;

				ClearFlags clearFlags = ClearFlags.Target | ClearFlags.ZBuffer;
				d.Clear(clearFlags, ClearColor, 1.0f, 0);

				ef.SetTexture(texHandle, tex);

				ef.BeginPass(0);
				passBegun = true;

				// Draws 4 vertices as 2 triangles, starting at index 0.
				d.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 4, 0, 2);

				ef.EndPass();
			}
			catch (Exception)
			{
				if (passBegun) { try { ef.EndPass(); } catch (Exception) { } }
			}
		}

		/// <summary>
		/// Looks up the "Tex1" parameter, so the effect must declare it; any exception is
		/// swallowed.
		/// </summary>
		public void RenderToTexture(Effect ef, Texture tex)
		{
			try
			{
				Device dev = m_manager.Direct3DDevice;
				dev.BeginScene();

				EffectHandle texHandle = GetTextureHandle(ef);

				ef.Begin(0);

				DrawToTexture(ef, texHandle, tex);

				ef.End();

				dev.EndScene();
			}
			catch (Exception)
			{

			}
		}


		/// <summary>
		/// Unsubscribing with new delegates works because delegates compare equal when they share
		/// target and method.
		/// </summary>
		public void Dispose()
		{
			ReleaseTexture();
			ReleaseBuffer();
			m_manager.ResetUnload -= new System.EventHandler(Event_DeviceUnload);
			m_manager.ResetLoad -= new System.EventHandler(Event_DeviceReset);
		}
	}
}
