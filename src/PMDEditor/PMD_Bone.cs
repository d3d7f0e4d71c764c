/*
 * Holds one bone record and moves it between memory and two encodings: a fixed 39-byte block
 * through ToBytes and FromBytes, and a stream through ToStreamEx and FromStreamEx. The block
 * stores Name and the numeric fields but not NameE. The stream stores both names and writes every
 * index field, Kind included, at the width taken from the element format. The copy constructor and
 * Clone copy every field, and the NX members expose Name and Position under interface names.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SlimDX;

using PEPlugin.SDX;

namespace PMDEditor
{
    public class PMD_Bone : IBytesConvert, IPmxStreamIO, ICloneable, INXPosition, INXName, INXBase
    {
        public const int NameBytes = 20;
        /// <summary>
        /// 20 name bytes + Parent (2) + To (2) + Kind (1) + IKNum (2) + Position (12) = 39 bytes
        /// per bone.
        /// </summary>
        public static readonly int UnitBytes = NameBytes + 2 + 2 + 1 + 2 + V3_BytesConvert.UnitBytes;

        public int ByteCount { get { return UnitBytes; } }

        /// <summary>
        /// Parent, To and IKNum are cast to short, so values outside -32768..32767 wrap, and Kind
        /// is cast to a single byte; the fields go out in the same order FromBytes reads them.
        /// </summary>
        public byte[] ToBytes()
        {
            List<byte> blist = new List<byte>();
            byte[] nameByte = new byte[NameBytes];
            // The name is fitted into the fixed 20-byte buffer by SetString, so the record keeps
            // its fixed length whatever the name's length.
            BytesStringProc.SetString(nameByte, Name, 0, 0xFD);
            blist.AddRange(nameByte);
            blist.AddRange(BitConverter.GetBytes((short)Parent));
            blist.AddRange(BitConverter.GetBytes((short)To));
            blist.Add((byte)Kind);
            blist.AddRange(BitConverter.GetBytes((short)IKNum));
            blist.AddRange(V3_BytesConvert.ToBytes(Position));
            return blist.ToArray();
        }

        /// <summary>
        /// Reads 39 bytes starting at startIndex, so bytes must hold at least startIndex + 39
        /// elements; NameE is not in this block and keeps its current value.
        /// </summary>
        public void FromBytes(byte[] bytes, int startIndex)
        {
            int p = startIndex;
            byte[] nameByte = new byte[NameBytes];
            Array.Copy(bytes, p, nameByte, 0, nameByte.Length);
            Name = BytesStringProc.GetString(nameByte, 0);
            p += nameByte.Length;
            Parent = BitConverter.ToInt16(bytes, p); p += 2;
            To = BitConverter.ToInt16(bytes, p); p += 2;
            Kind = (KindType)bytes[p]; p++;
            IKNum = BitConverter.ToInt16(bytes, p); p += 2;
            Position = V3_BytesConvert.FromBytes(bytes, p);
        }

        /// <summary>
        /// Each of Parent, To, Kind and IKNum is read at f.BoneSize width, so f has to describe the
        /// same format the data was written with; the last 12 bytes are the position.
        /// </summary>
        public void FromStreamEx(Stream s, PmxElementFormat f = null)
        {
            Name = PmxStreamHelper.ReadString_v1(s);
            NameE = PmxStreamHelper.ReadString_v1(s);
            Parent = PmxStreamHelper.ReadElement_Int32(s, f.BoneSize, true);
            To = PmxStreamHelper.ReadElement_Int32(s, f.BoneSize, true);
            Kind = (KindType)PmxStreamHelper.ReadElement_Int32(s, f.BoneSize, true);
            IKNum = PmxStreamHelper.ReadElement_Int32(s, f.BoneSize, true);
            Position = V3_BytesConvert.FromStream(s);
        }

        public void ToStreamEx(Stream s, PmxElementFormat f = null)
        {
            PmxStreamHelper.WriteString_v1(s, Name);
            PmxStreamHelper.WriteString_v1(s, NameE);
            PmxStreamHelper.WriteElement_Int32(s, Parent, f.BoneSize, true);
            PmxStreamHelper.WriteElement_Int32(s, To, f.BoneSize, true);
            PmxStreamHelper.WriteElement_Int32(s, (int)Kind, f.BoneSize, true);
            PmxStreamHelper.WriteElement_Int32(s, IKNum, f.BoneSize, true);
            V3_BytesConvert.ToStream(s, Position);
        }

        public int Parent;
        public int To;
        public KindType Kind;
        public int IKNum;
        public Vector3 Position;

        public enum KindType
        {
            Rotate = 0x00, //回転
            RotateMove = 0x01, //回転／移動
            IK = 0x02, //IK
            Unknown = 0x03, //不明
            IKLink = 0x04, //IK影響下(回転)
            RotateEffect = 0x05, //回転影響下
            IKTo = 0x06, //IK接続先
            Unvisible = 0x07, //非表示
            Twist = 0x08, //捩り
            RotateRatio = 0x09, //回転連動
        }
        /// <summary>
        /// Indexed by the KindType value, so entries must follow the enum's order from 0 to 9;
        /// KindTextShort follows the same order.
        /// </summary>
        public static string[] KindText = new string[] {
            "回転", "回転／移動", "IK", "不明", "IK影響下(回転)",
            "回転影響下", "IK接続先", "非表示", "捩り", "回転連動"
        };
        public static string[] KindTextShort = new string[] {
            "回転", "移動", "IK　", "不明", "IK下", "回下", "IK先", "非表", "捩り", "回連"
        };

        /// <summary>
        /// True for Unknown, IKTo, Unvisible and RotateRatio; every other kind, including a value
        /// outside the enum, gives false.
        /// </summary>
        public bool IsUnvisible
        {
            get
            {
                switch (Kind)
                {
                    case KindType.Unknown:
                    case KindType.IKTo:
                    case KindType.Unvisible:
                    case KindType.RotateRatio:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public PMD_Bone()
        {
            Name = "";
            NameE = "";
        }
        /// <summary>
        /// Position is a Vector3 struct and is copied by value, while the name strings are shared,
        /// which is harmless because strings are immutable.
        /// </summary>
        public PMD_Bone(PMD_Bone bone)
            : this()
        {
            Name = bone.Name;
            NameE = bone.NameE;
            Parent = bone.Parent;
            To = bone.To;
            Kind = bone.Kind;
            IKNum = bone.IKNum;
            Position = bone.Position;
        }
        public string name;
        public string nameE;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public string NameE
        {
            get { return nameE; }
            set { nameE = value; }
        }

        #region ICloneable

        object ICloneable.Clone() { return new PMD_Bone(this); }

        public PMD_Bone Clone() { return new PMD_Bone(this); }

        #endregion

        #region INXName

        public string NXName
        {
            get { return Name; }
            set { Name = value; }
        }

        #endregion

        #region INXPosition

        /// <summary>
        /// The getter builds a new V3 from Position on every call, so a change reaches Position
        /// only when it is assigned back through the setter.
        /// </summary>
        public V3 NXPosition
        {
            get { return new V3(Position); }
            set { Position = (Vector3)value; }
        }

        #endregion
    }
}
