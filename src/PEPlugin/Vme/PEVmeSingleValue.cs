/*
 * Holds one float together with a per-step velocity and acceleration, and advances them by simple
 * additive integration. PV, V and A are the working properties. PrimaryValue, Velocity and
 * Acceleration only forward to them, and the public fields back them, so a write through any of
 * the three paths lands in the same storage. Each Update call applies one step. The Set, SetV and
 * SetA methods let callers replace, add to or scale each part between steps.
 */
namespace PEPlugin.Vme
{
    using System;
	
    public class PEVmeSingleValue : IPEVmeSingleValue, IPEVmePrimaryValue<float>, ICloneable, IPEVmeSingleValueOperator
    {
        public float ts;
        public float tt;
        public float tu;        
        public float PV
        {
            get { return this.ts; }
            set { this.ts = value; }
        }
        public float PrimaryValue
        {
            get { return this.PV; }
            set { this.PV = value; }
        }
        public float V
        {
            get { return this.tt; }
            set { this.tt = value; }
        }
        public float A
        {
            get { return this.tu; }
            set { this.tu = value; }
        }
        public float Velocity
        {
            get { return this.V; }
            set { this.V = value; }
        }
        public float Acceleration
        {
            get { return this.A; }
            set { this.A = value; }
        }

        public PEVmeSingleValue()
        {
            this.Clear();
        }

        /// <summary>
        /// Clears first through this() and then copies PV, V and A from off. off must not be null,
        /// because reading its properties would throw a NullReferenceException.
        /// </summary>
        public PEVmeSingleValue(PEVmeSingleValue off)
            : this()
        {
            this.FromOffset(off);
        }

        public void Clear()
        {
            this.PV = 0.0F;
            this.V = 0.0F;
            this.A = 0.0F;
        }

        public void ClearV()
        {
            this.V = 0.0F;
        }

        public void ClearA()
        {
            this.A = 0.0F;
        }

        public void FromOffset(PEVmeSingleValue off)
        {
            this.PV = off.PV;
            this.V = off.V;
            this.A = off.A;
        }

        /// <summary>
        /// The explicit interface form and the typed Clone below both go through the copy
        /// constructor. All three parts are floats, so the copy shares no state with this instance.
        /// </summary>
        object ICloneable.Clone()
        {
            return new PEVmeSingleValue(this);
        }

        public PEVmeSingleValue Clone()
        {
            return new PEVmeSingleValue(this);
        }

        /// <summary>
        /// V gains A first, and then PV gains the already updated V, so the acceleration affects
        /// the position in the same step. Example: PV 0, V 1 and A 2 give V 3 and PV 3; a second
        /// call gives V 5 and PV 8.
        /// </summary>
        public void Update()
        {
            this.V += this.A;
            this.PV += this.V;
        }

        public float Get()
        {
            return this.PV;
        }

        /// <summary>
        /// Overwrite replaces PV, Sum adds v to it and Multiple multiplies it by v. Any other
        /// OpType value leaves PV unchanged. Example: PV 4 with Set(0.5F, OpType.Multiple) becomes
        /// 2. SetV and SetA apply the same rule to V and A.
        /// </summary>
        public void Set(float v, OpType op = OpType.Overwrite)
        {
            switch (op)
            {
                case OpType.Overwrite:
                    this.PV = v; break;
                case OpType.Sum:
                    this.PV += v; break;
                case OpType.Multiple:
                    this.PV *= v; break;
                default: break;
            }
        }

        public float GetV()
        {
            return this.V;
        }

        public void SetV(float v, OpType op = OpType.Overwrite)
        {
            switch (op)
            {
                case OpType.Overwrite:
                    this.V = v; break;
                case OpType.Sum:
                    this.V += v; break;
                case OpType.Multiple:
                    this.V *= v; break;
                default: break;
            }            
        }

        public float GetA()
        {
            return this.A;
        }

        public void SetA(float v, OpType op = OpType.Overwrite)
        {
            switch (op)
            {
                case OpType.Overwrite:
                    this.A = v; break;
                case OpType.Sum:
                    this.A += v; break;
                case OpType.Multiple:
                    this.A *= v; break;
                default: break;
            }            
        }
    }
}
