/*
 * Each struct pairs a field layout with the matching Direct3D 9 flexible vertex format flags and
 * byte stride. The explicit ICustomVertex members forward to the statics, so code that holds only
 * the interface reads the same values. Buffers are sized as StrideSize times the vertex count and
 * drawn with Format set on the device.
 */
using System.Runtime.InteropServices;
using SlimDX;
using SlimDX.Direct3D9;

namespace SDXLib
{
    /// <summary>
    /// Vertex layouts for fixed-function buffers. Each struct is copied into buffers byte for byte, so
    /// its fields are in vertex order and StrideSize is its size; Format and StrideSize are static so
    /// callers can read them without an instance.
    /// </summary>
    public static class CustomVertex
    {
        /// <summary>
        /// Twelve bytes of position plus a four-byte packed ARGB colour give the stride of 16;
        /// LineBox fills Color from Color.ToArgb().
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PositionColored : ICustomVertex
        {
            public Vector3 Position;
            public int Color;

            public PositionColored(float x, float y, float z, int color)
                : this(new Vector3(x, y, z), color)
            {
            }

            public PositionColored(Vector3 position, int color)
            {
                Position = position;
                Color = color;
            }

            public static VertexFormat Format { get { return VertexFormat.Position | VertexFormat.Diffuse; } }
            public static int StrideSize { get { return 16; } }
            VertexFormat ICustomVertex.Format { get { return Format; } }
            int ICustomVertex.StrideSize { get { return StrideSize; } }
        }

        /// <summary>
        /// Three position floats, three normal floats and two texture floats make eight floats, or
        /// 32 bytes, in the order the Position, Normal and Texture1 flags expect; with no
        /// constructor, a new value starts all zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PositionNormalTextured : ICustomVertex
        {
            public float X, Y, Z;
            public float Nx, Ny, Nz;
            public float Tu, Tv;

            public static VertexFormat Format { get { return VertexFormat.Position | VertexFormat.Normal | VertexFormat.Texture1; } }
            public static int StrideSize { get { return 32; } }
            VertexFormat ICustomVertex.Format { get { return Format; } }
            int ICustomVertex.StrideSize { get { return StrideSize; } }
        }

        /// <summary>
        /// A single Vector3 of three floats, hence the stride of 12.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PositionOnly : ICustomVertex
        {
            public Vector3 Position;

            public PositionOnly(Vector3 position)
            {
                Position = position;
            }

            public static VertexFormat Format { get { return VertexFormat.Position; } }
            public static int StrideSize { get { return 12; } }
            VertexFormat ICustomVertex.Format { get { return Format; } }
            int ICustomVertex.StrideSize { get { return StrideSize; } }
        }

        /// <summary>
        /// Position, then one texture coordinate pair: 12 plus 8 bytes, a stride of 20.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PositionTextured : ICustomVertex
        {
            public Vector3 Position;
            public float Tu, Tv;

            public PositionTextured(Vector3 position, float tu, float tv)
            {
                Position = position;
                Tu = tu;
                Tv = tv;
            }

            public static VertexFormat Format { get { return VertexFormat.Position | VertexFormat.Texture1; } }
            public static int StrideSize { get { return 20; } }
            VertexFormat ICustomVertex.Format { get { return Format; } }
            int ICustomVertex.StrideSize { get { return StrideSize; } }
        }
    }
}
