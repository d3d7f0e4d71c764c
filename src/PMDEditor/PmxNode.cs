/*
 * Represents a display frame that lists bones and morphs by index, and reads and writes it in PMX
 * form. In that form each element is a type byte followed by an index, whose width is the element
 * format's bone or morph width, chosen by that byte. EnumTable_BoneIndices and
 * EnumTable_MorphIndices scan every frame of a model and map each listed index to the first frame
 * that lists it. Copies duplicate the elements but share the referenced bone and morph objects.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PMDEditor
{
	/// <summary>
	/// 表示枠: a named list of bones and morphs. The two system frames (Root and 表情) have
	/// SystemNode set.
	/// </summary>
	public class PmxNode : IPmxObjectKey, IPmxStreamIO, ICloneable, INXName
	{
		PmxObject IPmxObjectKey.ObjectKey { get { return PmxObject.Node; } }

		public enum ElementType
		{
			Bone = 0,
			Morph = 1,
		}

		/// <summary>
		/// 枠内要素: a bone or a morph, by index.
		/// </summary>
		public class NodeElement : IPmxObjectKey, ICloneable
		{
			PmxObject IPmxObjectKey.ObjectKey { get { return PmxObject.NodeElement; } }

			/// <summary>
			/// ElementType picks which index width the element uses in the stream.
			/// </summary>
			public ElementType ElementType;
			public int Index;
			public PmxBone RefBone;
			public PmxMorph RefMorph;

			public NodeElement() { }

			public NodeElement(NodeElement e)
			{
				this.FromNodeElement(e);
			}

			public void FromNodeElement(NodeElement e)
			{
				this.ElementType = e.ElementType;
				this.Index = e.Index;
				this.RefBone = e.RefBone;
				this.RefMorph = e.RefMorph;
			}

			object ICloneable.Clone() { return new NodeElement(this); }

			public NodeElement Clone() { return new NodeElement(this); }
		}

		public string Name;
		public string NameE;
		public bool SystemNode;
		public List<NodeElement> ElementList;

		public PmxNode()
		{
			this.Name = "";
			this.NameE = "";
			this.ElementList = new List<NodeElement>();
		}

		/// <summary>
		/// Copies n, its elements as new objects. flag is false at every call and changes nothing.
		/// </summary>
		public PmxNode(PmxNode n, bool flag)
			: this()
		{
			this.FromPmxNode(n, flag);
		}

		public void FromPmxNode(PmxNode n, bool flag)
		{
			this.Name = n.Name;
			this.NameE = n.NameE;
			this.SystemNode = n.SystemNode;
			this.ElementList.Clear();
			for (int i = 0; i < n.ElementList.Count; i++)
				this.ElementList.Add(new NodeElement(n.ElementList[i]));
		}

		/// <summary>
		/// Every bone index found in some frame of the model, with the index of the first frame
		/// that holds it.
		/// </summary>
		public static Dictionary<int, int> EnumTable_BoneIndices(Pmx pmx)
		{
			return EnumTable(pmx, ElementType.Bone);
		}

		/// <summary>
		/// Does the same as EnumTable_BoneIndices, for morph elements.
		/// </summary>
		public static Dictionary<int, int> EnumTable_MorphIndices(Pmx pmx)
		{
			return EnumTable(pmx, ElementType.Morph);
		}

		/// <summary>
		/// Frames are scanned in list order and the first hit is kept. For example, a morph listed
		/// in frames 2 and 5 maps to 2. An index that is in no frame gets no key.
		/// </summary>
		static Dictionary<int, int> EnumTable(Pmx pmx, ElementType type)
		{
			var table = new Dictionary<int, int>();
			for (int i = 0; i < pmx.NodeList.Count; i++)
			{
				foreach (var e in pmx.NodeList[i].ElementList)
					if (e.ElementType == type && !table.ContainsKey(e.Index)) table.Add(e.Index, i);
			}
			return table;
		}

		#region IPmxStreamIO

		public void FromStreamEx(Stream s, PmxElementFormat f = null)
		{
			this.Name = PmxStreamHelper.ReadString(s, f);
			this.NameE = PmxStreamHelper.ReadString(s, f);
			// Any nonzero byte counts as a system frame; ToStreamEx writes it back as 1.
			this.SystemNode = PmxStreamHelper.ReadByte(s) != 0;
			int n = MMD_Pmd.ReadElementCountEx(s);
			this.ElementList.Clear();
			for (int i = 0; i < n; i++)
			{
				var e = new NodeElement();
				e.ElementType = (ElementType)PmxStreamHelper.ReadByte(s);
				// The type byte must be read first, because it picks the width of the index that
				// follows. Any type byte other than 0 is read with the morph width.
				e.Index = PmxStreamHelper.ReadElement_Int32(s, e.ElementType == ElementType.Bone ? f.BoneSize : f.MorphSize, true);
				this.ElementList.Add(e);
			}
		}

		public void ToStreamEx(Stream s, PmxElementFormat f = null)
		{
			PmxStreamHelper.WriteString(s, this.Name, f);
			PmxStreamHelper.WriteString(s, this.NameE, f);
			s.WriteByte((byte)(this.SystemNode ? 1 : 0));
			// The element count is always 4 bytes wide, whatever the element format says.
			PmxStreamHelper.WriteElement_Int32(s, this.ElementList.Count, 4, true);
			for (int i = 0; i < this.ElementList.Count; i++)
			{
				var e = this.ElementList[i];
				s.WriteByte((byte)e.ElementType);
				// The width chosen here must match the one FromStreamEx picks for the same type
				// byte, or the reader would lose its place in the stream.
				PmxStreamHelper.WriteElement_Int32(s, e.Index, e.ElementType == ElementType.Bone ? f.BoneSize : f.MorphSize, true);
			}
		}

		#endregion

		#region INXName

		public string NXName { get { return this.Name; } set { this.Name = value; } }

		#endregion

		#region ICloneable

		object ICloneable.Clone() { return new PmxNode(this, false); }

		public PmxNode Clone() { return new PmxNode(this, false); }

		#endregion
	}
}
