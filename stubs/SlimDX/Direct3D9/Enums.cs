// Stand-in for SlimDX (Direct3D 9): the enumerations the editor names, with Direct3D's values.
using System;

namespace SlimDX.Direct3D9
{
	public enum DeviceType
	{
		Hardware = 1,
		Reference = 2,
		Software = 3,
	}

	[Flags]
	public enum CreateFlags
	{
		None = 0,
		FpuPreserve = 0x2,
		SoftwareVertexProcessing = 0x20,
		HardwareVertexProcessing = 0x40,
		MixedVertexProcessing = 0x80,
	}

	public enum Blend
	{
		SourceAlpha = 5,
		InverseSourceAlpha = 6,
	}

	[Flags]
	public enum ClearFlags
	{
		None = 0,
		Target = 1,
		ZBuffer = 2,
	}

	public enum ColorSource
	{
		Material = 0,
	}

	public enum Cull
	{
		None = 1,
		Clockwise = 2,
		Counterclockwise = 3,
	}

	public enum DeclarationMethod : byte
	{
		Default = 0,
	}

	public enum DeclarationType : byte
	{
		Float1 = 0,
		Float2 = 1,
		Float3 = 2,
		Float4 = 3,
		Unused = 17,
	}

	public enum DeclarationUsage : byte
	{
		Position = 0,
		BlendWeight = 1,
		Normal = 3,
		TextureCoordinate = 5,
	}

	/// <summary>
	/// Empty in this stub, so no text format other than zero can be named, unlike SlimDX, whose
	/// DrawTextFormat names the D3DX text flags such as Left, Center and WordBreak.
	/// </summary>
	[Flags]
	public enum DrawTextFormat
	{
	}

	[Flags]
	public enum FX
	{
		None = 0,
	}

	[Flags]
	public enum Filter
	{
		None = 1,
	}

	public enum Format
	{
		Unknown = 0,
		A8R8G8B8 = 21,
		X8R8G8B8 = 22,
		D24S8 = 75,
		D16 = 80,
		R32F = 114,
		A32B32G32R32F = 116,
	}

	public enum ImageFileFormat
	{
		Bmp = 0,
	}

	public enum LightType
	{
		Directional = 3,
	}

	[Flags]
	public enum LockFlags
	{
		None = 0,
		ReadOnly = 0x10,
	}

	[Flags]
	public enum MeshFlags
	{
		Use32Bit = 0x1,
		SystemMemory = 0x110,
		Managed = 0x220,
	}

	[Flags]
	public enum MeshOptimizeFlags
	{
		AttributeSort = 0x2000000,
		IgnoreVertices = 0x10000000,
	}

	public enum MultisampleType
	{
		None = 0,
	}

	public enum Pool
	{
		Default = 0,
		Managed = 1,
	}

	[Flags]
	public enum Present
	{
		None = 0,
	}

	[Flags]
	public enum PresentInterval
	{
		Immediate = unchecked((int)0x80000000),
	}

	public enum PrimitiveType
	{
		PointList = 1,
		LineList = 2,
		LineStrip = 3,
		TriangleList = 4,
		TriangleStrip = 5,
		TriangleFan = 6,
	}

	public enum RenderState
	{
		ZEnable = 7,
		SourceBlend = 19,
		DestinationBlend = 20,
		CullMode = 22,
		AlphaBlendEnable = 27,
		SpecularEnable = 29,
		Lighting = 137,
		Ambient = 139,
		NormalizeNormals = 143,
		DiffuseMaterialSource = 145,
	}

	[Flags]
	public enum ShaderFlags
	{
		None = 0,
		SkipValidation = 0x2,
	}

	public enum SwapEffect
	{
		Discard = 1,
	}

	public enum TransformState
	{
		View = 2,
		Projection = 3,
		World = 256,
	}

	[Flags]
	public enum Usage
	{
		None = 0,
		RenderTarget = 0x1,
	}

	/// <summary>
	/// Flexible vertex format bits; the stride of a format is the sum of its parts' sizes.
	/// </summary>
	[Flags]
	public enum VertexFormat
	{
		None = 0,
		Position = 0x2,
		Normal = 0x10,
		Diffuse = 0x40,
		Texture1 = 0x100,
	}

	public enum XFileFormat
	{
		Text = 1,
	}
}
