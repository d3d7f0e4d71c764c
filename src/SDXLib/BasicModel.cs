/*
 * Draws lines, triangles and quads immediately with Direct3D 9. Vertex structs implementing
 * IBasicVertex expose their points and colours as arrays, and the VertexListTo… helpers flatten
 * sequences of them. DrawBasicPrimitive copies the arrays into a temporary vertex buffer,
 * optionally overrides lighting and culling, draws, then restores both states. The Draw… wrappers
 * pick the primitive type, count and culling. MoveBasicVertex and RotateBasicVertex rewrite a
 * vertex's points through PointArray.
 */
using System.Collections.Generic;
using System.Drawing;
using SlimDX;
using SlimDX.Direct3D9;

namespace SDXLib
{
    public class BasicModel : PrimitiveModel
    {
        /// <summary>
        /// Length is the number of points. The getters return new arrays in point order, so editing
        /// a returned array does not change the vertex. The setters read from index 0 upward and
        /// need at least as many elements as the struct stores.
        /// </summary>
        public interface IBasicVertex
        {
            int Length { get; }
            Vector3[] PointArray { get; set; }
            Color[] ColorArray { get; set; }
        }

        public enum PolygonType { List, Strip, Fan }

        /// <summary>
        /// Has a single colour: the ColorArray getter repeats it for both ends, and the setter
        /// keeps only element 0.
        /// </summary>
        public struct LineVertex : IBasicVertex
        {
            public Vector3 St;
            public Vector3 Ed;
            public Color Color;

            public LineVertex(Vector3 st, Vector3 ed, Color color)
            {
                St = st;
                Ed = ed;
                Color = color;
            }

            public int Length { get { return 2; } }

            public Vector3[] PointArray
            {
                get { return new[] { St, Ed }; }
                set
                {
                    St = value[0];
                    Ed = value[1];
                }
            }

            public Color[] ColorArray
            {
                get { return new[] { Color, Color }; }
                set { Color = value[0]; }
            }
        }

        /// <summary>
        /// One triangle with a single colour, repeated three times by ColorArray; the setter keeps
        /// only element 0.
        /// </summary>
        public struct PolygonVertex : IBasicVertex
        {
            public Vector3 P1, P2, P3;
            public Color Color;

            public PolygonVertex(Vector3 p1, Vector3 p2, Vector3 p3, Color color)
            {
                P1 = p1;
                P2 = p2;
                P3 = p3;
                Color = color;
            }

            public int Length { get { return 3; } }

            public Vector3[] PointArray
            {
                get { return new[] { P1, P2, P3 }; }
                set
                {
                    P1 = value[0];
                    P2 = value[1];
                    P3 = value[2];
                }
            }

            public Color[] ColorArray
            {
                get { return new[] { Color, Color, Color }; }
                set { Color = value[0]; }
            }
        }

        /// <summary>
        /// Four corners in triangle-strip order, each with its own colour, so a two-triangle strip
        /// from P1 to P4 covers the quad.
        /// </summary>
        public struct PlaneVertex : IBasicVertex
        {
            public Vector3 P1;
            public Vector3 P2;
            public Vector3 P3;
            public Vector3 P4;
            public Color Color1;
            public Color Color2;
            public Color Color3;
            public Color Color4;

            public PlaneVertex(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, Color color)
            {
                P1 = p1;
                P2 = p2;
                P3 = p3;
                P4 = p4;
                Color1 = color;
                Color2 = color;
                Color3 = color;
                Color4 = color;
            }

            public PlaneVertex(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, Color col1, Color col2, Color col3,
                Color col4)
            {
                P1 = p1;
                P2 = p2;
                P3 = p3;
                P4 = p4;
                Color1 = col1;
                Color2 = col2;
                Color3 = col3;
                Color4 = col4;
            }

            /// <summary>
            /// Builds a square of half-width size on the XZ plane at y = 0, with corners ordered
            /// (-,-), (-,+), (+,-), (+,+) for the strip. Size 1 puts the corners at ±1.
            /// </summary>
            public PlaneVertex(float size, Color color)
            {
                P1 = new Vector3(-size, 0, -size);
                P2 = new Vector3(-size, 0, size);
                P3 = new Vector3(size, 0, -size);
                P4 = new Vector3(size, 0, size);
                Color1 = color;
                Color2 = color;
                Color3 = color;
                Color4 = color;
            }


            public int Length { get { return 4; } }

            public Vector3[] PointArray
            {
                get { return new[] { P1, P2, P3, P4 }; }
                set
                {
                    P1 = value[0];
                    P2 = value[1];
                    P3 = value[2];
                    P4 = value[3];
                }
            }

