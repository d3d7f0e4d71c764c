using System;
using SlimDX;

namespace PEPlugin.SDX
{
    /// <summary>
    /// A two-component vector as an object (a texture coordinate); converts to and from SlimDX's
    /// Vector2.
    /// </summary>
    public class V2 : IPEVector2, ICloneable
    {
        public float X { get; set; }

        public float Y { get; set; }

        public V2()
        {
        }

        public V2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public V2(V2 v)
            : this(v.X, v.Y)
        {
        }

        public V2 Clone()
        {
            return new V2(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public static implicit operator Vector2(V2 v)
        {
            return new Vector2(v.X, v.Y);
        }

        public static implicit operator V2(Vector2 v)
        {
            return new V2(v.X, v.Y);
        }
    }
}
