/*
 * Holds one keyframe list per bone and per morph of a PMX model, fills them from a VMD, and
 * applies them at a given frame to the model's bone transforms, morphs and material offsets.
 * Initialize must run first, because SetVmd looks up names in tables and key arrays sized from
 * that model. SetVmd clears the lists, seeds a frame-0 key in each, maps VMD entries by name with
 * scaled frame numbers, normalizes them and records the last frame. TransformBone and
 * TransformMorph are then called once per frame. When PreLoad is on, bone matrices come from a
 * table that the nested manager computes ahead of time.
 */
using System;
using System.Collections.Generic;

using PEPlugin;
using SlimDX;


namespace PMDEditor
{
	/// <summary>
	/// Base-class fields m_fps, m_baseFrameCount, m_lastFrame and m_existMotions are read and
	/// written here.
	/// </summary>
	public class VmdModelMotion : VmdMotionFrameBase
	{
		// メンバ
		public Pmx m_pmx;
		public TransformModel m_transModel;

		// ボーンモーションキー
		public VmdBoneKeyList[] BoneKeys;
		// モーフモーションキー
		public VmdSkinKeyList[] SkinKeys;

		// ボーンの名前テーブル
		public Dictionary<string, int> m_boneNameTable;
		// モーフの名前テーブル
		public Dictionary<string, int> m_skinNameTable;

		// モーフ
		public TransformMorphing m_morph;


		// 高速化用モーション プリロードマネージャ
		public MotionPreLoadManager m_preLoadManager;
		/// <summary>
		/// Read when SetVmd and TransformBone run, so a change takes effect on the next call to
		/// either.
		/// </summary>
		public bool PreLoad;



		// プロパティ
		public Pmx Pmx { get { return m_pmx; } }
		public TransformModel TransformModel { get { return m_transModel; } }
		// 表示ボーンモーフ
		public TransformMorphing Morph { get { return m_morph; } }



		public VmdModelMotion(Pmx pmd)
		{
			Initialize(pmd);
		}
		// 初期化
		public void Initialize(Pmx pmd)
		{
			m_pmx = pmd;
			// TransformBone writes m_transModel[i] with the BoneKeys index i, so both follow
			// BoneList order.
			m_transModel = new TransformModel(m_pmx);

			InitializeKeys();
			InitializeNameTable();

			// 表示ボーンモーフ
			m_morph = new TransformMorphing(m_pmx);

			// A new manager has FrameCount 0, which makes TransformBone build the table on first
			// use.
			m_preLoadManager = new MotionPreLoadManager();
		}

		// キー系初期化
		public void InitializeKeys()
		{
			// With no model, the key arrays keep their previous values.
			if (m_pmx == null) return;

			int boneNum = m_pmx.BoneList.Count;
			BoneKeys = new VmdBoneKeyList[boneNum];
			for (int i = 0; i < boneNum; i++)
			{
				BoneKeys[i] = new VmdBoneKeyList();
			}
			int skinNum = m_pmx.MorphList.Count;
			SkinKeys = new VmdSkinKeyList[skinNum];
			for (int i = 0; i < skinNum; i++)
			{
				SkinKeys[i] = new VmdSkinKeyList();
			}

			m_existMotions = false;
		}
		// 名前テーブル初期化
		public void InitializeNameTable()
		{
			if (m_pmx == null) return;

			m_boneNameTable = new Dictionary<string, int>();
			int boneNum = m_pmx.BoneList.Count;
			for (int i = 0; i < boneNum; i++)
			{
				string name = m_pmx.BoneList[i].Name;
				// With duplicate names the first index wins, so a later bone with the same name
				// never receives VMD keys.
				if (!m_boneNameTable.ContainsKey(name))
					m_boneNameTable.Add(name, i);
			}

			m_skinNameTable = new Dictionary<string, int>();
			int skinNum = m_pmx.MorphList.Count;
			for (int i = 0; i < skinNum; i++)
			{
				string name = m_pmx.MorphList[i].Name;
				if (!m_skinNameTable.ContainsKey(name))
					m_skinNameTable.Add(m_pmx.MorphList[i].Name, i);
			}
		}