            public Color[] ColorArray
            {
                get { return new[] { Color1, Color2, Color3, Color4 }; }
                set
                {
                    Color1 = value[0];
                    Color2 = value[1];
                    Color3 = value[2];
                    Color4 = value[3];
                }
            }
        }

        public BasicModel() : base(null) { }

        /// <summary>
        /// Appends each vertex's points and colours in sequence order. Both ref arguments are
        /// replaced with new arrays, and an empty sequence gives empty arrays.
        /// </summary>
        public static void VertexListToArray<T>(IEnumerable<T> vertexList, ref Vector3[] PointArray, ref Color[] ColorArray)
            where T : IBasicVertex
        {
            var pa = new List<Vector3>();
            var ca = new List<Color>();
            foreach (var v in vertexList)
            {
                pa.AddRange(v.PointArray);
                ca.AddRange(v.ColorArray);
            }

            PointArray = pa.ToArray();
            ColorArray = ca.ToArray();
        }

        public static Vector3[] VertexListToPointArray<T>(IEnumerable<T> vertexList) where T : IBasicVertex
        {
            var pa = new List<Vector3>();
            foreach (var v in vertexList)
                pa.AddRange(v.PointArray);
            return pa.ToArray();
        }

        public static Color[] VertexListToColorArray<T>(IEnumerable<T> vertexList) where T : IBasicVertex
        {
            var ca = new List<Color>();
            foreach (var v in vertexList)
                ca.AddRange(v.ColorArray);
            return ca.ToArray();
        }

        /// <summary>
        /// A new managed buffer is filled on every call and disposed on return. colors needs at
        /// least as many entries as vers. A null light or culling keeps the device's current value,
        /// though both states are still saved and restored. A positive primitiveCount is used as
        /// given; otherwise it is derived from the vertex count.
        /// </summary>
        public static void DrawBasicPrimitive(Device d3d, Vector3[] vers, Color[] colors, PrimitiveType type, int primitiveCount,
            bool? light, Cull? culling)
        {
            int vt = vers.Length;
            using (var vb = new VertexBuffer(d3d, CustomVertex.PositionColored.StrideSize * vt,
                    Usage.None, CustomVertex.PositionColored.Format, Pool.Managed))
            {
                using (var vbuf = vb.Lock(0, 0, LockFlags.None))
                {
                    for (int i = 0; i < vt; i++)
                        vbuf.Write(new CustomVertex.PositionColored(vers[i], colors[i].ToArgb()));
                    vb.Unlock();
                }

                bool oldLight = d3d.GetRenderState<bool>(RenderState.Lighting);
                if (light != null)
                    d3d.SetRenderState(RenderState.Lighting, (bool)light);

                var oldCull = (Cull)d3d.GetRenderState(RenderState.CullMode);
                if (culling != null)
                    d3d.SetRenderState(RenderState.CullMode, (Cull)culling);

                d3d.Material = new Material();
                d3d.SetTexture(0, null);
                d3d.SetStreamSource(0, vb, 0, CustomVertex.PositionColored.StrideSize);
                d3d.VertexFormat = CustomVertex.PositionColored.Format;
                // Despite its name, vertexCount holds the primitive count given to DrawPrimitives.
                // Integer division drops leftovers: 7 vertices give 2 triangles as a TriangleList,
                // 3 lines as a LineList, 6 lines as a LineStrip and 5 triangles as a TriangleStrip
                // or fan.
                int vertexCount;
                if (primitiveCount > 0)
                    vertexCount = primitiveCount;
                else
                {
                    switch (type)
                    {
                        case PrimitiveType.PointList:
                            vertexCount = vt;
                            break;
                        case PrimitiveType.LineList:
                            vertexCount = vt / 2;
                            break;
                        case PrimitiveType.LineStrip:
                            vertexCount = vt - 1;
                            break;
                        case PrimitiveType.TriangleList:
                            vertexCount = vt / 3;
                            break;
                        case PrimitiveType.TriangleStrip:
                            vertexCount = vt - 2;
                            break;
                        case PrimitiveType.TriangleFan:
                            vertexCount = vt - 2;
                            break;
                        default:
                            vertexCount = vt;
                            break;
                    }
                }

                d3d.DrawPrimitives(type, 0, vertexCount);
                d3d.SetRenderState(RenderState.CullMode, oldCull);
                d3d.SetRenderState(RenderState.Lighting, oldLight);
            }
        }

        /// <summary>
        /// The vertex is passed by ref because T may be a struct and the change must reach the
        /// caller. The getter's array is translated and written back through the setter. A line
        /// from (0,0,0) to (1,0,0) moved by (0,2,0) becomes (0,2,0) to (1,2,0).
        /// </summary>
        public static void MoveBasicVertex<T>(ref T vertex, Vector3 move) where T : IBasicVertex
        {
            var ary = vertex.PointArray;
            int length = ary.Length;
            var v = new Vector3[length];
            for (int i = 0; i < length; i++)
                v[i] = ary[i] + move;
            vertex.PointArray = v;
        }

