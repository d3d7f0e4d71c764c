/*
 * Stores a VME event together with its frame number and ID. Comparisons order events by frame
 * alone, through either CompareTo or the static Compare, which matches the shape of a Comparison
 * delegate.
 */
using System;

namespace PEPlugin.Vme
{
    public class PEVmeEventData : IComparable<PEVmeEventData>
    {
        // フレーム
        public int m_frame;
        // ID
        public int m_id;
        // イベント
        public PEVmeEvent m_event;

        public int Frame
        {
            get { return m_frame; }
            set { m_frame = value; }
        }

        public int ID
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public PEVmeEvent Event
        {
            get { return m_event; }
            set { m_event = value; }
        }

        public PEVmeEventData()
        {
        }

        /// <summary>
        /// Returns the frame difference, so frames 10 and 25 give -15. ID and Event are ignored, so
        /// two events on the same frame compare as equal.
        /// </summary>
        public int CompareTo( PEVmeEventData other )
        {
            return this.Frame - other.Frame;
        }

        public static int Compare( PEVmeEventData x, PEVmeEventData y )
        {
            return x.Frame - y.Frame;
        }
    }
}
