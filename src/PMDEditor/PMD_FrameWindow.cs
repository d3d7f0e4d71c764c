/*
 * Models a model's display-frame data: a list of expression indices plus named frames, each
 * holding bone indices, and serializes it in two layouts. The fixed layout flattens the frames
 * into a name table and a list of (bone, 1-based frame) pairs through GetNodeNameList and
 * GetBoneToNodeList, then rebuilds them on read with CreateNodeList. The stream layout writes each
 * FrameNode directly. NormalizeExpression edits a model's expression list in place so that each
 * skin index appears. ByteCount must apply the same truncation limits as ToBytes so that the size
 * it reports matches the bytes produced.
 */
using SlimDX;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PMDEditor
{
	/// <summary>
	/// 表情枠・ボーン枠
	/// </summary>
	public class PMD_FrameWindow : IBytesConvert, IPmxStreamIO, ICloneable
	{
		/// <summary>
		/// Matches the one-byte frame-name count written by ToBytes; MaxBoneToNodeCount matches the
		/// 16-bit pair count.
		/// </summary>
		public const int MaxNodeNameCount = 255;
		public const int MaxBoneToNodeCount = 65535;

		/// <summary>
		/// 枠名リストとボーン枠接続情報リストから、枠リストを再生成します
		/// </summary>
		/// <param name="nameList">枠名リスト</param>
		/// <param name="toNodeList">ボーン枠接続情報リスト</param>
		/// <returns>生成された枠リスト</returns>
		public List<FrameNode> CreateNodeList(List<NodeName> nameList, List<BoneToNode> toNodeList)
		{
			int bCount = nameList.Count;
			List<FrameNode> list = new List<FrameNode>(bCount);
			for (int i = 0; i < bCount; i++)
			{
				FrameNode node = new FrameNode();
				node.Name = nameList[i].Name;		// [MEMO]枠名に改行コードを含むケースがある
				node.Name = node.Name.Replace("\r", "");
				node.Name = node.Name.Replace("\n", "");
				list.Add(node);
			}

			bCount = toNodeList.Count;
			for (int i = 0; i < bCount; i++)
			{
				int index = toNodeList[i].Node - 1/*pmd枠Index*/;
				if (0 <= index && index < list.Count)
					list[index].BoneList.Add(toNodeList[i].Bone);
			}

			return list;
		}

		/// <summary>
		/// 枠リストから枠名リストを作成します
		/// </summary>
		/// <param name="nodeList">枠リスト</param>
		/// <returns>生成された枠名リスト</returns>
		public List<NodeName> GetNodeNameList(List<FrameNode> nodeList)
		{
			int nCount = nodeList.Count;
			List<NodeName> list = new List<NodeName>(nCount);
			for (int i = 0; i < nCount; i++)
			{
				NodeName n = new NodeName();
				n.Name = nodeList[i].Name;
				list.Add(n);
			}
			return list;
		}

		/// <summary>
		/// 枠リストからボーン枠接続情報リストを作成します
		/// </summary>
		/// <param name="nodeList">枠リスト</param>
		/// <returns>生成されたボーン枠接続情報リスト</returns>
		public List<BoneToNode> GetBoneToNodeList(List<FrameNode> nodeList)
		{
			List<BoneToNode> list = new List<BoneToNode>();
			int nCount = nodeList.Count;
			for (int i = 0; i < nCount; i++)
			{
				int bCount = nodeList[i].BoneList.Count;
				for (int j = 0; j < bCount; j++)
				{
					BoneToNode boneToNode;
					boneToNode.Node = i + 1/*pmd枠Index*/;
					boneToNode.Bone = nodeList[i].BoneList[j];
					list.Add(boneToNode);
				}
			}
			return list;
		}

		/// <summary>
		/// Caps the expression list at what the one-byte count in ToBytes can hold.
		/// </summary>
		public static int MaxExpressionCount = 255;
		/// <summary>
		/// Fixed header: expression count byte, name count byte, 16-bit pair count and two zero
		/// bytes.
		/// </summary>
		public readonly static int UnitBytes = 1 + 1 + 2 + 2;	// 表情枠数 + 枠名数 + ボーン枠数 + (未解明)

		/// <summary>
		/// 表情枠リスト
		/// [MEMO] 0基底のpmd表情Indexが格納されています
		/// </summary>
		public List<int> ExpressionList = new List<int>();

		/// <summary>
		/// 枠リスト
		/// </summary>
		public List<FrameNode> NodeList = new List<FrameNode>();


		public PMD_FrameWindow() { }
		/// <summary>
		/// Deep copy: expression indices are copied by value, and each FrameNode is cloned, so
		/// editing the copy's bone lists leaves the source unchanged.
		/// </summary>
		public PMD_FrameWindow(PMD_FrameWindow frame) : this()
		{
			// ExpressionList
			int count = frame.ExpressionList.Count;
			this.ExpressionList.Clear();
			this.ExpressionList.Capacity = count;
			for (int i = 0; i < count; i++)
				this.ExpressionList.Add(frame.ExpressionList[i]);

			// NodeList
			count = frame.NodeList.Count;
			this.NodeList.Clear();
			this.NodeList.Capacity = count;
			for (int i = 0; i < count; i++)
				this.NodeList.Add(frame.NodeList[i].Clone());
		}

		public void Clear()
		{
			this.ExpressionList.Clear();
			this.NodeList.Clear();
		}

		/// <summary>
		/// 表情枠リストの正規化
		/// [MEMO]
		/// ・表情枠に追加された順で表情リストを作成する
		/// ・追加されていないインデックスがあれば、数が若い順に追加する
		/// </summary>
		public static void NormalizeExpression(MMD_Pmd pmd)
		{
			// 重複したデータと削除するIndexを保持するリスト
			List<int> removeIndexList = new List<int>();
			// 登録済みのデータ
			Dictionary<int, int> registed = new Dictionary<int, int>();
			registed.Clear();
			// 重複を判定するための辞書
			Dictionary<int, int> removeDic = new Dictionary<int, int>();
			removeIndexList.Clear();

			// 正規化する
			// ・同じデータがあれば、後から登録されたデータを削除する
			int count = pmd.FrameWindow.ExpressionList.Count;
			for (int i = 0; i < count; i++)
			{
				int data = pmd.FrameWindow.ExpressionList[i];
				if (!registed.ContainsKey(data))
					// 未登録のデータなら登録する
					registed.Add(data, 0);
				else if (!removeDic.ContainsKey(data))
				{
					// 重複したデータなら、削除する
					removeIndexList.Add(i);
					removeDic.Add(data, 0);
				}
			}

			// 重複したデータを削除する
			int rCount = removeIndexList.Count;
			// Removes from the back, so that the positions recorded earlier still point at the
			// same entries.
			for (int i = rCount - 1; 0 <= i; i--)
				pmd.FrameWindow.ExpressionList.RemoveAt(removeIndexList[i]);


			// 未登録のインデックスを追加する
			count = pmd.SkinList.Count;
			for (int i = 0; i < count; i++)
			{
				if (!registed.ContainsKey(i))
				{
					pmd.FrameWindow.ExpressionList.Add(i);
				}
			}
		}

		#region IBytesConvert メンバ

		/// <summary>
		/// Mirrors ToBytes: 2 bytes per expression up to 255, 50 per name up to 255, 3 per pair up
		/// to 65535, plus the 6-byte header. It rebuilds both flattened lists on each call.
		/// </summary>
		public int ByteCount
		{
			get
			{
				int count = 0;
				int eLen = Math.Min(this.ExpressionList.Count, MaxExpressionCount);
				for (int i = 0; i < eLen; i++)
					count += 2;
				List<NodeName> nameList = this.GetNodeNameList(this.NodeList);
				List<BoneToNode> boneToNodeList = this.GetBoneToNodeList(this.NodeList);
				eLen = Math.Min(nameList.Count, MaxNodeNameCount);
				count += NodeName.UnitBytes * eLen;
				eLen = Math.Min(boneToNodeList.Count, MaxBoneToNodeCount);
				count += BoneToNode.UnitBytes * eLen;
				return UnitBytes + count;
			}
		}
		/// <summary>
		/// Entries beyond each cap are silently left out; the counts written are the capped ones,
		/// so a reader stays aligned with the data.
		/// </summary>
		public byte[] ToBytes()
		{
			List<byte> list = new List<byte>();

			int eLen = Math.Min(this.ExpressionList.Count, MaxExpressionCount);
			list.Add((byte)(eLen));
			for (int i = 0; i < eLen; i++)
				list.AddRange(BitConverter.GetBytes((ushort)(this.ExpressionList[i]+1/*pmd表情Index*/)));	// byte -> Int32

			List<NodeName> nameList = this.GetNodeNameList(this.NodeList);
			List<BoneToNode> boneToNodeList = this.GetBoneToNodeList(this.NodeList);
			eLen = Math.Min(nameList.Count, MaxNodeNameCount);
			list.Add((byte)(eLen));
			for (int i = 0; i < eLen; i++)										// 枠名リスト
				list.AddRange(nameList[i].ToBytes());
			eLen = Math.Min(boneToNodeList.Count, MaxBoneToNodeCount);
			list.AddRange(BitConverter.GetBytes((ushort)(eLen)));				// ボーン枠数
			// Two bytes written as zero; FromBytes skips the same two bytes to stay aligned.
			list.AddRange(BitConverter.GetBytes((ushort)(0)));					// (未解明)
			for (int i = 0; i < eLen; i++)										// ボーン枠接続情報リスト
				list.AddRange(boneToNodeList[i].ToBytes());

			return list.ToArray();
		}
		/// <summary>
		/// Reads the layout ToBytes writes, then replaces NodeList with frames rebuilt from the
		/// name table and pairs.
		/// </summary>
		public void FromBytes(byte[] bytes, int startIndex)
		{
			int bIndex = startIndex;

			int len = bytes[bIndex++];
			this.ExpressionList.Clear();
			this.ExpressionList.Capacity = len;
			for (int i = 0; i < len; i++)
			{
				UInt16 data = BitConverter.ToUInt16(bytes, bIndex);
				bIndex += 2;
				this.ExpressionList.Add((ushort)(data - 1/*pmd表情Index*/));		// Int32 -> byte
			}

			len = bytes[bIndex++];
			List<NodeName> nameList = new List<NodeName>(len);
			for (int i = 0; i < len; i++)										// 枠名リスト
			{
				NodeName n = new NodeName();
				n.FromBytes(bytes, bIndex);
				bIndex += n.ByteCount;
				nameList.Add(n);
			}
			len = BitConverter.ToUInt16(bytes, bIndex); bIndex += 2;			// ボーン枠数
			bIndex += 2;														// (未解明)
			List<BoneToNode> boneToNodeList = new List<BoneToNode>(len);
			for (int i = 0; i < len; i++)										// ボーン枠接続情報リスト
			{
				BoneToNode o = new BoneToNode();
				o.FromBytes(bytes, bIndex);
				bIndex += o.ByteCount;
				boneToNodeList.Add(o);
			}
			// CreateNodeList strips the newline that NodeName.ToBytes appended to each name.
			this.NodeList = this.CreateNodeList(nameList, boneToNodeList);
		}

		#endregion

		#region IPmxStreamIO メンバ
		/// <summary>
		/// f must be non-null; the counts are 4-byte elements and each expression index uses
		/// f.MorphSize bytes.
		/// </summary>
		public void FromStreamEx(Stream s, PmxElementFormat f = null)
		{
			int count = PmxStreamHelper.ReadElement_Int32(s, 4, reverseEmptyBit: true);	// 表情リスト数
			this.ExpressionList.Clear();
			this.ExpressionList.Capacity = count;
			for (int i = 0; i < count; i++)												// 表情リスト
				this.ExpressionList.Add(PmxStreamHelper.ReadElement_Int32(s, f.MorphSize, reverseEmptyBit:true));

			// ノードリスト
			count = PmxStreamHelper.ReadElement_Int32(s, 4, reverseEmptyBit: true);		// ノードリスト数
			this.NodeList.Clear();
			this.NodeList.Capacity = count;
			for (int i = 0; i < count; i++)
			{
				FrameNode o = new FrameNode();
				o.FromStreamEx(s, f);		// FromStreamEx
				this.NodeList.Add(o);
			}
		}
		/// <summary>
		/// Mirrors FromStreamEx, writing the counts as 4-byte elements and delegating each frame to
		/// FrameNode.ToStreamEx.
		/// </summary>
		public void ToStreamEx(Stream s, PmxElementFormat f = null)
		{
			PmxStreamHelper.WriteElement_Int32(s, this.ExpressionList.Count, 4, reverseEmptyBit: true);		// 表情リスト数
			for (int i = 0; i < this.ExpressionList.Count; i++)												// 表情リスト
				PmxStreamHelper.WriteElement_Int32(s, this.ExpressionList[i], f.MorphSize, reverseEmptyBit: true);

			// ノードリスト
			PmxStreamHelper.WriteElement_Int32(s, this.NodeList.Count, 4, reverseEmptyBit: true);			// ノードリスト数
			for (int i = 0; i < this.NodeList.Count; i++)
				this.NodeList[i].ToStreamEx(s, f);		// ToStreamEx
		}
		#endregion

		#region ICloneable メンバ

		object ICloneable.Clone()
		{
			return new PMD_FrameWindow(this);
		}
		public PMD_FrameWindow Clone()
		{
			return new PMD_FrameWindow(this);
		}

		#endregion

		#region FrameNode

		/// <summary>
		/// One display frame: a name, a second name written only in the stream form, and the
		/// ordered bone indices it lists.
		/// </summary>
		public class FrameNode : IPmxStreamIO, ICloneable, INXName, INXBase
		{
			public List<int> BoneList;
			public string Name { get; set; }
			public string NameE { get; set; }

			public FrameNode()
			{
				Name = "";
				NameE = "";
				BoneList = new List<int>();
			}
			/// <summary>
			/// The bone indices are copied into this node's own list.
			/// </summary>
			public FrameNode(FrameNode node) : this()
			{
				Name = node.Name;
				NameE = node.NameE;
				int count = node.BoneList.Count;
				this.BoneList.Clear();
				this.BoneList.Capacity = count;
				for (int i = 0; i < count; i++)
					this.BoneList.Add(node.BoneList[i]);
			}

			#region IPmxStreamIO メンバ
			/// <summary>
			/// Reads two strings, a 4-byte count, then that many bone indices, each f.BoneSize
			/// bytes wide; f must be non-null.
			/// </summary>
			public void FromStreamEx(Stream s, PmxElementFormat f = null)
			{
				Name = PmxStreamHelper.ReadString_v1(s);
				NameE = PmxStreamHelper.ReadString_v1(s);
				int count = PmxStreamHelper.ReadElement_Int32(s, 4, reverseEmptyBit: true);		// ボーンリスト数
				this.BoneList.Clear();
				this.BoneList.Capacity = count;
				for (int i = 0; i < count; i++)													// ボーンリスト
					this.BoneList.Add(PmxStreamHelper.ReadElement_Int32(s, f.BoneSize, reverseEmptyBit: true));
			}
			public void ToStreamEx(Stream s, PmxElementFormat f = null)
			{
				PmxStreamHelper.WriteString_v1(s, Name);
				PmxStreamHelper.WriteString_v1(s, NameE);
				PmxStreamHelper.WriteElement_Int32(s, this.BoneList.Count, 4, reverseEmptyBit: true);	// ボーンリスト数
				for (int i = 0; i < this.BoneList.Count; i++)											// ボーンリスト
					PmxStreamHelper.WriteElement_Int32(s, this.BoneList[i], f.BoneSize, reverseEmptyBit: true);
			}
			#endregion

			#region ICloneable メンバ

			object ICloneable.Clone()
			{
				return new FrameNode(this);
			}
			public FrameNode Clone()
			{
				return new FrameNode(this);
			}


			#endregion

			#region INXName メンバ
			public string NXName { get { return Name; } set { Name = value; } }
			#endregion
		}

		#endregion

		#region NodeName

		/// <summary>
		/// Fixed 50-byte frame-name record used only by the fixed layout.
		/// </summary>
		public class NodeName : IBytesConvert
		{
			public readonly static int UnitBytes = 50;
			public const int NameBytes = 50;
			public string Name { get; set; }

			#region IBytesConvert メンバ

			public int ByteCount { get { return UnitBytes; } }

			public byte[] ToBytes()
			{
				byte[] src = new byte[NameBytes];
				// Each name is written with a trailing newline.
				BytesStringProc.SetString(src, this.Name + "\n", 0, 253);
				return src;
			}
			public void FromBytes(byte[] bytes, int startIndex)
			{
				byte[] dst = new byte[NameBytes];
				Array.Copy(bytes, startIndex, dst, 0, dst.Length);
				this.Name = BytesStringProc.GetString(dst, 10);
			}

			#endregion
		}

		#endregion

		#region BoneToNode

		/// <summary>
		/// One bone-to-frame pair of the fixed layout, 3 bytes wide: a 16-bit bone index and a
		/// one-byte frame number.
		/// </summary>
		public struct BoneToNode : IBytesConvert
		{
			public readonly static int UnitBytes = 2 + 1;
			public int Bone;	// int16 [UInt16]0.0
			public int Node;	// byte (pmd 枠Index)

			#region IBytesConvert メンバ

			public int ByteCount { get { return UnitBytes; } }

			public byte[] ToBytes()
			{
				List<byte> list = new List<byte>();
				// The bone index is written unsigned, so it reads back in the range 0–65535.
				list.AddRange(BitConverter.GetBytes((UInt16)this.Bone));
				list.Add((byte)(this.Node/*pmd枠Index*/));
				return list.ToArray();
			}
			public void FromBytes(byte[] bytes, int startIndex)
			{
				int bIndex = startIndex;
				this.Bone = BitConverter.ToUInt16(bytes, bIndex);
				bIndex += 2;
				// Node is kept as stored; the 1-based shift is applied by GetBoneToNodeList and
				// undone by CreateNodeList.
				this.Node = bytes[bIndex];						// [0.0] このPMD枠Indexは枠Sizeではなく枠Indexなので、+1/-1不要？
			}

			#endregion
		}

		#endregion
	}
}
