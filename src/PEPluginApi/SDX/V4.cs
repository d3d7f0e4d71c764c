/*
 * Holds four floats as a mutable object for the plugin API. R, G, B and A share storage with X, Y,
 * Z and W, so a colour set through R reads back through X. Every conversion and Clone builds a new
 * object or struct from the current components, so later changes to one side do not reach the
 * other.
 */
using System;
using SlimDX;

namespace PEPlugin.SDX
{
    /// <summary>
    /// A four-component vector as an object; converts to and from SlimDX's Vector4 and, for
    /// colours (R, G, B, A), Color4.
    /// </summary>
    public class V4 : IPEVector4, ICloneable
    {
        public float X { get; set; }

        public float Y { get; set; }

        public float Z { get; set; }

        public float W { get; set; }

        public float R
        {
            get { return X; }
            set { X = value; }
        }

        public float G
        {
            get { return Y; }
            set { Y = value; }
        }

        public float B
        {
            get { return Z; }
            set { Z = value; }
        }

        public float A
        {
            get { return W; }
            set { W = value; }
        }

        public V4()
        {
        }

        public V4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public V4(V4 v)
            : this(v.X, v.Y, v.Z, v.W)
        {
        }

        /// <summary>
        /// Takes the first three components from xyz and adds w, the way an RGB colour gains an
        /// alpha.
        /// </summary>
        public V4(V3 xyz, float w)
            : this(xyz.X, xyz.Y, xyz.Z, w)
        {
        }

        public V4(Vector4 v)
            : this(v.X, v.Y, v.Z, v.W)
        {
        }

        /// <summary>X, Y and Z.</summary>
        public V3 ToV3()
        {
            return new V3(X, Y, Z);
        }

        public V4 Clone()
        {
            return new V4(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public static implicit operator Vector4(V4 v)
        {
            return new Vector4(v.X, v.Y, v.Z, v.W);
        }

        public static implicit operator V4(Vector4 v)
        {
            return new V4(v);
        }

        /// <summary>
        /// SlimDX's Color4 constructor takes alpha first, so A leads the arguments. The reverse
        /// operator below reads the named channels back, so a round trip keeps every component in
        /// place.
        /// </summary>
        public static implicit operator Color4(V4 v)
        {
            return new Color4(v.A, v.R, v.G, v.B);
        }

        public static implicit operator V4(Color4 c)
        {
            return new V4(c.Red, c.Green, c.Blue, c.Alpha);
        }
    }
}