		// キー情報クリア
		public void Clear()
		{
			InitializeKeys();
			m_preLoadManager.Clear();

			// An empty VMD leaves only the seeded frame-0 keys and sets the last frame to 0.
			SetVmd(new Vmd());
		}

		// Vmd登録
		public override void SetVmd(Vmd vmd)
		{
			m_existMotions = false;

			// Integer division: for example, m_fps 60 and m_baseFrameCount 30 give 2, so a VMD key
			// at frame 15 is stored at frame 30.
			int fpsScale = m_fps / m_baseFrameCount;

			// モーションキーセットクリア
			InitializeKeys();

			// 最初のキーは0フレーム目に
			int boneNum = BoneKeys.Length;
			// Each list starts with a key at frame 0. A VMD key at frame 0 later replaces it
			// through the FindFrameIndex check.
			for (int i = 0; i < boneNum; i++)
			{
				VmdBoneKey key = new VmdBoneKey();
				key.FrameIndex = 0;
				BoneKeys[i].Add(key);
			}
			int skinNum = SkinKeys.Length;
			for (int i = 0; i < skinNum; i++)
			{
				VmdSkinKey key = new VmdSkinKey();
				key.FrameIndex = 0;
				key.Value = 0.0f;
				SkinKeys[i].Add(key);
			}


			// Only keys whose names match this model count toward lastFrame. Entries with unknown
			// names are skipped entirely.
			int lastFrame = 0;
			boneNum = vmd.MotionList.Count;
			for (int i = 0; i < boneNum; i++)
			{
				VmdMotion m = vmd.MotionList[i];
				string name = m.Name;
				if (m_boneNameTable.ContainsKey(name))
				{
					int index = m_boneNameTable[name];
					VmdBoneKey key = VmdBoneKey.FromVmdMotion(m);
					key.FrameIndex *= fpsScale;

					VmdBoneKeyList keyList = BoneKeys[index];
					int findIndex = keyList.FindFrameIndex(key.FrameIndex);
					if (findIndex >= 0) keyList.RemoveAt(findIndex);		// 同フレーム番目のキーを上書き

					BoneKeys[index].Add(key);
					lastFrame = Math.Max(lastFrame, key.FrameIndex);
				}
			}
			// Set whenever the VMD has any bone entries, even if none of them matched a name.
			if (boneNum > 0) m_existMotions = true;

			skinNum = vmd.SkinList.Count;
			for (int i = 0; i < skinNum; i++)
			{
				VmdSkin s = vmd.SkinList[i];
				string name = s.Name;
				if (m_skinNameTable.ContainsKey(name))
				{
					int index = m_skinNameTable[name];
					VmdSkinKey key = VmdSkinKey.FromVmdSkin(s);
					key.FrameIndex *= fpsScale;

					VmdSkinKeyList keyList = SkinKeys[index];
					int findIndex = keyList.FindFrameIndex(key.FrameIndex);
					if (findIndex >= 0) keyList.RemoveAt(findIndex);		// 同フレーム番目のキーを上書き

					keyList.Add(key);
					lastFrame = Math.Max(lastFrame, key.FrameIndex);
				}
			}
			if (skinNum > 0) m_existMotions = true;

			// キー正規化
			boneNum = BoneKeys.Length; for (int i = 0; i < boneNum; i++) BoneKeys[i].Normalize();
			// Keys were appended in VMD order, so normalization runs once per list after every key
			// is in place.
			skinNum = SkinKeys.Length; for (int i = 0; i < skinNum; i++) SkinKeys[i].Normalize();

			m_lastFrame = lastFrame;

			// モーションの事前ロード
			if (PreLoad) m_preLoadManager.LoadMotionFrames(BoneKeys, SkinKeys, m_lastFrame);

			// Runs last, after keys and m_lastFrame are set.
			base.SetVmd(vmd);
		}

