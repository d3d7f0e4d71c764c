/*
 * Describes a joint between two rigid bodies, referenced by index as BodyA and BodyB, with a
 * position, a rotation, low and high movement and angle limits, and two further vectors. The class
 * carries this through two encodings. One is a fixed-size byte record whose name occupies a
 * 20-byte buffer. The other is a stream form where the name is read and written by PmxStreamHelper
 * and the body index width comes from a PmxElementFormat. Both encodings use the same field order,
 * so the reader and writer of each pair must change together. Position and name are also exposed
 * through INXPosition and INXName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using PEPlugin;
using PEPlugin.Pmd;
using PEPlugin.SDX;
using SlimDX;

namespace PMDEditor
{
    public class PMD_Joint : IBytesConvert, IPmxStreamIO, ICloneable, INXPosition, INXName
    {
        #region Const var

        /// <summary>
        /// Width of the name buffer in the byte record; ToBytes and FromBytes both spend exactly
        /// this many bytes on the name.
        /// </summary>
        public const int NameBytes = 20;

        #endregion

        //フィールド
        public int BodyA;
        public int BodyB;
        public SlimDX.Vector3 Position;
        public SlimDX.Vector3 Rotation;
        public SlimDX.Vector3 Limit_MoveLow;
        public SlimDX.Vector3 Limit_MoveHigh;
        public SlimDX.Vector3 Limit_AngleLow;
        public SlimDX.Vector3 Limit_AngleHigh;
        public SlimDX.Vector3 SpConst_Move;
        public SlimDX.Vector3 SpConst_Rotate;
        public string act;
        /// <summary>
        /// Name is an alias for the act field, so NXName, Name and act always read the same value.
        /// </summary>
        public string Name { get { return act; } set { act = value; } }

        public PMD_Joint()
        {
            // Starts with an empty name rather than null.
            this.Name = "";
        }

        /// <summary>
        /// Copies every field. SlimDX Vector3 is a struct, so the copy's vectors are separate
        /// values from the source's.
        /// </summary>
        public PMD_Joint(PMD_Joint joint)
            : this()
        {
            this.Name = joint.Name;
            this.BodyA = joint.BodyA;
            this.BodyB = joint.BodyB;
            this.Position = joint.Position;
            this.Rotation = joint.Rotation;
            this.Limit_MoveLow = joint.Limit_MoveLow;
            this.Limit_MoveHigh = joint.Limit_MoveHigh;
            this.Limit_AngleLow = joint.Limit_AngleLow;
            this.Limit_AngleHigh = joint.Limit_AngleHigh;
            this.SpConst_Move = joint.SpConst_Move;
            this.SpConst_Rotate = joint.SpConst_Rotate;
        }

        /// <summary>
        /// Byte record size: the 20-byte name, two 4-byte body indices and eight vectors. The
        /// doubled plus is a unary plus and adds nothing.
        /// </summary>
        public static readonly int UnitBytes
            = NameBytes
            + 4 + 4
            + + V3_BytesConvert.UnitBytes + V3_BytesConvert.UnitBytes
            + V3_BytesConvert.UnitBytes + V3_BytesConvert.UnitBytes
            + V3_BytesConvert.UnitBytes + V3_BytesConvert.UnitBytes
            + V3_BytesConvert.UnitBytes + V3_BytesConvert.UnitBytes;
        
        //メソッド
        
        public int ByteCount { get { return UnitBytes; } }

        public byte[] ToBytes()
        {
            var byteList = new List<byte>();
            var nameBuf = new byte[NameBytes];
            // The name goes into a buffer whose length stays 20 bytes, so the record keeps its
            // fixed size whatever the name length.
            BytesStringProc.SetString(nameBuf, this.Name, 0, 253);
            byteList.AddRange(nameBuf);
            // Body indices go out as full 32-bit integers here, unlike the stream form, where the
            // format sets their width.
            byteList.AddRange(BitConverter.GetBytes(BodyA));
            byteList.AddRange(BitConverter.GetBytes(BodyB));
            byteList.AddRange(V3_BytesConvert.ToBytes(Position));
            byteList.AddRange(V3_BytesConvert.ToBytes(Rotation));
            byteList.AddRange(V3_BytesConvert.ToBytes(Limit_MoveLow));
            byteList.AddRange(V3_BytesConvert.ToBytes(Limit_MoveHigh));
            byteList.AddRange(V3_BytesConvert.ToBytes(Limit_AngleLow));
            byteList.AddRange(V3_BytesConvert.ToBytes(Limit_AngleHigh));
            byteList.AddRange(V3_BytesConvert.ToBytes(SpConst_Move));
            byteList.AddRange(V3_BytesConvert.ToBytes(SpConst_Rotate));

            return byteList.ToArray();
        }

        public void FromBytes(byte[] bytes, int startIndex)
        {
            int index = startIndex;

            var nameBuf = new byte[NameBytes];
            // The name bytes are copied out and decoded on their own; index then advances by the
            // full 20 bytes wherever the text ends.
            Array.Copy(bytes, index, nameBuf, 0, nameBuf.Length);
            this.Name = BytesStringProc.GetString(nameBuf, 0);
            index += nameBuf.Length;

            // The remaining fields follow in ToBytes order, and each read advances index by the
            // width it consumed.
            this.BodyA = BitConverter.ToInt32(bytes, index);
            index += 4;

            this.BodyB = BitConverter.ToInt32(bytes, index);
            index += 4;

            this.Position = V3_BytesConvert.FromBytes(bytes, index);
            index += V3_BytesConvert.ByteCount;

            this.Rotation = V3_BytesConvert.FromBytes(bytes, index);
            index += V3_BytesConvert.ByteCount;

            this.Limit_MoveLow = V3_BytesConvert.FromBytes(bytes, index);
            index += V3_BytesConvert.ByteCount;

            this.Limit_MoveHigh = V3_BytesConvert.FromBytes(bytes, index);
            index += V3_BytesConvert.ByteCount;

            this.Limit_AngleLow = V3_BytesConvert.FromBytes(bytes, index);
            index += V3_BytesConvert.ByteCount;

            this.Limit_AngleHigh = V3_BytesConvert.FromBytes(bytes, index);
            index += V3_BytesConvert.ByteCount;

            this.SpConst_Move = V3_BytesConvert.FromBytes(bytes, index);
            index += V3_BytesConvert.ByteCount;

            this.SpConst_Rotate = V3_BytesConvert.FromBytes(bytes, index);
            index += V3_BytesConvert.ByteCount;
        }

        #region IPmxStreamIO メンバ

        public void FromStreamEx(System.IO.Stream s, PmxElementFormat f = null)
        {
            Name = PmxStreamHelper.ReadString_v1(s);
            // Body indices are read with the format's body index width, so the format passed in
            // must match the one used when writing.
            BodyA = PmxStreamHelper.ReadElement_Int32(s, f.BodySize, true);
            BodyB = PmxStreamHelper.ReadElement_Int32(s, f.BodySize, true);
            Position = V3_BytesConvert.FromStream(s);
            Rotation = V3_BytesConvert.FromStream(s);
            Limit_MoveLow = V3_BytesConvert.FromStream(s);
            Limit_MoveHigh = V3_BytesConvert.FromStream(s);
            Limit_AngleLow = V3_BytesConvert.FromStream(s);
            Limit_AngleHigh = V3_BytesConvert.FromStream(s);
            SpConst_Move = V3_BytesConvert.FromStream(s);
            SpConst_Rotate = V3_BytesConvert.FromStream(s);
        }

        public void ToStreamEx(System.IO.Stream s, PmxElementFormat f = null)
        {
            // Mirrors FromStreamEx: the name, two bodies at BodySize, then eight vectors in the
            // same order.
            PmxStreamHelper.WriteString_v1(s, Name);
            PmxStreamHelper.WriteElement_Int32(s, BodyA, f.BodySize, true);
            PmxStreamHelper.WriteElement_Int32(s, BodyB, f.BodySize, true);
            V3_BytesConvert.ToStream(s, Position);
            V3_BytesConvert.ToStream(s, Rotation);
            V3_BytesConvert.ToStream(s, Limit_MoveLow);
            V3_BytesConvert.ToStream(s, Limit_MoveHigh);
            V3_BytesConvert.ToStream(s, Limit_AngleLow);
            V3_BytesConvert.ToStream(s, Limit_AngleHigh);
            V3_BytesConvert.ToStream(s, SpConst_Move);
            V3_BytesConvert.ToStream(s, SpConst_Rotate);
        }

        #endregion

        #region INXPosition メンバ

        /// <summary>
        /// Exposes Position as a V3 and converts back on set; Rotation and the limits are
        /// unaffected.
        /// </summary>
        public V3 NXPosition
        {
            get
            {
                return new V3(this.Position);
            }
            set
            {
                this.Position = (SlimDX.Vector3)value;
            }
        }

        #endregion

        #region INXName メンバ

        public string NXName { get { return Name; } set { Name = value; } }

        #endregion

        #region ICloneable メンバ

        object ICloneable.Clone()
        {
            return new PMD_Joint(this);
        }

        /// <summary>
        /// The typed Clone and the interface Clone both build the copy through the copy
        /// constructor.
        /// </summary>
        public PMD_Joint Clone()
        {
            return new PMD_Joint(this);
        }

        #endregion
    }
}
