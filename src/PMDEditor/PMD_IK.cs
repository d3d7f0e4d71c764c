/*
 * Holds one IK setting (an IK bone index, a target index, a loop count, a float limit and a list
 * of linked bone indices) and converts it between object form and two encodings. ToBytes and
 * FromBytes use a fixed layout with 16-bit indices and an 8-bit link count. ToStreamEx and
 * FromStreamEx take the index width from a PmxElementFormat. Each reader consumes fields in
 * exactly the order its writer emits them, so the two sides of a pair must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using PEPlugin;
using PEPlugin.Pmd;

namespace PMDEditor
{
    public class PMD_IK : IBytesConvert, IPmxStreamIO, ICloneable
    {
        public int IK;
        public int Target;
        public int LoopCount;
        public float LimitOnce;
        public List<int> LinkList = new List<int>();

        public PMD_IK()
        {

        }

        /// <summary>
        /// Copies the link indices into this instance's own list, so later edits to a clone's links
        /// do not reach the source.
        /// </summary>
        public PMD_IK(PMD_IK ik)
        {
            this.IK = ik.IK;
            this.Target = ik.Target;
            this.LoopCount = ik.LoopCount;
            this.LimitOnce = ik.LimitOnce;
            this.LinkList.Clear();
            this.LinkList.AddRange(ik.LinkList.ToArray());
        }

        /// <summary>
        /// Fixed part of the byte layout: 2 (IK) + 2 (Target) + 1 (link count) + 2 (LoopCount) + 4
        /// (LimitOnce) = 11.
        /// </summary>
        public static readonly int UnitBytes = 11;

        /// <summary>
        /// Each link adds a 16-bit index, so three links give 11 + 6 = 17 bytes.
        /// </summary>
        public int ByteCount { get { return UnitBytes + 2 * LinkList.Count; } }

        public byte[] ToBytes()
        {
            var list = new List<byte>();

	        int nLinkCount = LinkList.Count;
            list.AddRange(BitConverter.GetBytes((ushort)this.IK));
            list.AddRange(BitConverter.GetBytes((ushort)this.Target));
            list.Add((byte)nLinkCount);
            list.AddRange(BitConverter.GetBytes((ushort)this.LoopCount));
            list.AddRange(BitConverter.GetBytes(this.LimitOnce));
	        for( int i = 0 ; i < nLinkCount ; ++i )
            {
                list.AddRange(BitConverter.GetBytes((ushort)this.LinkList[i]));
	        }
            return list.ToArray();
        }

        public void FromBytes(byte[] bytes, int startIndex)
        {
            int index = startIndex;

            // Index fields are read back as unsigned 16-bit values, so each comes out in 0..65535.
            this.IK = BitConverter.ToUInt16(bytes, index);
            index += sizeof(ushort);

            this.Target = BitConverter.ToUInt16(bytes, index);
            index += sizeof(ushort);

            // This single count byte decides how many 16-bit link indices follow the float.
            int nLinkCount = (int)bytes[index];
            index += 1;

            this.LoopCount = BitConverter.ToUInt16(bytes, index);
            index += sizeof(ushort);


            this.LimitOnce = BitConverter.ToSingle(bytes, index);
            index += sizeof(float);

            this.LinkList.Clear();
            for (int i = 0; i < nLinkCount; ++i)
            {
                this.LinkList.Add(BitConverter.ToUInt16(bytes, index));
                index += sizeof(ushort);
            }
        }

        #region IPmxStreamIO メンバ

        public void FromStreamEx(System.IO.Stream s, PmxElementFormat f = null)
        {
            // IK and Target use the format's bone index width, while LoopCount and the link count
            // always take four bytes.
            IK = PmxStreamHelper.ReadElement_Int32(s, f.BoneSize, true);
            Target = PmxStreamHelper.ReadElement_Int32(s, f.BoneSize, true);
            LoopCount = PmxStreamHelper.ReadElement_Int32(s, 4, true);
            var buf = new byte[4];
            s.Read(buf, 0, buf.Length);
            LimitOnce = BitConverter.ToSingle(buf, 0);
            var cnt = PmxStreamHelper.ReadElement_Int32(s, 4, true);
            // Rejects a negative count and, on a seekable stream, any count whose links would need
            // more bytes than remain. The long cast keeps cnt * BoneSize from overflowing int.
            if (cnt < 0 || (s.CanSeek && (long)cnt * f.BoneSize > s.Length - s.Position))
                throw new InvalidDataException();
            LinkList.Clear();
            // Capacity is preset only when the check above has bounded cnt by the stream length.
            if (s.CanSeek)
                LinkList.Capacity = cnt;
            for (int i = 0; i < cnt; i++)
                LinkList.Add(PmxStreamHelper.ReadElement_Int32(s, f.BoneSize, true));
        }

        public void ToStreamEx(System.IO.Stream s, PmxElementFormat f = null)
        {
            // Writes in the order FromStreamEx reads: IK, Target, LoopCount, LimitOnce, link
            // count, then the links.
            PmxStreamHelper.WriteElement_Int32(s, IK, f.BoneSize, true);
            PmxStreamHelper.WriteElement_Int32(s, Target, f.BoneSize, true);
            PmxStreamHelper.WriteElement_Int32(s, LoopCount, 4, true);
            var buf = BitConverter.GetBytes(LimitOnce);
            s.Write(buf, 0, buf.Length);
            PmxStreamHelper.WriteElement_Int32(s, LinkList.Count, 4, true);
            for (int i = 0; i < LinkList.Count; i++)
                PmxStreamHelper.WriteElement_Int32(s, LinkList[i], f.BoneSize, true);
        }

        #endregion

        #region ICloneable メンバ

        object ICloneable.Clone()
        {
            return new PMD_IK(this);
        }

        public PMD_IK Clone()
        {
            return new PMD_IK(this);
        }

        #endregion
    }
}
