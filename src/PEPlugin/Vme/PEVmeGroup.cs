/*
 * Keeps an ordered list of event elements and fans event operations out to every element in it.
 * PEVmeGroup stores the list and forwards setting, fetching, removing and running events to each
 * element in list order. It also combines last frame, event count and running state across the
 * elements. PEVmeGroupBone and PEVmeGroupMorph limit the list to bones and single-value elements.
 * Their overrides cast incoming elements and route them to typed add and remove methods, which
 * call the base implementations directly so the virtual overrides are not entered again. A wrong
 * element type makes the cast throw InvalidCastException before anything is added or removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace PEPlugin.Vme
{
    /// <summary>
    /// VMEボーングループアイテム
    /// </summary>
    public class PEVmeGroupBone : PEVmeGroup, IPEVmeGroupBone
    {
        #region 生成
        #region 初期化
        /// <summary>
        /// VMEボーングループアイテムを初期化して生成する
        /// </summary>
        public PEVmeGroupBone()
        {
        }
        #endregion
        #endregion

        #region OverrideメソッドとInterface実装
        /// <summary>
        /// VMEグループアイテムのクリア
        /// </summary>
        public override void ClearGroup()
        { base.ClearGroup(); }

        /// <summary>
        /// VMEグループアイテムに要素を追加
        /// </summary>
        public override void AddElement(IPEVmeEventElement el)
        { AddBone((IPEVmeBone)el); }

        /// <summary>
        /// VMEグループアイテムに複数の要素を追加
        /// </summary>
        public override void AddElements(params IPEVmeEventElement[] elArr)
        { AddBones(elArr.Cast<IPEVmeBone>().ToArray()); }

        /// <summary>
        /// VMEグループアイテムから要素を削除
        /// </summary>
        public override void RemoveElement(IPEVmeEventElement el)
        { RemoveBone((IPEVmeBone)el); }
        #endregion

        #region IPEVmeGroupBone
        /// <summary>
        /// VMEグループにボーンを追加
        /// </summary>
        public void AddBone(IPEVmeBone el)
        { base.AddElement(el); }

        /// <summary>
        /// VMEグループに複数のボーンを追加
        /// </summary>
        public void AddBones(params IPEVmeBone[] elArr)
        { base.AddElements(elArr); }

        /// <summary>
        /// VMEグループからボーンを削除
        /// </summary>
        public void RemoveBone(IPEVmeBone el)
        { base.RemoveElement(el); }

        /// <summary>
        /// VMEグループからボーン要素配列を作成
        /// </summary>
        public IPEVmeBone[] GetGroupBones()
        { return GetGroupElements().Cast<IPEVmeBone>().ToArray(); }

        /// <summary>
        /// VMEグループからボーンを取得
        /// </summary>
        public IPEVmeBone GetBone(int boneIndex)
        { return (IPEVmeBone)GroupList[boneIndex]; }
        #endregion
    }

    /// <summary>
    /// VMEグループアイテム
    /// </summary>
    public class PEVmeGroup : IPEVmeGroup
    {
        #region データ

        #region メンバ変数
        /// <summary>
        /// グループリスト
        /// </summary>
        public List<IPEVmeEventElement> m_groupList;
        #endregion

        #region プロパティ
        /// <summary>
        /// グループリスト
        /// </summary>
        public List<IPEVmeEventElement> GroupList
        {
            get { return m_groupList; }
            set { m_groupList = value; }
        }
        #endregion
        #endregion

        #region 生成
        #region 初期化/クリア
        /// <summary>
        /// VMEグループアイテムを初期化して生成する
        /// </summary>
        public PEVmeGroup()
        {
            if (PMDEditor.PMDEditorLibClass.IsLocked()) return;
            // Every list operation below, including those of the derived groups, works on this
            // list.
            GroupList = new List<IPEVmeEventElement>();
        }

        /// <summary>
        /// VMEグループアイテムのクリア
        /// </summary>
        public virtual void ClearGroup()
        { GroupList.Clear(); }
        #endregion
        #endregion

        #region グループリスト操作
        /// <summary>
        /// VMEグループアイテムに要素を追加
        /// </summary>
        public virtual void AddElement(IPEVmeEventElement el)
        { GroupList.Add(el); }

        /// <summary>
        /// VMEグループアイテムに複数の要素を追加
        /// </summary>
        public virtual void AddElements(params IPEVmeEventElement[] elArr)
        { GroupList.AddRange(elArr); }

        /// <summary>
        /// VMEグループアイテムから要素を削除
        /// </summary>
        public virtual void RemoveElement(IPEVmeEventElement el)
        { GroupList.Remove(el); }

        /// <summary>
        /// VMEグループアイテムから要素を取得
        /// </summary>
        public virtual IPEVmeEventElement GetElement(int index)
        { return GroupList[index]; }
        #endregion

        #region 個別の要素へのアクセス
        /// <summary>
        /// VMEグループアイテムから要素配列を作成
        /// </summary>
        public IPEVmeEventElement[] GetGroupElements()
        { return GroupList.ToArray(); }

        /// <summary>
        /// VMEグループアイテムの要素数を取得
        /// </summary>
        public int GroupCount
        { get { return GroupList.Count; } }

        /// <summary>
        /// 再生グループ内の要素でforeach
        /// </summary>
        public void ForEach<T>(Action<T> proc) where T : IPEVmeEventElement
        {
            // The foreach casts each element to T, so an element of another type throws
            // InvalidCastException.
            foreach (T el in GroupList) proc(el);
        }

        /// <summary>
        /// 再生グループ内の要素でforeach
        /// </summary>
        public void ForEach<T>(Action<int, T> proc) where T : IPEVmeEventElement
        {
            // Passes each element's list index along with the element, cast to T as in the other
            // overload.
            for (int i = 0; i < GroupList.Count; i++) proc(i, (T)GroupList[i]);
        }
        #endregion

        #region IPEVmeEvent
        /// <summary>
        /// グループ内の最終再生フレーム
        /// </summary>
        public int LastFrame
        {
            get
            {
                // Starting at 0 means an empty group, or one whose elements all report negative
                // frames, yields 0. Elements ending at 10 and 25 give 25.
                int f = 0;
                foreach (IPEVmeEventElement c in GroupList) f = Math.Max(f, c.LastFrame);
                return f;
            }
        }

        /// <summary>
        /// グループ内の総再生イベント数
        /// </summary>
        public int EventCount
        {
            get
            {
                // Sums the counts across elements; an empty group gives 0.
                int cnt = 0;
                foreach (IPEVmeEventElement c in GroupList) cnt += c.EventCount;
                return cnt;
            }
        }

        /// <summary>
        /// グループ内のすべてのイベント削除
        /// </summary>
        public void ClearEvents()
        { foreach (IPEVmeEventElement c in GroupList) c.ClearEvents(); }

        /// <summary>
        /// グループ内に描画フレーム番号、イベント、イベントID指定でイベント作成
        /// </summary>
        public void SetEvent(int frame, PEVmeEvent ev, int id = 0)
        { foreach (IPEVmeEventElement c in GroupList) c.SetEvent(frame, ev, id); }

        /// <summary>
        /// グループ内に描画開始フレーム番号、描画終了フレーム番号、イベント、イベントID指定でイベント作成
        /// </summary>
        public void SetEvent(int frameSt, int frameEd, PEVmeEvent ev, int id = 0)
        { foreach (IPEVmeEventElement c in GroupList) c.SetEvent(frameSt, frameEd, ev, id); }

        /// <summary>
        /// グループ内に描画フレーム番号、イベント、イベントID指定でイベント作成(アクションのオーバーロード)
        /// </summary>
        public void SetEvent(int frame, Action ev, int id = 0)
        { foreach (IPEVmeEventElement c in GroupList) c.SetEvent(frame, ev, id); }

        /// <summary>
        /// グループ内に描画開始フレーム番号、描画終了フレーム番号、イベント、イベントID指定でイベント作成(アクションのオーバーロード)
        /// </summary>
        public void SetEvent(int frameSt, int frameEd, Action ev, int id = 0)
        { foreach (IPEVmeEventElement c in GroupList) c.SetEvent(frameSt, frameEd, ev, id); }

        /// <summary>
        /// グループ内の指定フレームにあるイベントを配列で取得
        /// </summary>
        public PEVmeEvent[] GetEvents(int frame, int id = 0)
        {
            // Events are appended element by element in list order, so the result keeps each
            // element's events together.
            List<PEVmeEvent> evs = new List<PEVmeEvent>();
            foreach (IPEVmeEventElement c in GroupList) evs.AddRange(c.GetEvents(frame, id));
            return evs.ToArray();
        }

        /// <summary>
        /// グループ内の指定フレームにあるイベントを削除
        /// </summary>
        public void RemoveEvent(PEVmeEvent ev)
        { foreach (IPEVmeEventElement c in GroupList) c.RemoveEvent(ev); }

        /// <summary>
        /// グループ内の指定フレームにあるイベントを削除
        /// </summary>
        public void RemoveEvent(int frame, int id = 0)
        { foreach (IPEVmeEventElement c in GroupList) c.RemoveEvent(frame, id); }

        /// <summary>
        /// グループ内のイベントを実行
        /// </summary>
        public void RunEvent(int frame, int id = 0)
        { foreach (IPEVmeEventElement c in GroupList) c.RunEvent(frame, id); }

        /// <summary>
        /// 再生中の要素がグループに含まれるかどうか
        /// </summary>
        public bool IsRunning
        {
            get
            {
                // Stops at the first running element; an empty group is never running.
                foreach (IPEVmeEventElement c in GroupList) if (c.IsRunning) return true;
                return false;
            }
        }
        #endregion
    }

    /// <summary>
    /// VMEモーフグループアイテム
    /// </summary>
    public class PEVmeGroupMorph : PEVmeGroup, IPEVmeGroupMorph
    {
        #region 生成
        #region 初期化
        /// <summary>
        /// VMEモーフグループアイテムを初期化して生成する
        /// </summary>
        public PEVmeGroupMorph()
        {
        }
        #endregion
        #endregion

        #region OverrideメソッドとInterface実装
        /// <summary>
        /// VMEグループアイテムのクリア
        /// </summary>
        public override void ClearGroup()
        { base.ClearGroup(); }

        /// <summary>
        /// VMEグループアイテムに要素を追加
        /// </summary>
        public override void AddElement(IPEVmeEventElement el)
        { AddMorph((IPEVmeSingleValueElement)el); }

        /// <summary>
        /// VMEグループアイテムに複数の要素を追加
        /// </summary>
        public override void AddElements(params IPEVmeEventElement[] elArr)
        { AddMorphs(elArr.Cast<IPEVmeSingleValueElement>().ToArray()); }

        /// <summary>
        /// VMEグループアイテムから要素を削除
        /// </summary>
        public override void RemoveElement(IPEVmeEventElement el)
        { RemoveMorph((IPEVmeSingleValueElement)el); }
        #endregion

        #region IPEVmeGroupMorph
        /// <summary>
        /// VMEグループにボーンを追加
        /// </summary>
        public void AddMorph(IPEVmeSingleValueElement el)
        { base.AddElement(el); }

        /// <summary>
        /// VMEグループに複数のボーンを追加
        /// </summary>
        public void AddMorphs(params IPEVmeSingleValueElement[] elArr)
        { base.AddElements(elArr); }

        /// <summary>
        /// VMEグループからボーンを削除
        /// </summary>
        public void RemoveMorph(IPEVmeSingleValueElement el)
        { base.RemoveElement(el); }

        /// <summary>
        /// VMEグループからボーン要素配列を作成
        /// </summary>
        public IPEVmeSingleValueElement[] GetGroupMorphs()
        { return GetGroupElements().Cast<IPEVmeSingleValueElement>().ToArray(); }

        /// <summary>
        /// VMEグループからボーンを取得
        /// </summary>
        public IPEVmeSingleValueElement GetMorph(int boneIndex)
        { return (IPEVmeSingleValueElement)GroupList[boneIndex]; }
        #endregion
    }
}
