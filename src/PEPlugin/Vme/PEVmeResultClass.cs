/*
 * Holds baked per-frame results for bones, morphs, camera and light over an inclusive frame range
 * starting at StartFrame. Lookups turn an absolute frame into an array slot by subtracting
 * StartFrame and return null when the frame or index falls outside. The ToMotionVmd, ToCameraVmd
 * and ToLightVmd methods turn the stored frames into VMD keys, one per frame. The camera
 * conversion also unwraps its angles and can thin out alternate keys. Preview passes this result
 * and a frame range to the shared view connector for playback.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PEPlugin.SDX;
using PEPlugin.Pmd;
using PEPlugin.Vmd;

namespace PEPlugin.Vme
{
	// IPEVmeResult - ベイク結果クラス
	public class PEVmeResultClass : IPEVmeResult
	{
		/// <summary>
		/// Indexed as [bone][frame - StartFrame], with FrameCount slots per bone. It is null when
		/// no bone names were given, and R_Morph follows the same layout.
		/// </summary>
		public PEVmeBoneResult[][] R_Bone;
		public PEVmeMorphResult[][] R_Morph;

		public PEVmeCameraResult[] R_Camera;
		public PEVmeLightResult[] R_Light;

		public bool EnableBone { get { return R_Bone != null; } }
		public bool EnableMorph { get { return R_Morph != null; } }
		public bool EnableCamera { get { return R_Camera != null; } }
		public bool EnableLight { get { return R_Light != null; } }

		public int BoneCount
		{
			get
			{
				// -1 means no bone names were stored, because the constructor leaves them null for
				// a null or empty array.
				int retVal = -1;

				if (_boneNames != null)
				{
					retVal = _boneNames.Length;
				}

				return retVal;
			}
		}
		public int MorphCount
		{
			get
			{
				int retVal = -1;

				if (_morphNames != null)
				{
					retVal = _morphNames.Length;
				}

				return retVal;
			}
		}

		private string[] _boneNames;
		private string[] _morphNames;

		public string[] BoneNames { get { return _boneNames; } set { _boneNames = value; } }
		public string[] MorphNames { get { return _morphNames; } set { _morphNames = value; } }

		public int ResultIndex(int frame) // frame - StartFrame
		{
			// No bounds check is done here; with StartFrame 10, frame 12 maps to slot 2 and frame
			// 5 gives -3.
			return frame - StartFrame;
		}
		public string[] GetBoneNames()
		{
			if (BoneNames == null) return null;
			// Returns a new copy, whereas the BoneNames property hands out the stored array
			// itself.
			string[] retVal = new string[BoneNames.Length];
			if (retVal.Length > 0)
			{
				Array.Copy(BoneNames, retVal, retVal.Length);
			}
			return retVal;
		}
		public string[] GetMorphNames()
		{
			if (MorphNames == null) return null;
			string[] retVal = new string[MorphNames.Length];
			if (retVal.Length > 0)
			{
				Array.Copy(MorphNames, retVal, retVal.Length);
			}
			return retVal;
		}

		// コンストラクタ
		public PEVmeResultClass(int begin, int end, string[] boneNames = null, string[] morphNames = null, bool camera = true, bool light = true)
		{
			StartFrame = begin;
			// The range is inclusive, so begin 10 and end 19 give 10 slots.
			FrameCount = (end - begin) + 1;

			if (boneNames != null && boneNames.Length > 0)
			{
				int length = boneNames.Length;
				R_Bone = new PEVmeBoneResult[length][];
				for (int i = 0; i < length; i++) R_Bone[i] = new PEVmeBoneResult[FrameCount];
				BoneNames = new string[length];
				for (int i = 0; i < length; i++) BoneNames[i] = boneNames[i];
			}
			else
			{
				R_Bone = null;
				BoneNames = null;
			}

			if (morphNames != null && morphNames.Length > 0)
			{
				int length = morphNames.Length;
				R_Morph = new PEVmeMorphResult[length][];
				for (int i = 0; i < length; i++) R_Morph[i] = new PEVmeMorphResult[FrameCount];
				MorphNames = new string[length];
				for (int i = 0; i < length; i++) MorphNames[i] = morphNames[i];
			}
			else
			{
				R_Morph = null;
				MorphNames = null;
			}

			if (camera) R_Camera = new PEVmeCameraResult[FrameCount];
			else R_Camera = null;

			if (light) R_Light = new PEVmeLightResult[FrameCount];
			else R_Light = null;
		}

		// IPEVmeResult

		// 開始フレーム番号
		private int _startFrame;
		public int StartFrame { get { return _startFrame; } set { _startFrame = value; } }
		
		// フレーム数
		private int _frameCount;
		public int FrameCount { get { return _frameCount; } set { _frameCount = value; } }

		
		// ベイク済みのボーン姿勢データを返す
		public IPEVmeBoneResult GetBoneResult(int frame, int boneIndex)
		{
			return Bone(frame, boneIndex);
		}
		public IPEVmeBoneResult Bone(int frame, int boneIndex)
		{
			if (R_Bone == null) return null;
			if (boneIndex < 0 || R_Bone.Length <= boneIndex) return null;
			// A null array, a bad index, or a frame outside StartFrame..StartFrame+FrameCount-1
			// all yield null rather than an exception.
			int rframe = frame - StartFrame;
			if (rframe < 0 || R_Bone[boneIndex].Length <= rframe) return null;
			return R_Bone[boneIndex][rframe];
		}
		
		// ベイク済みのモーフ姿勢データを返す
		public IPEVmeMorphResult GetMorphResult(int frame, int morphIndex)
		{
			return Morph(frame, morphIndex);
		}
		public IPEVmeMorphResult Morph(int frame, int morphIndex)
		{
			if (R_Morph == null) return null;
			if (morphIndex < 0 || R_Morph.Length <= morphIndex) return null;
			int rframe = frame - StartFrame;
			if (rframe < 0 || R_Morph[morphIndex].Length <= rframe) return null;
			return R_Morph[morphIndex][rframe];
		}

		// ベイク済みのカメラ姿勢データを返す
		public IPEVmeCameraResult GetCameraResult(int frame)
		{
			return Camera(frame);
		}
		public IPEVmeCameraResult Camera(int frame)
		{
			if (R_Camera == null) return null;
			int rframe = frame - StartFrame;
			if (rframe < 0 || R_Camera.Length <= rframe) return null;
			return R_Camera[rframe];
		}

		// ベイク済みのライト姿勢データを返す
		public IPEVmeLightResult GetLightResult(int frame)
		{
			return Light(frame);
		}
		public IPEVmeLightResult Light(int frame)
		{
			if (R_Light == null) return null;
			int rframe = frame - StartFrame;
			if (rframe < 0 || R_Light.Length <= rframe) return null;
			return R_Light[rframe];
		}

		public Vmd.IPEVmd ToMotionVmd(bool preSkip = false)
		{
			PEVmdClass vmd = new PEVmdClass();

			if (BoneNames != null && R_Bone != null)
			{
				vmd.SetBoneNames(BoneNames);
				// Each stored slot becomes one key at StartFrame + j, and BoneIndex is the bone's
				// position in BoneNames.
				int frame = StartFrame;
				for (int i = 0; i < R_Bone.Length; i++)
				{
					if (R_Bone[i] != null)
					{
						for (int j = 0; j < R_Bone[i].Length; j++)
						{
							PEVmdBoneKey key = new PEVmdBoneKey();
							key.BoneIndex = i;
							key.FrameIndex = frame + j;
							key.Translation = new V3(R_Bone[i][j].T);
							key.Rotation = new Q(R_Bone[i][j].R);
							vmd.Bone.Add(key);
						}
					}
				}
			}

			if (MorphNames != null && R_Morph != null)
			{
				vmd.SetMorphNames(MorphNames);
				int frame = StartFrame;
				for (int i = 0; i < R_Morph.Length; i++)
				{
					if (R_Morph[i] != null)
					{
						for (int j = 0; j < R_Morph[i].Length; j++)
						{
							PEVmdMorphKey key = new PEVmdMorphKey();
							key.MorphIndex = i;
							key.FrameIndex = frame + j;
							key.Value = R_Morph[i][j].V;
							vmd.Morph.Add(key);
						}
					}
				}
			}

			// Leading blank keys are trimmed only after all keys have been built.
			if (preSkip) vmd.TrimStartBlankKeys();
			return vmd;
		}
		public Vmd.IPEVmd ToCameraVmd(bool preSkip = false, bool margin = false)
		{
			if (R_Camera == null) return null;
			PEVmdClass vmd = new PEVmdClass();
			vmd.SetModelNameForCameraLight();
			int length = Math.Min(FrameCount, R_Camera.Length);
			int frame = StartFrame;
			for (int i = 0; i < length; i++)
			{
				PEVmdCameraKey key = new PEVmdCameraKey();
				key.FrameIndex = frame + i;
				// FOV is truncated to an int. The key stores the target as its position and the
				// negated eye-to-target length as its distance. The angle is the negated Euler
				// form of the orientation built from the view direction and the up vector, against
				// Z forward and Y up.
				key.FOV = (int)R_Camera[i].FOV;
				key.IsPers = true;
				SlimDX.Vector3 pos = R_Camera[i].Pos;
				SlimDX.Vector3 tgt = R_Camera[i].Tgt;
				SlimDX.Vector3 dir = tgt - pos;
				dir.Normalize();
				Q rotate = Q.Dir(dir, R_Camera[i].Up, SlimDX.Vector3.UnitZ, SlimDX.Vector3.UnitY);
				V3 angle = rotate.ToRad();
				angle = (V3)((-1f) * angle.ToVector3());
				key.Position = new V3(tgt);
				key.Angle = angle;
				key.Distance = -SlimDX.Vector3.Distance(pos, tgt);
				vmd.Camera.Add(key);
			}

			// The angles are unwrapped across every frame before the margin step drops any key, so
			// each step is measured between adjacent frames.
			NormalizeCameraRotate(vmd);

			// マージン：多重キーフレームの検索
			if (margin)
			{
				var removeAt = new List<int>(vmd.Camera.Count);

				// Because the frames are consecutive, this keeps the even slots and drops the odd
				// ones, and the loop never visits the last key. For frames 0..4 this keeps 0, 2
				// and 4.
				int lastFrame = -2;
				for (int i = 0; i < length - 1; i++)
				{
					int frameIndex = vmd.Camera[i].FrameIndex;
					if (frameIndex == lastFrame + 1)
					{
						removeAt.Add(i);
						lastFrame = -2;
					}
					else
					{
						lastFrame = frameIndex;
					}
				}

				// Removes from the back so the earlier stored indices stay valid.
				for (int i = removeAt.Count - 1; i >= 0; i--) vmd.Camera.RemoveAt(removeAt[i]);
			}

			if (preSkip) vmd.TrimStartBlankKeys();
			return vmd;
		}
		public static void NormalizeCameraRotate(IPEVmd vmd)
		{
			if (vmd.Camera.Count <= 0) return;
			
			int len = vmd.Camera.Count;
			V3[] rotNorm = new V3[len];

			rotNorm[0] = new V3(vmd.Camera[0].Angle);

			for (int i = 1; i < len; i++)
			{
				// 今回の角度と前回の角度を取得
				SlimDX.Vector3 curr = new V3(vmd.Camera[i].Angle).ToVector3();
				SlimDX.Vector3 prev = new V3(vmd.Camera[i - 1].Angle).ToVector3();

				// Each axis step is wrapped into about ±π by one 2π shift. For example, prev 3.0
				// and curr -3.0 give -6.0, which shifts to about 0.283, so the angle becomes about
				// 3.283 instead of jumping to -3.0.
				float dx, dy, dz;
				dx = curr.X - prev.X;
				if (dx < -(float)Math.PI) dx += (float)(2.0 * Math.PI);
				else if (dx > (float)Math.PI) dx -= (float)(2.0 * Math.PI);

				dy = curr.Y - prev.Y;
				if (dy < -(float)Math.PI) dy += (float)(2.0 * Math.PI);
				else if (dy > (float)Math.PI) dy -= (float)(2.0 * Math.PI);

				dz = curr.Z - prev.Z;
				if (dz < -(float)Math.PI) dz += (float)(2.0 * Math.PI);
				else if (dz > (float)Math.PI) dz -= (float)(2.0 * Math.PI);

				rotNorm[i] = new V3(dx, dy, dz); // 1フレーム間の回転量
			}

			// 再計算した角度をキーフレームへ反映させる
			vmd.Camera[0].Angle = new V3(rotNorm[0]);
			// Rebuilds each angle as the previous rebuilt angle plus the wrapped step, starting
			// from the unchanged first key. The steps were all taken from the original angles in
			// the first loop, before any write.
			for (int i = 1; i < len; i++)
			{
				vmd.Camera[i].Angle = (new V3(vmd.Camera[i - 1].Angle) + rotNorm[i]);
			}
		}
		public Vmd.IPEVmd ToLightVmd(bool preSkip = false)
		{
			if (R_Light == null) return null;
			PEVmdClass vmd = new PEVmdClass();
			vmd.SetModelNameForCameraLight();
			int frame = StartFrame;
			int length = Math.Min(FrameCount, R_Light.Length);
			for (int i = 0; i < length; i++)
			{
				PEVmdLightKey key = new PEVmdLightKey();
				key.FrameIndex = frame + i;
				key.Color = new V3(R_Light[i].C);
				key.Direction = new V3(R_Light[i].D);
				vmd.Light.Add(key);
			}
			if (preSkip) vmd.TrimStartBlankKeys();
			return vmd;
		}

		// モジュールインターフェースのプレビュー再生
		public bool Preview(IPEPmd pmd, PEVmePreviewOption option = null)
		{
			if (PEVme.ViewConnector == null || pmd == null) return false;

			if (option == null)
			{
				// With no option the whole result plays, from 0 to FrameCount - 1.
				option = new PEVmePreviewOption(0, FrameCount - 1, false);
			}

			int frameBegin = 0;
			// A non-positive BeginFrame becomes 0 and a non-positive EndFrame becomes FrameCount -
			// 1. Only these values, not the option's own, set the range passed on.
			if (option.BeginFrame > 0) frameBegin = option.BeginFrame;

			int frameEnd = 0;
			if (option.EndFrame > 0) frameEnd = option.EndFrame;
			else frameEnd = this.FrameCount - 1;

			Preview(pmd, this, frameBegin, frameEnd, option);
			return true;
		}
		public static void Preview(IPEPmd pmd, IPEVmeResult result, int begin, int end, PEVmePreviewOption option)
		{
			if (PEVme.ViewConnector == null) return;

			// Forces a collection before the view is booted and the range and bone display are set
			// ahead of playback.
			GC.Collect();
			PEVme.ViewConnector.BootupVmdView(pmd, null);

			PEVme.ViewConnector.SetVmeEvent(result, begin, end);
			PEVme.ViewConnector.ShowBoneVmdView = option.ShowBone;
			PEVme.ViewConnector.PlayVmdView();
		}
	}
}
