/*
 * Extends a joint with the two PEXBody objects it connects, held here as references. Name,
 * position, rotation, movement and angle limits and spring constants are read and written through
 * the base IPEJoint. A joint converted from a plain PEJoint has no bodies until BodyA and BodyB
 * are assigned.
 */
using System;

namespace PEPlugin.Pmd
{
    public class PEXJoint : PEJoint, IPEXJoint, ICloneable
    {
        public PEXBody m_bodyA;
        public PEXBody m_bodyB;

        public PEXJoint() : base() { }
        public PEXJoint(PEJoint j) : base(j) { }
        /// <summary>
        /// Copies share BodyA and BodyB with the source joint, so editing a body through either
        /// joint affects both.
        /// </summary>
        public PEXJoint(PEXJoint j) : base(j)
        {
            this.m_bodyA = j.m_bodyA;
            this.m_bodyB = j.m_bodyB;
        }

        string IPEXJoint.Name { get { return ((IPEJoint)this).Name; } set { ((IPEJoint)this).Name = value; } }
        /// <summary>
        /// The setters cast to PEXBody, so other IPEXBody implementations throw
        /// InvalidCastException; null is accepted.
        /// </summary>
        IPEXBody IPEXJoint.BodyA { get { return m_bodyA; } set { m_bodyA = (PEXBody)value; } }
        IPEXBody IPEXJoint.BodyB { get { return m_bodyB; } set { m_bodyB = (PEXBody)value; } }
        IPEVector3 IPEXJoint.Position { get { return ((IPEJoint)this).Position; } set { ((IPEJoint)this).Position = value; } }
        IPEVector3 IPEXJoint.Rotation { get { return ((IPEJoint)this).Rotation; } set { ((IPEJoint)this).Rotation = value; } }
        IPEVector3 IPEXJoint.Limit_MoveLow { get { return ((IPEJoint)this).Limit_MoveLow; } set { ((IPEJoint)this).Limit_MoveLow = value; } }
        IPEVector3 IPEXJoint.Limit_MoveHigh { get { return ((IPEJoint)this).Limit_MoveHigh; } set { ((IPEJoint)this).Limit_MoveHigh = value; } }
        IPEVector3 IPEXJoint.Limit_AngleLow { get { return ((IPEJoint)this).Limit_AngleLow; } set { ((IPEJoint)this).Limit_AngleLow = value; } }
        IPEVector3 IPEXJoint.Limit_AngleHigh { get { return ((IPEJoint)this).Limit_AngleHigh; } set { ((IPEJoint)this).Limit_AngleHigh = value; } }
        IPEVector3 IPEXJoint.SpringConst_Move { get { return ((IPEJoint)this).SpringConst_Move; } set { ((IPEJoint)this).SpringConst_Move = value; } }
        IPEVector3 IPEXJoint.SpringConst_Rotate { get { return ((IPEJoint)this).SpringConst_Rotate; } set { ((IPEJoint)this).SpringConst_Rotate = value; } }

        object ICloneable.Clone() { return new PEXJoint(this); }
        public PEXJoint Clone() { return new PEXJoint(this); }
    }
}