        /// <summary>
        /// Angles are in degrees: rotate.Y is yaw, rotate.X pitch and rotate.Z roll. The points are
        /// shifted so org sits at the origin, rotated, then shifted back, which turns them about
        /// org. With SlimDX row vectors, the left-most matrix applies first.
        /// </summary>
        public static void RotateBasicVertex<T>(ref T vertex, Vector3 rotate, Vector3 org) where T : IBasicVertex
        {
            var ary = vertex.PointArray;
            int length = ary.Length;
            var v = new Vector3[length];
            var mat = Matrix.Translation(-org) *
                      Matrix.RotationYawPitchRoll(Geometry.DegreeToRadian(rotate.Y), Geometry.DegreeToRadian(rotate.X),
                          Geometry.DegreeToRadian(rotate.Z)) * Matrix.Translation(org);
            for (int i = 0; i < length; i++)
                v[i] = Vector3.TransformCoordinate(ary[i], mat);
            vertex.PointArray = v;
        }

        /// <summary>
        /// Draws one line with lighting off, so the stored colour shows as is.
        /// </summary>
        public static void DrawLine(Device d3d, LineVertex line)
        {
            DrawBasicPrimitive(d3d, line.PointArray, line.ColorArray, PrimitiveType.LineList, 1, false, null);
        }

        /// <summary>
        /// With continueLine, all points from all lines form one strip of points minus one
        /// segments. This also joins each line's end to the next line's start; for example, 2 lines
        /// give 4 points and 3 segments.
        /// </summary>
        public static void DrawLines(Device d3d, LineVertex[] lines, bool continueLine)
        {
            PrimitiveType type;
            if (continueLine)
                type = PrimitiveType.LineStrip;
            else
                type = PrimitiveType.LineList;
            DrawBasicPrimitive(d3d, VertexListToPointArray(lines), VertexListToColorArray(lines), type, 0, false, null);
        }

        public static void DrawPolygon(Device d3d, PolygonVertex pol)
        {
            // Draws one triangle under the device's current cull mode, so a back-facing triangle
            // may be culled.
            DrawBasicPrimitive(d3d, pol.PointArray, pol.ColorArray, PrimitiveType.TriangleList, 1, false, null);
        }

        public static void DrawBothPolygon(Device d3d, PolygonVertex pol)
        {
            // Cull.None shows both faces of the triangle.
            DrawBasicPrimitive(d3d, pol.PointArray, pol.ColorArray, PrimitiveType.TriangleList, 1, false, Cull.None);
        }

        /// <summary>
        /// Every three flattened points form a triangle. bothPolygon turns culling off; otherwise
        /// the current cull mode is kept.
        /// </summary>
        public static void DrawPolygonList(Device d3d, PolygonVertex[] pols, bool bothPolygon)
        {
            Cull? cull = null;
            if (bothPolygon) cull = Cull.None;
            DrawBasicPrimitive(d3d, VertexListToPointArray(pols), VertexListToColorArray(pols), PrimitiveType.TriangleList,
                0,
                false, cull);
        }

        /// <summary>
        /// Takes raw point and colour arrays. The primitive count comes from the point count for
        /// the chosen list, strip or fan.
        /// </summary>
        public static void DrawPolygons(Device d3d, Vector3[] pols, Color[] colors, PolygonType type, bool bothPolygon)
        {
            PrimitiveType pt;
            switch (type)
            {
                case PolygonType.List:
                    pt = PrimitiveType.TriangleList;
                    break;
                case PolygonType.Strip:
                    pt = PrimitiveType.TriangleStrip;
                    break;
                case PolygonType.Fan:
                    pt = PrimitiveType.TriangleFan;
                    break;
                default:
                    pt = PrimitiveType.TriangleList;
                    break;
            }

            Cull? cull = null;
            if (bothPolygon) cull = Cull.None;
            DrawBasicPrimitive(d3d, pols, colors, pt, 0, false, cull);
        }

        public static void DrawPlane(Device d3d, PlaneVertex pol)
        {
            // P1..P4 as a TriangleStrip give exactly two triangles, which together cover the quad.
            DrawBasicPrimitive(d3d, pol.PointArray, pol.ColorArray, PrimitiveType.TriangleStrip, 2, false, null);
        }

        public static void DrawBothPlane(Device d3d, PlaneVertex pol)
        {
            // The same two-triangle quad with culling off, so it is visible from either side.
            DrawBasicPrimitive(d3d, pol.PointArray, pol.ColorArray, PrimitiveType.TriangleStrip, 2, false, Cull.None);
        }
    }
}
