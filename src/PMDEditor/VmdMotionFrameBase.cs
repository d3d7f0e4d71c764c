using System;
using System.Collections.Generic;

namespace PMDEditor
{
    /// <summary>
    /// Base of the motion players. Keys are read at m_baseFrameCount frames a second and played at
    /// m_fps, so a key's frame is scaled by m_fps / m_baseFrameCount (2) when a Vmd is set.
    /// </summary>
    public abstract class VmdMotionFrameBase
    {
        protected int m_fps = 60;
        protected int m_baseFrameCount = 30;

        // モーションキーの有無と最終フレーム (再生フレーム)
        protected bool m_existMotions;
        protected int m_lastFrame;

        public bool ExistMotions { get { return m_existMotions; } }
        public int LastFrame { get { return m_lastFrame; } }

        // Vmd登録
        public virtual void SetVmd(Vmd vmd) { }

        /// <summary>
        /// One track's keys made from a Vmd list: frames scaled to the play rate, the last key read
        /// for a frame kept, in frame order. Sets ExistMotions and LastFrame from them.
        /// </summary>
        protected VmdFrameKeyList<T> CreateKeys<S, T>(List<S> src, Func<S, T> toKey) where T : VmdFrameBase, new()
        {
            int fpsScale = m_fps / m_baseFrameCount;

            VmdFrameKeyList<T> keys = new VmdFrameKeyList<T>();
            int lastFrame = 0;
            for (int i = 0; i < src.Count; i++)
            {
                T key = toKey(src[i]);
                key.FrameIndex *= fpsScale;

                int findIndex = keys.FindFrameIndex(key.FrameIndex);
                if (findIndex >= 0) keys.RemoveAt(findIndex);		// 同フレーム番目のキーを上書き

                keys.Add(key);
                lastFrame = Math.Max(lastFrame, key.FrameIndex);
            }
            keys.Normalize();

            m_existMotions = keys.Count > 0;
            m_lastFrame = lastFrame;
            return keys;
        }
    }
}
