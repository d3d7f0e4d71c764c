/*
 * Extends an expression with a list of per-vertex offsets exposed through IPEXExpression.Offsets,
 * and forwards name, English name and category to the base IPEExpression. A PEXExpression copy
 * builds its offset list with PMDEditor.PmdProc.CloneList, while conversion from a plain
 * PEExpression starts with an empty list.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace PEPlugin.Pmd
{
    public class PEXExpression : PEExpression, IPEXExpression, ICloneable
    {
        public List<IPEXExpressionOffset> m_offsetList;

        public PEXExpression() : base() { m_offsetList = new List<IPEXExpressionOffset>(); }
        public PEXExpression(PEExpression ex) : base(ex) { m_offsetList = new List<IPEXExpressionOffset>(); }
        public PEXExpression(PEXExpression ex) : base(ex) { m_offsetList = PMDEditor.PmdProc.CloneList<IPEXExpressionOffset>(ex.m_offsetList); }

        string IPEXExpression.Name { get { return ((IPEExpression)this).Name; } set { ((IPEExpression)this).Name = value; } }
        string IPEXExpression.NameE { get { return ((IPEExpression)this).NameE; } set { ((IPEExpression)this).NameE = value; } }
        ExpressionCategory IPEXExpression.Category { get { return ((IPEExpression)this).Category; } set { ((IPEExpression)this).Category = value; } }

        /// <summary>
        /// Returns the live list, so adding or removing offsets through the interface changes this
        /// expression directly.
        /// </summary>
        IList<IPEXExpressionOffset> IPEXExpression.Offsets { get { return m_offsetList; } }

        object ICloneable.Clone() { return new PEXExpression(this); }
        public PEXExpression Clone() { return new PEXExpression(this); }
    }
}
