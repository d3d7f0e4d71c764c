using System;
using System.IO;

namespace PMDEditor
{
	/// <summary>
	/// モーフオフセットの基底: one entry of PmxMorph.OffsetList. BaseIndex is the index of the
	/// element it acts on (vertex, bone, material or morph, by the morph's kind), also named Index.
	/// </summary>
	public abstract class PmxBaseMorph : IPmxObjectKey, IPmxStreamIO, ICloneable
	{
		PmxObject IPmxObjectKey.ObjectKey { get { return PmxObject.BaseMorph; } }

		public int BaseIndex;

		public int Index
		{
			get { return this.BaseIndex; }
			set { this.BaseIndex = value; }
		}

		public void FromPmxBaseMorph(PmxBaseMorph m)
		{
			this.BaseIndex = m.BaseIndex;
		}

		public abstract PmxBaseMorph Clone();

		object ICloneable.Clone() { return this.Clone(); }

		public abstract void FromStreamEx(Stream s, PmxElementFormat f = null);

		public abstract void ToStreamEx(Stream s, PmxElementFormat f = null);
	}
}
