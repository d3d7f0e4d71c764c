/*
 * Collects the keys of selected bones from a VMD motion into per-bone key lists, and converts
 * those lists to and from dense per-frame pose arrays. CreateVmdBonePoseState does the bulk
 * extraction in one pass over vmd.Bone, and FromVmd and the two-argument constructor reuse it for
 * a single bone. ToPoseArray and ToBoneKeyArray sample GetPose once per frame, from 0 to
 * GetLastFrame, so the output length follows the highest key frame. Every method works on the one
 * BoneKeyList, which Clear or a constructor sets before use.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PEPlugin.Vmd
{
    /// <summary>ボーンポーズの状態オブジェクト。</summary>
    public class PEVmdBonePoseState : IPEVmdBonePoseState
    {
        #region IPEVmdBonePoseState メンバ

        /// <summary>ボーンポーズの状態オブジェクトを構築し返します。</summary>
        public static IPEVmdBonePoseState[] CreateVmdBonePoseState(IPEVmd vmd, params int[] boneIndices)
        {
            // An empty index list returns null rather than an empty array.
            int boneCount = boneIndices.Length;
            if (boneCount <= 0) return null;
            // Maps each bone index to its slot in the result; for example, boneIndices {5, 9}
            // gives {5→0, 9→1}, so keys of bone 9 land in bps[1]. A repeated bone index makes
            // Dictionary.Add throw.
            Dictionary<int, int> dic = new Dictionary<int, int>(boneCount);
            // 構築
            int i;
            for (i = 0; i < boneCount; ++i) dic.Add(boneIndices[i], i);
            IPEVmdBonePoseState[] bps = new IPEVmdBonePoseState[boneCount];
            for (i = 0; i < boneCount; ++i) bps[i] = new PEVmdBonePoseState();
            for (int vkIndex = 0; vkIndex < vmd.Bone.Count; ++vkIndex)
            {
                IPEVmdBoneKey bk = vmd.Bone[vkIndex];
                if (dic.ContainsKey(bk.BoneIndex))
                {
                    var bps_i = ((PEVmdBonePoseState)bps[dic[bk.BoneIndex]]);
                    var bkList_i = bps_i.BoneKeyList;
                    // A key already stored at the same frame is removed first, so when the motion
                    // holds two keys for one bone and frame, the later one in vmd.Bone is kept.
                    int findIndex = bkList_i.FindFrameIndex(bk.FrameIndex);
                    if (findIndex >= 0) bkList_i.RemoveAt(findIndex);
                    var vbk = new PMDEditor.VmdBoneKey()
                    {
                        FrameIndex = bk.FrameIndex,
                        Position = new SDX.V3(bk.Translation),
                        Rotate = new SDX.Q(bk.Rotation),
                    };
                    bkList_i.Add(vbk);
                }
            }
            // 正規化
            for (int i_ = 0; i_ < bps.Length; ++i_) ((PEVmdBonePoseState)bps[i_]).BoneKeyList.Normalize();
            return bps;
        }

        /// <summary>VMDから指定ボーンのボーンポーズを初期化する。</summary>
        public void FromVmd(IPEVmd vmd, int boneIndex)
        {
            // Asks for one bone, so the returned array holds one entry; the list built in that
            // temporary state becomes this object's list, replacing any earlier one.
            IPEVmdBonePoseState[] bps = CreateVmdBonePoseState(vmd, boneIndex);
            if (bps != null && bps.Length > 0) this.BoneKeyList = ((PEVmdBonePoseState)bps[0]).BoneKeyList;
        }

        /// <summary>ポーズ配列からボーンポーズを初期化する。</summary>
        public void FromPoseArray(PEVmdBonePose[] arr)
        {
            // The array position becomes the frame number: arr[0] is frame 0 and arr[3] is frame
            // 3; an empty array leaves an empty list.
            this.Clear();
            for (int i = 0; i < arr.Length; ++i)
                this.BoneKeyList.Add(new PMDEditor.VmdBoneKey()
                {
                    FrameIndex = i,
                    Position = arr[i].T,
                    Rotate = arr[i].R,
                });
            this.BoneKeyList.Normalize();
        }

        /// <summary>ボーンポーズをポーズ配列として出力します。</summary>
        public PEVmdBonePose[] ToPoseArray()
        {
            // With keys at frames 0 and 10 this gives 11 poses; an empty list gives -1 + 1 = 0 and
            // so an empty array.
            int frameCount = this.GetLastFrame() + 1;
            var arr = new PEVmdBonePose[frameCount];
            for (int i = 0; i < frameCount; ++i) arr[i] = this.GetPose(i);
            return arr;
        }

        public IPEVmdBoneKey[] ToBoneKeyArray(int boneIndex, int startOffset = 0)
        {
            // startOffset shifts only the written frame numbers: with startOffset 100 and keys up
            // to frame 10, the 11 keys run from frame 100 to 110, all tagged with boneIndex.
            int frameCount = this.GetLastFrame() + 1;
            var arr = new IPEVmdBoneKey[frameCount];
            for (int i = 0; i < frameCount; ++i)
            {
                var pose = this.GetPose(i);
                arr[i] = new PEVmdBoneKey()
                {
                    BoneIndex = boneIndex,
                    FrameIndex = startOffset + i,
                    Translation = new SDX.V3(pose.T),
                    Rotation = new SDX.Q(pose.R),
                };
            }
            return arr;
        }
        #endregion

        #region アクセッサ
        /// <summary>データを初期化する。</summary>
        public void Clear()
        {
            this.BoneKeyList = new PMDEditor.VmdBoneKeyList();
        }

        /// <summary>最後のフレーム番号を取得する。</summary>
        public int GetLastFrame()
        {
            // Starts at -1 so an empty list reports -1, which callers turn into a frame count of
            // 0; the full scan means the result does not depend on the list's order.
            int lastFrame = -1;
            for (int i = 0; i < this.BoneKeyList.Count; ++i)
            {
                lastFrame = Math.Max(lastFrame, this.BoneKeyList[i].FrameIndex);
            }
            return lastFrame;
        }

        /// <summary>ポーズを取得する。</summary>
        public PEVmdBonePose GetPose(int frame)
        {
            PEVmdBonePose p = new PEVmdBonePose();
            // Translation and rotation of the new pose are filled by the key list's own GetPose
            // for that frame.
            this.BoneKeyList.GetPose(frame, out p.T, out p.R);
            return p;
        }
        #endregion

        #region IPEBonePoseState メンバ

        /// <summary>
        /// Both this field and the BoneKeyList property lead to the same list, so a change through
        /// either is seen by every method here.
        /// </summary>
        public PMDEditor.VmdBoneKeyList m_boneKeyList;

        /// <summary>ボーンキーリスト。</summary>
        public PMDEditor.VmdBoneKeyList BoneKeyList
        {
            get { return this.m_boneKeyList; }
            set { this.m_boneKeyList = value; }
        }

        #endregion

        // コンストラクタ
        public PEVmdBonePoseState()
        {
            // Starts with an empty list, so GetLastFrame and GetPose work before any data is
            // loaded.
            this.BoneKeyList = new PMDEditor.VmdBoneKeyList();
        }

        /// <summary>VMDから指定ボーンのボーンポーズを初期化。</summary>
        public PEVmdBonePoseState(IPEVmd vmd, int boneIndex) { this.FromVmd(vmd, boneIndex); }
    }
}
