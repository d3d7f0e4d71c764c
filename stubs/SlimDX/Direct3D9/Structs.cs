// Stand-in for SlimDX (Direct3D 9): the plain data structures (result codes, present parameters,
// viewport, light, material, vertex elements), laid out as Direct3D's.
using System.Runtime.InteropServices;

namespace SlimDX.Direct3D9
{
	public static class ResultCode
	{
		public static Result Success
		{
			get { return new Result(0); }
		}

		public static Result Failure
		{
			get { return new Result(unchecked((int)0x80004005)); }
		}

		public static Result DeviceLost
		{
			get { return new Result(unchecked((int)0x88760868)); }
		}

		public static Result DeviceNotReset
		{
			get { return new Result(unchecked((int)0x88760869)); }
		}
	}

	public class PresentParameters
	{
		public int BackBufferWidth { get; set; }
		public int BackBufferHeight { get; set; }
		public bool Windowed { get; set; }
		public SwapEffect SwapEffect { get; set; }
		public bool EnableAutoDepthStencil { get; set; }
		public Format AutoDepthStencilFormat { get; set; }
		public PresentInterval PresentationInterval { get; set; }
		public MultisampleType Multisample { get; set; }
		public int MultisampleQuality { get; set; }

		public PresentParameters Clone()
		{
			return (PresentParameters)MemberwiseClone();
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct Viewport
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;
		public float MinZ;
		public float MaxZ;

		public Viewport(int x, int y, int width, int height, float minZ, float maxZ)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
			MinZ = minZ;
			MaxZ = maxZ;
		}
	}

	/// <summary>
	/// Only three light fields are kept here; SlimDX's Light also carries ambient and specular
	/// colours, position, range, falloff, attenuation and the cone angles.
	/// </summary>
	public struct Light
	{
		public LightType Type;
		public Color4 Diffuse;
		public Vector3 Direction;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct Material
	{
		public Color4 Diffuse;
		public Color4 Ambient;
		public Color4 Specular;
		public Color4 Emissive;
		public float Power;
	}

	public struct ExtendedMaterial
	{
		public Material MaterialD3D;
		public string TextureFileName;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct VertexElement
	{
		public short Stream;
		public short Offset;
		public DeclarationType Type;
		public DeclarationMethod Method;
		public DeclarationUsage Usage;
		public byte UsageIndex;

		/// <summary>
		/// The element that ends a declaration.
		/// </summary>
		public static VertexElement VertexDeclarationEnd
		{
			get { return new VertexElement(255, 0, DeclarationType.Unused, DeclarationMethod.Default, DeclarationUsage.Position, 0); }
		}

		public VertexElement(short stream, short offset, DeclarationType type, DeclarationMethod method, DeclarationUsage usage, byte usageIndex)
		{
			Stream = stream;
			Offset = offset;
			Type = type;
			Method = method;
			Usage = usage;
			UsageIndex = usageIndex;
		}
	}

	/// <summary>
	/// A run of faces of one attribute id in an attribute-sorted mesh.
	/// </summary>
	public struct AttributeRange
	{
		/// <summary>
		/// Only the run of faces is kept here; SlimDX's AttributeRange also gives the first vertex
		/// and the vertex count of the run.
		/// </summary>
		public int AttribId;
		public int FaceStart;
		public int FaceCount;
	}
}
