// Stand-in for SlimDX (Direct3D 9): the device. Nothing is drawn; render states, transforms, lights,
// viewport, render target and depth surface keep what is set and read it back; Present, Reset and
// TestCooperativeLevel report success.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SlimDX.Direct3D9
{
	public class Device : ComObject
	{
		Dictionary<RenderState, int> m_renderStates = new Dictionary<RenderState, int>();
		Dictionary<TransformState, Matrix> m_transforms = new Dictionary<TransformState, Matrix>();
		Dictionary<int, Light> m_lights = new Dictionary<int, Light>();
		Surface m_renderTarget;

		public Viewport Viewport { get; set; }
		public Surface DepthStencilSurface { get; set; }
		public Material Material { get; set; }
		public IndexBuffer Indices { get; set; }
		public VertexFormat VertexFormat { get; set; }
		public VertexDeclaration VertexDeclaration { get; set; }

		/// <summary>
		/// Render states start at Direct3D's defaults for the states the editor reads back.
		/// </summary>
		public Device(Direct3D direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, params PresentParameters[] presentParameters)
		{
			m_renderStates[RenderState.ZEnable] = presentParameters[0].EnableAutoDepthStencil ? 1 : 0;
			m_renderStates[RenderState.Lighting] = 1;
			m_renderStates[RenderState.CullMode] = (int)Cull.Counterclockwise;
			Reset(presentParameters);
		}

		/// <summary>
		/// New back buffer and depth surfaces, and a viewport over the whole back buffer.
		/// </summary>
		public Result Reset(params PresentParameters[] presentParameters)
		{
			PresentParameters pp = presentParameters[0];
			m_renderTarget = new Surface();
			DepthStencilSurface = new Surface();
			Viewport = new Viewport(0, 0, pp.BackBufferWidth, pp.BackBufferHeight, 0f, 1f);
			return ResultCode.Success;
		}

		public Result TestCooperativeLevel()
		{
			return ResultCode.Success;
		}

		public Result Present()
		{
			return ResultCode.Success;
		}

		public void SetRenderState(RenderState state, int value)
		{
			m_renderStates[state] = value;
		}

		public void SetRenderState(RenderState state, bool value)
		{
			SetRenderState(state, value ? 1 : 0);
		}

		public void SetRenderState<T>(RenderState state, T value) where T : struct
		{
			SetRenderState(state, Convert.ToInt32(value));
		}

		public int GetRenderState(RenderState state)
		{
			int value;
			m_renderStates.TryGetValue(state, out value);
			return value;
		}

		/// <summary>
		/// The state as bool or as an enumeration.
		/// </summary>
		public T GetRenderState<T>(RenderState state) where T : struct
		{
			int value = GetRenderState(state);
			if (typeof(T) == typeof(bool))
			{
				return (T)(object)(value != 0);
			}
			return (T)Enum.ToObject(typeof(T), value);
		}

		public void SetTransform(TransformState state, Matrix value)
		{
			m_transforms[state] = value;
		}

		public Matrix GetTransform(TransformState state)
		{
			Matrix value;
			return m_transforms.TryGetValue(state, out value) ? value : Matrix.Identity;
		}

		public void SetLight(int index, Light light)
		{
			m_lights[index] = light;
		}

		public Light GetLight(int index)
		{
			Light light;
			m_lights.TryGetValue(index, out light);
			return light;
		}

		public void EnableLight(int index, bool enable)
		{
		}

		public Surface GetRenderTarget(int index)
		{
			return m_renderTarget;
		}

		public void SetRenderTarget(int index, Surface target)
		{
			m_renderTarget = target;
		}

		public void SetTexture(int sampler, BaseTexture texture)
		{
		}

		public void SetStreamSource(int stream, VertexBuffer buffer, int offset, int stride)
		{
		}

		public void Clear(ClearFlags flags, Color4 color, float z, int stencil)
		{
		}

		public void Clear(ClearFlags flags, int color, float z, int stencil)
		{
		}

		public void BeginScene()
		{
		}

		public void EndScene()
		{
		}

		public void DrawPrimitives(PrimitiveType type, int startVertex, int primitiveCount)
		{
		}

		public void DrawIndexedPrimitives(PrimitiveType type, int baseVertex, int minVertex, int vertexCount, int startIndex, int primitiveCount)
		{
		}
	}

	/// <summary>
	/// An extra swap chain (another view); its Present reports success.
	/// </summary>
	public class SwapChain : ComObject
	{
		public SwapChain(Device device, PresentParameters presentParameters)
		{
		}

		public Surface GetBackBuffer(int index)
		{
			return new Surface();
		}

		public Result Present(Present flags, Rectangle sourceRectangle, Rectangle destinationRectangle, IntPtr windowOverride)
		{
			return ResultCode.Success;
		}
	}
}
