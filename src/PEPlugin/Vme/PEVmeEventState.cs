/*
 * Holds the playback state shared by VME event items: a start frame, the current frame, and a
 * reference to the owning VME object. The bone and single-value states extend it with their
 * animated values.
 */
using System;

namespace PEPlugin.Vme
{
    /// <summary>
    /// VMEイベント状態
    /// </summary>
    public class PEVmeEventState : IPEVmeEventState, ICloneable
    {
        #region データ

        #region メンバ変数
        /// <summary>
        /// 描画開始フレーム番号
        /// </summary>
        public int m_startFrame;
        
        /// <summary>
        /// 描画フレーム番号
        /// </summary>
        public int m_frame;

        /// <summary>
        /// 親VMEへの参照
        /// </summary>
        public IPEVmeObject m_extern;
        #endregion

        #region プロパティ
        /// <summary>
        /// 描画開始フレーム番号
        /// </summary>
        public int StartFrame
        {
            get { return m_startFrame; }
            set { m_startFrame = value; }
        }

        /// <summary>
        /// 描画フレーム番号
        /// </summary>
        public int Frame
        {
            get { return m_frame; }
            set { m_frame = value; }
        }

        /// <summary>
        /// 親VME参照
        /// </summary>
        public IPEVmeObject Extern
        {
            get { return m_extern; }
            set { m_extern = value; }
        }
        #endregion
        #endregion

        #region 関数

        #region ICloneable
        /// <summary>
        /// オブジェクトのコピーを作り出します
        /// </summary>
        object ICloneable.Clone()
        { return Clone(); }

        /// <summary>
        /// 自身のコピーを作り出します
        /// </summary>
        public PEVmeEventState Clone()
        {
            // Copies both frame numbers and shares the same Extern reference. Clone is not
            // virtual, so calling it through a PEVmeEventState reference builds a plain
            // PEVmeEventState.
            return new PEVmeEventState()
            {
                StartFrame = StartFrame,
                Frame = Frame,
                Extern = Extern
            };
        }
        #endregion
        #endregion
    }
}
