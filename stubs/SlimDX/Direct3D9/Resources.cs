// Stand-in for SlimDX (Direct3D 9): textures, surfaces and buffers. Buffers and textures lock onto
// memory of their own size that keeps its contents between locks; Texture.FromFile keeps the file's
// image, which Surface.ToStream hands back as a BMP through System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace SlimDX.Direct3D9
{
	public class BaseTexture : ComObject
	{
	}

	public class Texture : BaseTexture
	{
		int m_width, m_height, m_bytesPerPixel;
		byte[] m_data;
		internal byte[] m_image;

		public Texture(Device device, int width, int height, int levelCount, Usage usage, Format format, Pool pool)
		{
			m_width = width;
			m_height = height;
			m_bytesPerPixel = format == Format.A32B32G32R32F ? 16 : format == Format.D16 ? 2 : 4;
		}

		Texture(byte[] image)
		{
			m_image = image;
		}

		public static Texture FromFile(Device device, string fileName)
		{
			return new Texture(File.ReadAllBytes(fileName));
		}

		public static Texture FromFile(Device device, string fileName, Usage usage, Pool pool)
		{
			return FromFile(device, fileName);
		}

		public static Texture FromMemory(Device device, byte[] memory, int width, int height, int levelCount, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
		{
			return new Texture(memory);
		}

		/// <summary>
		/// The top level's memory, rows of width x bytes-per-pixel bytes; made on the first lock.
		/// </summary>
		public DataRectangle LockRectangle(int level, LockFlags flags)
		{
			if (m_data == null)
			{
				m_data = new byte[m_width * m_height * m_bytesPerPixel];
			}
			return new DataRectangle(DataStream.Lock(m_data, 0, 0));
		}

		public void UnlockRectangle(int level)
		{
		}

		public Surface GetSurfaceLevel(int level)
		{
			return new Surface(this);
		}
	}

	public class Surface : ComObject
	{
		Texture m_texture;

		internal Surface()
		{
		}

		internal Surface(Texture texture)
		{
			m_texture = texture;
		}

		public static Surface CreateDepthStencil(Device device, int width, int height, Format format, MultisampleType multisampleType, int multisampleQuality, bool discard)
		{
			return new Surface();
		}

		/// <summary>
		/// The image of a texture read from a file, as a BMP file in memory.
		/// </summary>
		public static DataStream ToStream(Surface surface, ImageFileFormat format)
		{
			if (surface.m_texture == null || surface.m_texture.m_image == null)
			{
				throw new NotSupportedException("The SlimDX stand-in keeps pixels only for textures read from image files.");
			}
			using (MemoryStream src = new MemoryStream(surface.m_texture.m_image))
			using (Image image = Image.FromStream(src))
			using (MemoryStream bmp = new MemoryStream())
			{
				image.Save(bmp, ImageFormat.Bmp);
				byte[] data = bmp.ToArray();
				return DataStream.Lock(data, 0, 0);
			}
		}
	}

	public struct VertexBufferDescription
	{
		public VertexFormat FVF;
	}

	/// <summary>
	/// The memory of a vertex or index buffer, which Lock hands out.
	/// </summary>
	public class Resource : ComObject
	{
		internal byte[] m_data;

		internal Resource(int sizeInBytes)
		{
			m_data = new byte[sizeInBytes];
		}

		public DataStream Lock(int offset, int size, LockFlags flags)
		{
			return DataStream.Lock(m_data, offset, size);
		}

		public void Unlock()
		{
		}
	}

	public class VertexBuffer : Resource
	{
		public VertexBufferDescription Description { get; private set; }

		public VertexBuffer(Device device, int sizeInBytes, Usage usage, VertexFormat format, Pool pool)
			: base(sizeInBytes)
		{
			Description = new VertexBufferDescription { FVF = format };
		}
	}

	public class IndexBuffer : Resource
	{
		public IndexBuffer(Device device, int sizeInBytes, Usage usage, Pool pool, bool sixteenBit)
			: base(sizeInBytes)
		{
		}
	}

	public class VertexDeclaration : ComObject
	{
		public VertexDeclaration(Device device, VertexElement[] elements)
		{
		}
	}
}