		// 自分の知らないキーが含まれているか？
		public bool ContainsOtherModelKeys(Vmd vmd)
		{
			// Returns true at the first bone or morph name missing from the tables. A VMD with no
			// entries gives false.
			bool ret = false;
			int boneNum = vmd.MotionList.Count;
			for (int i = 0; i < boneNum; i++) if (!m_boneNameTable.ContainsKey(vmd.MotionList[i].Name)) { ret = true; return ret; }
			int skinNum = vmd.SkinList.Count;
			for (int i = 0; i < skinNum; i++) if (!m_skinNameTable.ContainsKey(vmd.SkinList[i].Name)) { ret = true; break; }

			return ret;
		}




		// ボーン姿勢適用
        public void TransformBone(int frameIndex, Action physics = null)
		{
			int boneNum = BoneKeys.Length;

			// Matrices come from the table built by the last SetVmd made while PreLoad was on, or built here when none exists yet.
			if (PreLoad)
			{
				// FrameCount is 0 after Clear or before any load. Even lastFrame 0 yields one
				// frame, so the table is built only once.
				if (m_preLoadManager.FrameCount == 0) m_preLoadManager.LoadMotionFrames(BoneKeys, SkinKeys, m_lastFrame);
				// 事前ロードでの変換
				Matrix[] ms = m_preLoadManager.GetPoseMatrix(frameIndex);
				for (int i = 0; i < boneNum; i++)
				{
					// The table was built with BoneKeys.Length entries per frame, matching the
					// loop bound here.
					m_transModel[i].BoneMatrix = ms[i];
					m_transModel[i].ReParameter_FromBoneMatrix();
				}
			}
			else
			{
				// 通常の変換
				for (int i = 0; i < boneNum; i++)
				{
					VmdBoneKeyList keyList = BoneKeys[i];

					// キーフレーム補間
					Vector3 t;
					Quaternion q;

                        // Without preloading, the pose is interpolated from the key list on every
                        // call.
                        keyList.GetPose(frameIndex, out t, out q);
					m_transModel[i].SetTransform(ref t, ref q);
				}
			}

			// Bone morphs act on the keyframe pose before m_transModel.TransformBone applies it
			// with the optional physics callback.
			if (m_morph.IsTransformedBone)
			{
				// 表示ボーンモーフあり
				m_morph.UpdateBone(m_transModel.Transform);
			}

			// ボーン姿勢の適用
			m_transModel.TransformBone(physics);
		}

		// モーフ適用
		public void TransformMorph(int frameIndex)
		{
			int morphNum = SkinKeys.Length;
			// One weight per morph, in MorphList order, sampled at this frame from the key lists.
			float[] skinValue = new float[morphNum];
			for (int i = 0; i < morphNum; i++) skinValue[i] = SkinKeys[i].GetSkinValue(frameIndex);

			m_morph.Transform(skinValue);

			if (m_morph.IsTransformedMaterial)
			{
				// マテリアルモーフありの場合
				// ここで媒介変数へ転送
				int matnum = Math.Min(m_morph.MaterialMulOffset.Length, Pmx.MaterialList.Count);
				for (int i = 0; i < matnum; i++)
				{
					Pmx.MaterialList[i].OffsetMul = m_morph.MaterialMulOffset[i];
					Pmx.MaterialList[i].OffsetAdd = m_morph.MaterialAddOffset[i];
				}
			}
		}

		// 表情適応された頂点リストの再取得
		public List<PmxVertex> GetSkinTransformedVertex(List<PmxVertex> vertexList)
		{
			// UpdateVertex works on the list returned by PmdProc.CloneList, and that list is
			// returned instead of vertexList.
			List<PmxVertex> vlist_tmp = PmdProc.CloneList(vertexList);
			m_morph.UpdateVertex(vlist_tmp);
			return vlist_tmp;
		}




