/*
 * Holds an animated camera made of three position tracks (eye position, look target, up vector)
 * and one single-value FOV track, all created against the same parent. Clear rebuilds the four
 * items and gives FOV a default of 45.0 at frame 0. Playback prepares the items at the start
 * frame, collects their event IDs, runs their events per frame and ID, and advances all four each
 * frame. The view is then read from each track's current translation value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SlimDX;

namespace PEPlugin.Vme
{
    /// <summary>
    /// VMEカメラアイテム
    /// </summary>
    public class PEVmeCamera : IPEVmeCamera
    {
        #region データ

        #region メンバ変数
        /// <summary>
        /// 親VMEへの参照
        /// </summary>
        public IPEVme m_parent;

        /// <summary>
        /// カメラ位置アイテム
        /// </summary>
        public IPEVmeCameraPosition m_pos;

        /// <summary>
        /// カメラ注視点アイテム
        /// </summary>
        public IPEVmeCameraPosition m_tgt;

        /// <summary>
        /// カメラ上アイテム
        /// </summary>
        public IPEVmeCameraPosition m_up;

        /// <summary>
        /// 視野角アイテム
        /// </summary>
        public IPEVmeSingleValueElement m_fov;
        #endregion

        #region プロパティ
        /// <summary>
        /// カメラ位置アイテム(IPE)
        /// </summary>
        public IPEVmeCameraPosition Position
        {
            get { return Pos; }
        }

        /// <summary>
        /// カメラ位置アイテム
        /// </summary>
        public IPEVmeCameraPosition Pos
        {
            get { return m_pos; }
            set { m_pos = value; }
        }

        /// <summary>
        /// カメラ注視店アイテム(IPE)
        /// </summary>
        public IPEVmeCameraPosition Target
        {
            get { return Tgt; }
        }

        /// <summary>
        /// カメラ注視点アイテム
        /// </summary>
        public IPEVmeCameraPosition Tgt
        {
            get { return m_tgt; }
            set { m_tgt = value; }
        }

        /// <summary>
        /// カメラ上アイテム
        /// </summary>
        public IPEVmeCameraPosition Up
        {
            get { return m_up; }
            set { m_up = value; }
        }

        /// <summary>
        /// 視野角アイテム
        /// </summary>
        public IPEVmeSingleValueElement FOV
        {
            get { return m_fov; }
            set { m_fov = value; }
        }

        /// <summary>
        /// カメラが有効かどうか
        /// </summary>
        public bool Enable
        {
            get
            {
                // The camera counts as enabled once position, target or up has at least one event,
                // or FOV has two or more. FOV's threshold of 1 sits alongside the default value
                // that Clear sets on it.
                if (Pos.EventCount <= 0 && Tgt.EventCount <= 0 && Up.EventCount <= 0 && FOV.EventCount <= 1)
                    return false;
                return true;
            }
        }
        #endregion
        #endregion

        #region 生成
        #region 初期化
        /// <summary>
        /// VMEカメラアイテムを初期化して生成する
        /// </summary>
        /// <param name="parent"></param>
        public PEVmeCamera(IPEVme parent)
        {
            // The parent is kept because Clear passes it to every item it creates.
            m_parent = parent;
            Clear();
        }
        #endregion
        #endregion

        #region 関数

        /// <summary>
        /// カメラのデフォルト状態のクリア
        /// </summary>
        public void Clear()
        {
            // Clear replaces all four items with new ones, so events held by the old items go with
            // them.
            Pos = new PEVmeCameraPosition(m_parent);
            Tgt = new PEVmeCameraPosition(m_parent);
            Up  = new PEVmeCameraPosition(m_parent);
            ((IPEVmeElement)Pos).Name = "CameraPosition";
            ((IPEVmeElement)Tgt).Name = "CameraTarget";
            ((IPEVmeElement)Up).Name = "CameraUp";
            FOV = new PEVmeSingleValueElement(m_parent);
            ((IPEVmeElement)FOV).Name = "FOV";
            // FOV starts with 45.0 set at frame 0 using the EqualTo operation type.
            FOV.V.Set(0, 45.0f, (PEVmeSingleValueOperatorOpType)OpType.EqualTo, 0);
        }

        /// <summary>
        /// 再生前の初期化
        /// </summary>
        /// <param name="begin">再生開始フレーム</param>
        /// <param name="end">再生終了フレーム</param>
        public void InitializeRun(int begin, int end)
        {
            // Nothing is prepared while the camera is disabled.
            if (Enable)
            {
                PEVmeCameraPosition pos = Pos as PEVmeCameraPosition;
                pos.InitializeFrame(begin);
                // Each item is initialized at begin and its state's StartFrame is set to begin.
                // The casts assume the concrete types that Clear creates.
                pos.CameraState.StartFrame = begin;

                PEVmeCameraPosition tgt = Tgt as PEVmeCameraPosition;
                tgt.InitializeFrame(begin);
                tgt.CameraState.StartFrame = begin;

                PEVmeCameraPosition up = Up as PEVmeCameraPosition;
                up.InitializeFrame(begin);
                up.CameraState.StartFrame = begin;

                PEVmeSingleValueElement fv = FOV as PEVmeSingleValueElement;
                fv.InitializeFrame(begin);
                fv.ValueState.StartFrame = begin;
            }
        }

        /// <summary>
        /// VMEで扱うIDの範囲を計算する
        /// </summary>
        public void CalcIDRange(List<int> idList, Dictionary<int, int> idTable)
        {
            // The IDs of all four items are merged into the caller's list and table. idTable
            // prevents duplicates, and its value 0 is only a marker; idList grows in the order new
            // keys are met. For example, position IDs {0, 2} plus FOV ID {0} add 0 and 2 once
            // each.
            if (Enable)
            {
                foreach (var id in (Pos as PEVmeCameraPosition).IDTable.Keys)
                {
                    if (!idTable.ContainsKey(id))
                    {
                        idTable.Add(id, 0);
                        idList.Add(id);
                    }
                }
                foreach (var id in (Tgt as PEVmeCameraPosition).IDTable.Keys)
                {
                    if (!idTable.ContainsKey(id))
                    {
                        idTable.Add(id, 0);
                        idList.Add(id);
                    }
                }
                foreach (var id in (Up as PEVmeCameraPosition).IDTable.Keys)
                {
                    if (!idTable.ContainsKey(id))
                    {
                        idTable.Add(id, 0);
                        idList.Add(id);
                    }
                }
                foreach (var id in (FOV as PEVmeSingleValueElement).IDTable.Keys)
                {
                    if (!idTable.ContainsKey(id))
                    {
                        idTable.Add(id, 0);
                        idList.Add(id);
                    }
                }
            }
        }

        /// <summary>
        /// 指定フレームと指定IDから1ステップ動かせる
        /// </summary>
        public void RunStep(int frame, int id = 0)
        {
            // An item runs only while both the camera and that item are enabled.
            if (Enable)
            {
                // カメラの各軸の移動だけは、ひとつのIDを使いまわす仕様の為
                // そのIDは持っていない場合は無視する
                if (Pos.Enable && (Pos as PEVmeCameraPosition).IDTable.ContainsKey(id)) Pos.RunEvent(frame, id);
                if (Tgt.Enable && (Tgt as PEVmeCameraPosition).IDTable.ContainsKey(id)) Tgt.RunEvent(frame, id);
                if (Up.Enable && (Up as PEVmeCameraPosition).IDTable.ContainsKey(id)) Up.RunEvent(frame, id);
                if (FOV.Enable && (FOV as PEVmeSingleValueElement).IDTable.ContainsKey(id)) FOV.RunEvent(frame, id);
            }
        }

        /// <summary>
        /// 1フレーム進める
        /// </summary>
        public void NextFrame()
        {
            ((PEVmeCameraPosition)Pos).NextFrame();
            ((PEVmeCameraPosition)Tgt).NextFrame();
            ((PEVmeCameraPosition)Up).NextFrame();
            ((PEVmeSingleValueElement)FOV).NextFrame();
        }
        #endregion

        #region IPEVmeCameraメソッドの実装
        /// <summary>
        /// カメラの位置味を取得する
        /// </summary>
        public Vector3 GetCameraPos()
        {
            return Pos.CS.T.PV;
        }

        /// <summary>
        /// カメラの注視点を取得する
        /// </summary>
        public Vector3 GetCameraTgt()
        {
            return Tgt.CS.T.PV;
        }

        /// <summary>
        /// カメラの上の向きを取得する
        /// </summary>
        public Vector3 GetCameraUp()
        {
            // Vector3 is a struct, so normalizing this local copy leaves the stored up value
            // unchanged.
            Vector3 up = Up.CS.T.PV;
            up.Normalize();
            return up;
        }

        /// <summary>
        /// ビュー変換行列を取得する
        /// </summary>
        public Matrix GetViewMatrix()
        {
            Vector3 up = Up.CS.T.PV;
            up.Normalize();
            // Builds a left-handed look-at view from the camera position toward the target, using
            // the normalized up vector.
            return Matrix.LookAtLH(Pos.CS.T.PV, Tgt.CS.T.PV, up);
        }
        #endregion
    }
}
