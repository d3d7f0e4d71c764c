using System;
using SlimDX;

namespace PEPlugin.SDX
{
    /// <summary>
    /// A three-component vector as an object: the plugin objects hand out their own V3, so a
    /// change through X, Y or Z is a change of that object. Converts to and from SlimDX's Vector3
    /// and, for colours (R, G, B), Color3.
    /// </summary>
    public class V3 : IPEVector3, ICloneable
    {
        public float X { get; set; }

        public float Y { get; set; }

        public float Z { get; set; }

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

        public V3()
        {
        }

        public V3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public V3(V3 v)
            : this(v.X, v.Y, v.Z)
        {
        }

        public V3(IPEVector3 v)
            : this(v.X, v.Y, v.Z)
        {
        }

        public V3(Vector3 v)
            : this(v.X, v.Y, v.Z)
        {
        }

        public V3(Color3 c)
            : this(c.Red, c.Green, c.Blue)
        {
        }

        public Vector3 ToVector3()
        {
            return new Vector3(X, Y, Z);
        }

        public V3 Clone()
        {
            return new V3(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public static V3 operator +(V3 a, V3 b)
        {
            return new V3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        /// <summary>
        /// Component by component, as a scale.
        /// </summary>
        public static V3 operator *(V3 a, V3 b)
        {
            return new V3(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
        }

        public static implicit operator Vector3(V3 v)
        {
            return v.ToVector3();
        }

        public static implicit operator V3(Vector3 v)
        {
            return new V3(v);
        }

        public static implicit operator Color3(V3 v)
        {
            return new Color3(v.X, v.Y, v.Z);
        }

        public static implicit operator V3(Color3 c)
        {
            return new V3(c);
        }
    }
}
