/*
 * Holds one rigid body of a model and moves it between two binary layouts: a fixed-size record
 * read and written by FromBytes and ToBytes, and a variable-size stream form read and written by
 * FromStreamEx and ToStreamEx. The collision groups live in the PassGroup bool array and are
 * packed into an inverted 16-bit mask on the way out. They are unpacked from it on the way in. The
 * fixed record stores the offset from the bone in PositionFromBone, while the stream form stores
 * the absolute Position. NormalizePosition and NormalizePositionFromBone convert between the two
 * against a bone list.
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
	/// 剛体情報
	/// </summary>
	public class PMD_Body : IBytesConvert, IPmxStreamIO, ICloneable, INXPosition, INXName, INXBase
	{
		/// <summary>
		/// Bone: "" / なし
		/// </summary>
		public static string NullBoneName = "-なし-";

		/// <summary>
		/// Fixed record size: name, bone, group, flag mask, shape, three vectors, five floats and
		/// the mode byte, in the order ToBytes writes them.
		/// </summary>
		public readonly static int UnitBytes = 20 + 2 + 1 + 2 + 1 + 3 * V3_BytesConvert.UnitBytes + 4 + 4 + 4 + 4 + 4 + 1;
		public const int NameBytes = 20;
		public const int PassGroupCount = 16;

		public int Bone;				// 関連ボーン番号
		public int Group;				// 剛体グループ
		/// <summary>
		/// Cached mask, refreshed only by ToBytes and FromBytes; the stream methods compute the
		/// mask locally and leave this field unchanged.
		/// </summary>
		public ushort m_passGroupFlag;	// ビットフラグ [0.0] メソッド GetPassGroupFlags() を参照しても、1を else に書いているように思われる | [0.0] v0.0.7.1 で修正したのが正しい処理
		/// <summary>
		/// Always PassGroupCount entries long; an entry is true exactly when its bit in the packed
		/// mask is clear.
		/// </summary>
		public bool[] PassGroup;		// 通過グループフラグ

		public string Name { get; set;}

		/// <summary>
		/// Sets bit i for every false flag, so the mask is inverted; e.g. only flags[0] true gives
		/// 0xFFFE. flags must hold at least PassGroupCount entries or indexing throws.
		/// </summary>
		public static ushort GetPassGroupFlagBits(bool[] flags)
		{
			int baseInt = 0x0001;
			int ret = 0;
			int count = PMD_Body.PassGroupCount;
			for (int i = 0; i < count; i++)
			{
				if (!flags[i])
					ret |= baseInt << i;
			}
			return (ushort)ret;
		}
		/// <summary>
		/// Inverse of GetPassGroupFlagBits: a clear bit becomes true, so 0xFFFE yields only entry 0
		/// true. The masked value is never negative, so "&lt;= 0" means the bit is zero.
		/// </summary>
		public bool[] GetPassGroupFlags(ushort bits)
		{
			int passGroupCount = PMD_Body.PassGroupCount;
			bool[] ret = new bool[passGroupCount];
			ushort baseInt = 0x0001;
			for (int i = 0; i < passGroupCount; i++)
				ret[i] = (bits & (baseInt << i)) <= 0;
			return ret;
		}

		/// <summary>
		/// Lists the true groups as 1-based numbers, each followed by a space; entries 0 and 2 true
		/// give "1 3 ".
		/// </summary>
		public string GetPassGroupText()
		{
			StringBuilder builder = new StringBuilder();
			int count = this.PassGroup.Length;
			for (int i = 0; i < count; i++)
			{
				if (this.PassGroup[i])
					builder.Append((i + 1).ToString() + " ");
			}
			return builder.ToString();
		}
		/// <summary>
		/// Parses the GetPassGroupText format. All flags are cleared first, and only numbers from 1
		/// to PassGroupCount set a flag, so "1 3 x 20" sets entries 0 and 2. If an exception occurs
		/// (for example, null text), it is swallowed and the flags cleared so far stay cleared.
		/// </summary>
		public void SetPassGroup_FromText(string text)
		{
			try
			{
				string[] token = text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				int passGroupCount = this.PassGroup.Length;
				for (int i = 0; i < passGroupCount; i++)
					this.PassGroup[i] = false;
				int data;
				int tokenLength = token.Length;
				for (int i = 0; i < tokenLength; i++)
				{
					if (int.TryParse(token[i], out data))
					{
						// Shifts the 1-based group number in the text to the 0-based array index.
						data--;
						if (0 <= data && data < passGroupCount)
							this.PassGroup[data] = true;
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// 0:球, 1:箱, 2:カプセル
		/// </summary>
		public enum BoxKind { Sphere = 0, Box = 1, Capsule = 2 };
		public BoxKind BoxType { get; set;}

		public Vector3 BoxSize;			// BoxTypeが Box なら xyz はそのまま、BoxTypeが Sphere なら半径は x、BoxTypeが Capsule なら x が上面と下面の半径で yが直線部の高さ (PMM C# Reference のコードから仕様を閲覧)
		public Vector3 Position;		// 位置 (PMD用の成分名)
		/// <summary>
		/// Offset from the related bone; this is the value that ToBytes and FromBytes carry in
		/// place of Position.
		/// </summary>
		public Vector3 PositionFromBone;// 位置 (PMX用の成分名) VMDのT成分 メソッド NormalizePositionFromBone(), NormalizePosition() を参照
		public Vector3 Rotation;		// 回転

		public float Mass;				// 質量
		public float PositionDamping;	// 移動減衰
		public float RotationDamping;	// 回転減衰
		public float Restitution;		// 反発力
		public float Friction;			// 摩擦力

		/// <summary>
		/// 0:Bone追従, 1:物理演算, 2:物理演算(Bone位置合せ)
		/// </summary>
		public enum ModeType { Static = 0, Dynamic = 1, DynamicWithBone = 2 };
		public ModeType Mode { get; set; }

		/// <summary>
		/// Rebuilds the absolute Position as bone position plus offset. A negative Bone falls back
		/// to bone 0; e.g. bone at (1,2,3) plus offset (0,1,0) gives (1,3,3). Throws if the list is
		/// empty.
		/// </summary>
		public void NormalizePosition(List<PMD_Bone> boneList)
		{
			int index = this.Bone < 0 ? 0 : this.Bone;
			this.Position = boneList[index].Position + this.PositionFromBone;
		}
		/// <summary>
		/// Inverse of NormalizePosition, using the same bone-0 fallback; call it before ToBytes so
		/// the written offset matches Position.
		/// </summary>
		public void NormalizePositionFromBone(List<PMD_Bone> boneList)
		{
			int index = this.Bone < 0 ? 0 : this.Bone;
			this.PositionFromBone = this.Position - boneList[index].Position;
		}

		#region コンストラクタ&メソッド

		/// <summary>
		/// Defaults: empty name, all pass-group flags false, standard physics values and a 2×2×2
		/// size; Bone, Group, shape and mode keep their zero values.
		/// </summary>
		public PMD_Body()
		{
			Name = "";
			PassGroup = new bool[PassGroupCount];
			this.InitializeCalcParameter();
			this.BoxSize = new Vector3(2.0F, 2.0F, 2.0F);
		}
		/// <summary>
		/// Flags are copied element by element into the array created by this(), so the two bodies
		/// never share the same PassGroup array.
		/// </summary>
		public PMD_Body(PMD_Body body) : this()
		{
			this.Name = body.Name;
			this.Bone = body.Bone;
			this.Group = body.Group;
			for (int i = 0; i < PMD_Body.PassGroupCount; i++)
				this.PassGroup[i] = body.PassGroup[i];
			this.BoxType = body.BoxType;
			this.BoxSize = body.BoxSize;
			this.Position = body.Position;
			this.Rotation = body.Rotation;
			this.Mass = body.Mass;
			this.PositionDamping = body.PositionDamping;
			this.RotationDamping = body.RotationDamping;
			this.Restitution = body.Restitution;
			this.Friction = body.Friction;
			this.Mode = body.Mode;
		}
		public void InitializeCalcParameter()
		{
			this.Mass = 1.0F;
			this.PositionDamping = 0.5F;
			this.RotationDamping = 0.5F;
			this.Restitution = 0.0F;
			this.Friction = 0.5F;
		}

		#endregion

		#region IBytesConvert メンバ

		public int ByteCount { get { return UnitBytes; } }

		public byte[] ToBytes()
		{
			List<byte> list = new List<byte>();

			byte[] strByte = new byte[NameBytes];
			BytesStringProc.SetString(strByte, this.Name, 0, 253);
			list.AddRange(strByte);
			// Bone is stored as a signed 16-bit value, so -1 is written as 0xFFFF and comes back
			// as -1 through ToInt16.
			list.AddRange(BitConverter.GetBytes((short)this.Bone));
			list.Add((byte)this.Group);
			// Refreshes the cached mask from the array before writing, so the serialized bits
			// follow PassGroup and not an earlier mask.
			m_passGroupFlag = GetPassGroupFlagBits(PassGroup);
			list.AddRange(BitConverter.GetBytes(m_passGroupFlag));
			list.Add((byte)this.BoxType);
			list.AddRange(V3_BytesConvert.ToBytes(this.BoxSize));
			list.AddRange(V3_BytesConvert.ToBytes(this.PositionFromBone));	// [0.0] v0.0.2.4 Position と同値の物を書き込んでいたのを、PositionFromBone と書き込むように変更
			list.AddRange(V3_BytesConvert.ToBytes(this.Rotation));
			list.AddRange(BitConverter.GetBytes(this.Mass));
			list.AddRange(BitConverter.GetBytes(this.PositionDamping));
			list.AddRange(BitConverter.GetBytes(this.RotationDamping));
			list.AddRange(BitConverter.GetBytes(this.Restitution));
			list.AddRange(BitConverter.GetBytes(this.Friction));
			list.Add((byte)this.Mode);

			return list.ToArray();
		}
		/// <summary>
		/// Reads the fields in exactly the order ToBytes writes them, advancing bIndex by each
		/// field's width. Position is not set here; call NormalizePosition with the bone list to
		/// derive it from PositionFromBone.
		/// </summary>
		public void FromBytes(byte[] bytes, int startIndex)
		{
			int bIndex = startIndex;

			byte[] strByte = new byte[NameBytes];
			Array.Copy(bytes, bIndex, strByte, 0, strByte.Length);
			this.Name = BytesStringProc.GetString(strByte, 0);
			bIndex += strByte.Length;
			this.Bone = BitConverter.ToInt16(bytes, bIndex);
			bIndex += 2;
			// Group is one unsigned byte, so it reads back in the range 0–255.
			this.Group = bytes[bIndex++];
			this.m_passGroupFlag = BitConverter.ToUInt16(bytes, bIndex);
			bIndex += 2;
			this.PassGroup = GetPassGroupFlags(m_passGroupFlag);
			this.BoxType = (BoxKind)bytes[bIndex++];
			this.BoxSize = V3_BytesConvert.FromBytes(bytes, bIndex);
			bIndex += V3_BytesConvert.ByteCount;
			this.PositionFromBone = V3_BytesConvert.FromBytes(bytes, bIndex);
			bIndex += V3_BytesConvert.ByteCount;
			this.Rotation = V3_BytesConvert.FromBytes(bytes, bIndex);
			bIndex += V3_BytesConvert.ByteCount;
			this.Mass = BitConverter.ToSingle(bytes, bIndex);
			bIndex += 4;
			this.PositionDamping = BitConverter.ToSingle(bytes, bIndex);
			bIndex += 4;
			this.RotationDamping = BitConverter.ToSingle(bytes, bIndex);
			bIndex += 4;
			this.Restitution = BitConverter.ToSingle(bytes, bIndex);
			bIndex += 4;
			this.Friction = BitConverter.ToSingle(bytes, bIndex);
			bIndex += 4;
			// The mode byte is cast directly, so values other than 0–2 produce a ModeType value
			// with no name.
			this.Mode = (ModeType)bytes[bIndex];
		}

		#endregion

		#region IPmxStreamIO メンバ

		/// <summary>
		/// The stream form carries the absolute Position rather than the offset. f must be
		/// supplied, because its BoneSize sets the width of the bone index.
		/// </summary>
		public void FromStreamEx(Stream s, PmxElementFormat f = null)
		{
			this.Name = PmxStreamHelper.ReadString_v1(s);
			this.Bone = PmxStreamHelper.ReadElement_Int32(s, f.BoneSize, reverseEmptyBit: true);

			// The group is always a 1-byte element in this form, regardless of f.
			this.Group = PmxStreamHelper.ReadElement_Int32(s, 1, reverseEmptyBit: true);
			byte[] flagsRaw = new byte[2];
			s.Read(flagsRaw, 0, flagsRaw.Length);
			ushort flags = BitConverter.ToUInt16(flagsRaw, 0);
			this.PassGroup = GetPassGroupFlags(flags);
			this.BoxType = (BoxKind)s.ReadByte();
			this.BoxSize = V3_BytesConvert.FromStream(s);
			this.Position = V3_BytesConvert.FromStream(s);
			this.Rotation = V3_BytesConvert.FromStream(s);
			byte[] floatValue = new byte[4];
			s.Read(floatValue, 0, floatValue.Length);
			this.Mass = BitConverter.ToSingle(floatValue, 0);
			// The four physics floats are read as one Vector4 in the order X=position damping,
			// Y=rotation damping, Z=restitution, W=friction, which ToStreamEx matches.
			Vector4 dump = V4_BytesConvert.FromStream(s);
			this.PositionDamping = dump.X;	// 移動減衰
			this.RotationDamping = dump.Y;	// 回転減衰
			this.Restitution = dump.Z;		// 反発力
			this.Friction = dump.W;			// 摩擦力
			this.Mode = (ModeType)s.ReadByte();
		}
		/// <summary>
		/// Mirrors FromStreamEx field for field; f must be non-null for BoneSize.
		/// </summary>
		public void ToStreamEx(Stream s, PmxElementFormat f = null)
		{
			PmxStreamHelper.WriteString_v1(s, this.Name);
			PmxStreamHelper.WriteElement_Int32(s, this.Bone, f.BoneSize, reverseEmptyBit: true);

			PmxStreamHelper.WriteElement_Int32(s, this.Group, 1, reverseEmptyBit: true);
			ushort flags = GetPassGroupFlagBits(PassGroup);
			byte[] flagsRaw = BitConverter.GetBytes(flags);
			s.Write(flagsRaw, 0, flagsRaw.Length);

			s.WriteByte((byte)this.BoxType);
			V3_BytesConvert.ToStream(s, this.BoxSize);
			V3_BytesConvert.ToStream(s, this.Position);
			V3_BytesConvert.ToStream(s, this.Rotation);

			byte[] floatValue = BitConverter.GetBytes(this.Mass);
			s.Write(floatValue, 0, floatValue.Length);
			V4_BytesConvert.ToStream(s, new Vector4(this.PositionDamping, this.RotationDamping, this.Restitution, this.Friction));		// ダンピング書き込み (移動減衰, 回転減衰, 反発力, 摩擦力)
			s.WriteByte((byte)this.Mode);
		}
		#endregion

		#region ICloneable メンバ

		object ICloneable.Clone()
		{
			return new PMD_Body(this);
		}
		/// <summary>
		/// Typed clone that goes through the copy constructor.
		/// </summary>
		public PMD_Body Clone()
		{
			return new PMD_Body(this);
		}

		#endregion

		#region INXPosition メンバ
		/// <summary>
		/// Exposes Position through the plugin vector type; reads wrap it and writes convert it
		/// back.
		/// </summary>
		public PEPlugin.SDX.V3 NXPosition { get { return new PEPlugin.SDX.V3(Position); } set { Position = (Vector3)value; } }
		#endregion

		#region INXName メンバ
		public string NXName { get { return Name; } set { Name = value; } }
		#endregion
	}
}