		// モーションプリロードマネージャ
		public class MotionPreLoadManager
		{
			// 1フレームの姿勢マトリックス配列
			public struct PoseOnFrame
			{
				public Matrix[] PoseMatrix;
				public PoseOnFrame(int boneCount)
				{
					// Identity stays in place for any bone beyond the key array's length.
					PoseMatrix = new Matrix[boneCount];
					for (int i = 0; i < boneCount; i++)
						PoseMatrix[i] = Matrix.Identity;
				}
				// 姿勢登録
				public void LoadPose(int index, VmdBoneKeyList[] boneKeys)
				{
					int num = Math.Min(PoseMatrix.Length, boneKeys.Length);
					for (int i = 0; i < num; i++)
					{
						VmdBoneKeyList keyList = boneKeys[i];

						Vector3 t;
						Quaternion q;

					    keyList.GetPose(index, out t, out q);
						// Rotation is multiplied before translation, so each bone rotates about
						// its own origin and then moves by t.
						PoseMatrix[i] = Matrix.RotationQuaternion(q) * Matrix.Translation(t);
					}
				}
			};
			public PoseOnFrame[] m_poseFrames;

			// 1フレームの表情値配列
			public struct ExpressionOnFrame
			{
				public float[] Value;
				public ExpressionOnFrame(int exCount) { Value = new float[exCount]; }
				// 表情値登録
				public void LoadValue(int index, VmdSkinKeyList[] exKeys)
				{
					int num = Math.Min(Value.Length, exKeys.Length);
					for (int i = 0; i < num; i++)
					{
						VmdSkinKeyList keyList = exKeys[i];
						Value[i] = keyList.GetSkinValue(index);
					}
				}
			};
			public ExpressionOnFrame[] m_exFrames;
						
			public int FrameCount { get; set; }
			public int BoneCount { get; set; }
			public int MorphCount { get; set; }



			public void Clear()
			{
				FrameCount = 0;
				BoneCount = 0;
				MorphCount = 0;
				m_poseFrames = new MotionPreLoadManager.PoseOnFrame[0];
				m_exFrames = new MotionPreLoadManager.ExpressionOnFrame[0];
			}
			// モーションをロード
			public void LoadMotionFrames(VmdBoneKeyList[] boneKeys, VmdSkinKeyList[] exKeys, int lastFrame)
			{
				// Covers frames 0 through lastFrame inclusive. For example, lastFrame 60 gives 61
				// entries, each holding one matrix per bone and one value per morph.
				int num = lastFrame + 1;
				m_poseFrames = new MotionPreLoadManager.PoseOnFrame[num];
				m_exFrames = new MotionPreLoadManager.ExpressionOnFrame[num];

				FrameCount = num;
				BoneCount = boneKeys.Length;
				MorphCount = exKeys.Length;
				for (int i = 0; i < num; i++)
				{
					m_poseFrames[i] = new MotionPreLoadManager.PoseOnFrame(BoneCount);
					m_poseFrames[i].LoadPose(i, boneKeys);
					m_exFrames[i] = new MotionPreLoadManager.ExpressionOnFrame(MorphCount);
					m_exFrames[i].LoadValue(i, exKeys);
				}
			}

			// プリロード済み：フレームフラグメント定義
			public Matrix[] GetPoseMatrix(int frameIndex)
			{
				if (frameIndex < 0) frameIndex = 0;
				// Out-of-range frames clamp to the ends: with FrameCount 61, frame 100 reads entry
				// 60 and frame -5 reads entry 0.
				if (FrameCount <= frameIndex) frameIndex = FrameCount - 1;
				return m_poseFrames[frameIndex].PoseMatrix;
			}

			/// <summary>
			/// Uses the same clamping as GetPoseMatrix, over the morph values stored by
			/// LoadMotionFrames.
			/// </summary>
			public float[] GetExpressionValue(int frameIndex)
			{
				if (frameIndex < 0) frameIndex = 0;
				if (FrameCount <= frameIndex) frameIndex = FrameCount - 1;
				return m_exFrames[frameIndex].Value;
			}
		}




	}
}
