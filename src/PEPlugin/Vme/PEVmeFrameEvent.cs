/*
 * Stores frame-stamped callbacks, each tagged with an integer ID, and runs the ones that match a
 * given frame and ID. The SetEvent overloads append entries, with a range becoming one entry per
 * frame, raise LastFrame and record the ID in IDTable. The removal methods rebuild IDTable from
 * the entries that remain. RunEvent needs the list sorted by frame, which SortFrame does, while
 * InitializeFrame and NextFrame move the current frame that subclasses use to drive their state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PEPlugin.Vme
{
	// IPEVmeFrameEvent - フレーム書き換えイベントに対応する状態コレクション要素
	public abstract class PEVmeFrameEvent : IPEVmeFrameEvent
	{
		public int EventCount { get { return m_evList.Count; } }

		public int m_curFrame;
		public int m_lastFrame;
		public int LastFrame { get { return m_lastFrame; } }

		public Dictionary<int, int> IDTable { get; set; }

		public PEVmeFrameEvent()
		{
			IDTable = new Dictionary<int, int>();
		}

		// IPEVmeFrameEvent イベント登録
		public List<PEVmeEventData> m_evList = new List<PEVmeEventData>();
		public void ClearEvents()
		{
			m_evList.Clear();
			IDTable.Clear();
			m_curFrame = 0;
			m_lastFrame = 0;
		}
		public void SetEvent(int frame, PEVmeEvent ev, int id = 0)
		{
			m_evList.Add(new PEVmeEventData()
			{
				Frame = frame,
				ID = id,
				Event = ev,
			});

			// LastFrame only grows here; neither RemoveEvent overload lowers it again.
			m_lastFrame = Math.Max(m_lastFrame, frame);
			AddID(id);
		}
		public void SetEvent(int frame, Action ev, int id = 0)
		{
			// The Action is wrapped to fit the PEVmeEvent signature, and the state argument is
			// ignored.
			m_evList.Add(new PEVmeEventData()
			{
				Frame = frame,
				ID = id,
				Event = (state) => ev(),
			});

			m_lastFrame = Math.Max(m_lastFrame, frame);
			AddID(id);
		}

		public void SetEvent(int frameSt, int frameEd, PEVmeEvent ev, int id = 0)
		{
			// An empty range (start after end) adds nothing and leaves LastFrame and IDTable
			// unchanged.
			if (frameSt > frameEd) return;

			for (int frame = frameSt; frame <= frameEd; frame++)
			{
				m_evList.Add(new PEVmeEventData()
				{
					Frame = frame,
					ID = id,
					Event = ev,
				});
			}

			m_lastFrame = Math.Max(m_lastFrame, frameEd);
			AddID(id);
		}
		public void SetEvent(int frameSt, int frameEd, Action ev, int id = 0)
		{
			// One wrapper delegate is built on the first pass and shared by every frame in the
			// range. With no early return, an empty range adds no entries but still raises
			// LastFrame to frameEd and records the ID.
			PEVmeEvent evCache = null;
			for (var frame = frameSt; frame <= frameEd; frame++)
			{
				m_evList.Add(new PEVmeEventData()
				{
					Frame = frame,
					ID = id,
					Event = evCache ?? (evCache = (state) => ev()),
				});
			}

			m_lastFrame = Math.Max(m_lastFrame, frameEd);
			AddID(id);
		}
		public PEVmeEvent[] GetEvents(int frame, int id = 0)
		{
			List<PEVmeEvent> list = new List<PEVmeEvent>();
			m_evList.ForEach(ev =>
				{
					if (ev.Frame == frame && ev.ID == id) list.Add(ev.Event);
				});
			return list.ToArray();
		}
		public void RemoveEvent(PEVmeEvent ev)
		{
			// Walks backwards so RemoveAt does not shift entries not yet visited. IDTable is then
			// rebuilt, so an ID with no entries left drops out.
			for (int i = m_evList.Count - 1; i >= 0; i--)
			{
				if (m_evList[i].Event == ev) m_evList.RemoveAt(i);
			}
			ReCreateIDTable();
		}
		public void RemoveEvent(int frame, int id = 0)
		{
			for (int i = m_evList.Count - 1; i >= 0; i--)
			{
				if (m_evList[i].Frame == frame && m_evList[i].ID == id) m_evList.RemoveAt(i);
			}
			ReCreateIDTable();
		}
		public void RunEvent(int frame, int id = 0)
		{
			try
			{
				IsRunning = true;
				for (int i = 0; i < m_evList.Count; i++)
				{
					PEVmeEventData ev = m_evList[i];
					// Relies on m_evList being sorted by frame, because the first same-ID entry
					// past the requested frame ends the scan. With frames [3,5,4] and frame 4, the
					// scan stops at 5 and the 4 never runs.
					if (ev.Frame >= frame && ev.ID == id)
					{
						if (ev.Frame > frame) break;
						ev.Event(State);
					}
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				IsRunning = false;
			}
		}
		bool _running;
		public bool IsRunning { get { return _running; } set { _running = value; } }

		// 内部ソート
		public void SortFrame() { PMDEditor.PmdProc.SSort<PEVmeEventData>(m_evList, PEVmeEventData.Compare); }

		// IDテーブル操作

		public void AddID(int id)
		{
			// Only the keys are read in this class; AddID always stores 0 as the value.
			if (!IDTable.ContainsKey(id)) IDTable.Add(id, 0);
		}

		public void ReCreateIDTable()
		{
			IDTable.Clear();
			for (int i = 0; i < m_evList.Count; i++)
			{
				AddID(m_evList[i].ID);
			}
		}

		public int MaxID
		{
			get
			{
				// With an empty IDTable this returns Int32.MinValue, and MinID likewise returns
				// Int32.MaxValue.
				int max = Int32.MinValue;
				foreach (int _id in IDTable.Keys)
				{
					max = Math.Max(max, _id);
				}
				return max;
			}
		}

		public int MinID
		{
			get
			{
				int min = Int32.MaxValue;
				foreach (int _id in IDTable.Keys)
				{
					min = Math.Min(min, _id);
				}
				return min;
			}
		}





		// IPEVmeFrameEvent フレーム更新

		// 更新可能オブジェクトの状態
		public virtual IPEVmeEventState State { get { return new PEVmeEventState(); } }

		// フレーム管理
		public int CurrentFrame { get { return m_curFrame; } }

		public virtual void InitializeFrame(int begin = 0)
		{
			// 現在フレーム番号を指定フレーム番号で初期化
			m_curFrame = begin;
			((PEVmeEventState)State).Frame = m_curFrame;
		}
		public virtual void NextFrame()
		{
			// 現在フレーム番号をインクリメント
			m_curFrame++;
			((PEVmeEventState)State).Frame = m_curFrame;
		}
	}
}
