// Stand-in for SlimDX: a stream over a block of memory (a locked buffer, texture or mesh part),
// with typed reads and writes of blittable structs. Writing past the end throws, as SlimDX does.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SlimDX
{
	public class DataStream : Stream
	{
		byte[] m_data;
		int m_offset;
		int m_length;
		int m_position;

		/// <summary>
		/// A stream over length bytes of data from offset.
		/// </summary>
		internal DataStream(byte[] data, int offset, int length)
		{
			m_data = data;
			m_offset = offset;
			m_length = length;
		}

		/// <summary>
		/// Locks size bytes of data from offset; size 0 locks to the end.
		/// </summary>
		internal static DataStream Lock(byte[] data, int offset, int size)
		{
			return new DataStream(data, offset, size == 0 ? data.Length - offset : size);
		}

		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanSeek
		{
			get { return true; }
		}

		public override bool CanWrite
		{
			get { return true; }
		}

		public override long Length
		{
			get { return m_length; }
		}

		public override long Position
		{
			get { return m_position; }
			set { Seek(value, SeekOrigin.Begin); }
		}

		public override void Flush()
		{
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			long p = offset + (origin == SeekOrigin.Current ? m_position : origin == SeekOrigin.End ? m_length : 0);
			if (p < 0 || p > m_length)
			{
				throw new ArgumentOutOfRangeException("offset");
			}
			m_position = (int)p;
			return p;
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException("A DataStream has the fixed length of the memory it covers.");
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int n = Math.Min(count, m_length - m_position);
			Buffer.BlockCopy(m_data, m_offset + m_position, buffer, offset, n);
			m_position += n;
			return n;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (count > m_length - m_position)
			{
				throw new EndOfStreamException("Write past the end of the DataStream.");
			}
			Buffer.BlockCopy(buffer, offset, m_data, m_offset + m_position, count);
			m_position += count;
		}

		public void Write<T>(T value) where T : struct
		{
			WriteRange<T>(new T[] { value });
		}

		public void WriteRange<T>(T[] data) where T : struct
		{
			int size = Marshal.SizeOf(typeof(T)) * data.Length;
			if (size > m_length - m_position)
			{
				throw new EndOfStreamException("Write past the end of the DataStream.");
			}
			GCHandle h = GCHandle.Alloc(data, GCHandleType.Pinned);
			try
			{
				Marshal.Copy(h.AddrOfPinnedObject(), m_data, m_offset + m_position, size);
			}
			finally
			{
				h.Free();
			}
			m_position += size;
		}

		public T[] ReadRange<T>(int count) where T : struct
		{
			T[] ret = new T[count];
			ReadRange<T>(ret, 0, count);
			return ret;
		}

		/// <summary>
		/// Reads count elements into buffer from offset; returns the number read.
		/// </summary>
		public int ReadRange<T>(T[] buffer, int offset, int count) where T : struct
		{
			int elem = Marshal.SizeOf(typeof(T));
			count = Math.Min(count, (m_length - m_position) / elem);
			GCHandle h = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				Marshal.Copy(m_data, m_offset + m_position, h.AddrOfPinnedObject() + offset * elem, count * elem);
			}
			finally
			{
				h.Free();
			}
			m_position += count * elem;
			return count;
		}
	}
}
