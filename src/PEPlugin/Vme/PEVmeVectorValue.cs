/*
 * Holds a SlimDX Vector3 position together with two 4x4 matrices, V and A, which act as a per-step
 * velocity and acceleration transform. Clear sets the vector to zero and both matrices to
 * identity, so Update on a fresh instance leaves the position where it is. Update composes A into
 * V and then transforms PV by V as a point, so translation, rotation and scale in V all act on it.
 * The Vector3 overloads of SetV and SetA edit only the translation row, M41 to M43. The Matrix
 * overloads replace the whole matrix or combine with it.
 */
namespace PEPlugin.Vme
{
    using System;
    using SlimDX;

    public class PEVmeVectorValue : IPEVmeVectorValue, IPEVmePrimaryValue<Vector3>, ICloneable, IPEVmeVectorValueOperator
    {
        public Vector3 tv;
        public Matrix tw;
        public Matrix ty;
        public Vector3 PV
        {
            get { return this.tv; }
            set { this.tv = value; }
        }
        public Vector3 PrimaryValue
        {
            get { return this.PV; }
            set { this.PV = value; }
        }
        public Matrix V
        {
            get { return this.tw; }
            set { this.tw = value; }
        }
        public Matrix A
        {
            get { return this.ty; }
            set { this.ty = value; }
        }
        public Matrix Velocity
        {
            get { return this.V; }
            set { this.V = value; }
        }
        public Matrix Acceleration
        {
            get { return this.A; }
            set { this.A = value; }
        }

        public PEVmeVectorValue()
        {
            this.Clear();
        }

        public PEVmeVectorValue(PEVmeVectorValue v) : this()
        {
            this.FromVectorValue(v);
        }

        /// <summary>
        /// Identity, not zero, is the neutral matrix here: with V and A both identity, Update
        /// leaves V unchanged and maps PV onto itself.
        /// </summary>
        public virtual void Clear()
        {
            this.PV = Vector3.Zero;
            this.V = Matrix.Identity;
            this.A = Matrix.Identity;
        }

        public void ClearV()
        {
            this.V = Matrix.Identity;
        }

        public void ClearA()
        {
            this.A = Matrix.Identity;
        }

        public void FromVectorValue(PEVmeVectorValue v)
        {
            this.PV = v.PV;
            this.V = v.V;
            this.A = v.A;
        }

        object ICloneable.Clone()
        {
            return new PEVmeVectorValue(this);
        }

        public PEVmeVectorValue Clone()
        {
            return new PEVmeVectorValue(this);
        }

        /// <summary>
        /// V is replaced by V times A before PV is transformed, so a new A already affects this
        /// step. TransformCoordinate treats PV as a point with w of 1 and divides by the resulting
        /// w. Example: V translating by (1,2,3) and A translating by (0,0,1) give a V that
        /// translates by (1,2,4), so PV (0,0,0) becomes (1,2,4).
        /// </summary>
        public void Update()
        {
            this.V *= this.A;
            this.PV = Vector3.TransformCoordinate(this.PV, this.V);
        }
        
        public Vector3 Get()
        {
            return this.PV;
        }

        /// <summary>
        /// Multiple scales each component separately, with no dot or cross product: a PV of (2,3,4)
        /// combined with (0.5,1,2) gives (1,3,8).
        /// </summary>
        public void Set(Vector3 v, OpType op = OpType.Overwrite)
        {
            switch (op)
            {
                case OpType.Overwrite:
                    this.PV = v; break;
                case OpType.Sum:
                    this.PV += v; break;
                case OpType.Multiple:
                    var pv = this.PV;
                    this.PV = new Vector3(pv.X * v.X, pv.Y * v.Y, pv.Z * v.Z);
                    break;
                default: break;
            }
        }

        public Matrix GetV()
        {
            return this.V;
        }

        /// <summary>
        /// Matrix is a struct, so the current V is copied into vm, edited and written back as a
        /// whole; a field cannot be assigned through the property. M41, M42 and M43 are the
        /// translation row, so rotation and scale in V stay untouched. Multiple scales the existing
        /// translation per axis. Example: SetV of (1,2,3) on an identity V, with A left as
        /// identity, makes each Update move PV by (1,2,3).
        /// </summary>
        public void SetV(Vector3 v, OpType op = OpType.Overwrite)
        {
            var vm = this.V;
            switch (op)
            {
                case OpType.Overwrite:
                    vm.M41 = v.X; vm.M42 = v.Y; vm.M43 = v.Z;
                    this.V = vm;
                    break;
                case OpType.Sum:
                    vm.M41 += v.X; vm.M42 += v.Y; vm.M43 += v.Z;
                    this.V = vm;
                    break;
                case OpType.Multiple:
                    vm.M41 *= v.X; vm.M42 *= v.Y; vm.M43 *= v.Z;
                    this.V = vm;
                    break;
                default: break;
            }
        }
        
        /// <summary>
        /// Sum adds the matrices element by element. Adding Matrix.Identity to an identity V
        /// doubles the diagonal, so V becomes a uniform scale by 2. Multiple composes m after the
        /// current V.
        /// </summary>
        public void SetV(Matrix m, OpType op = OpType.Overwrite)
        {
            switch (op)
            {
                case OpType.Overwrite:
                    this.V = m; break;
                case OpType.Sum:
                    this.V += m; break;
                case OpType.Multiple:
                    this.V *= m; break;
                default: break;
            }
        }

        public Matrix GetA()
        {
            return this.A;
        }

        /// <summary>
        /// Does the same translation-row edit as the Vector3 SetV, but on A. Because Update
        /// multiplies A into V, the change then builds up in V on every following Update.
        /// </summary>
        public void SetA(Vector3 v, OpType op = OpType.Overwrite)
        {
            var vm = this.A;
            switch (op)
            {
                case OpType.Overwrite:
                    vm.M41 = v.X; vm.M42 = v.Y; vm.M43 = v.Z;
                    this.A = vm;
                    break;
                case OpType.Sum:
                    vm.M41 += v.X; vm.M42 += v.Y; vm.M43 += v.Z;
                    this.A = vm;
                    break;
                case OpType.Multiple:
                    vm.M41 *= v.X; vm.M42 *= v.Y; vm.M43 *= v.Z;
                    this.A = vm;
                    break;
                default: break;
            }
        }
        
        /// <summary>
        /// Matrix counterpart for A. Sum and Multiple behave as they do in the matrix SetV.
        /// </summary>
        public void SetA(Matrix m, OpType op = OpType.Overwrite)
        {
            switch (op)
            {
                case OpType.Overwrite:
                    this.A = m; break;
                case OpType.Sum:
                    this.A += m; break;
                case OpType.Multiple:
                    this.A *= m; break;
                default: break;
            }
        }
    }
}
