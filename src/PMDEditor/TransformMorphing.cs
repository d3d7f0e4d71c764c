/*
 * Sums a PMX model's weighted morph values into per-target offset caches and then applies them.
 * SetPMX builds the vertex and UV caches with their index tables, plus bone and material arrays
 * sized to the model. Transform clears every cache and sends each morph to the handler for its
 * kind; group morphs pass their member morphs on at val * Ratio. UpdateVertex then adds the cached
 * offsets to a vertex list, and UpdateBone copies the bone offsets into TransformBoneData morph
 * fields. Offsets add up, so several morphs on one target combine, and rotations combine by
 * quaternion product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using SlimDX;
using PEPlugin;
using PEPlugin.Pmx;
using PEPlugin.Vmd;
using PEPlugin.Pmd;

namespace PMDEditor
{
    /// <summary>
    /// リアルタイムモーフィング用
    /// </summary>
    /// <remarks>
    /// PMXデータ内のモーフ設定を基に、
    /// モーフィング後の頂点/UVオフセットをキャッシュする
    /// </remarks>
	public class TransformMorphing
	{
		public Pmx sa; // PMXデータ
		public VertexOffsetData[] sb; // 頂点オフセットデータ
		public int[] sc; // 頂点から頂点オフセットへのインデックス変換テーブル
		public UVOffsetData[] sd; // UVオフセットデータ
		public int[] se; // UVから頂点オフセットへのインデックス変換テーブル
		public int sf; // 有効なUV要素数
		public int sg; // 有効なUVA要素数
		public Vector3[] sh; // ボーン平行移動オフセットデータ
		public Quaternion[] sj; // ボーン回転オフセットデータ
		public bool sk; // ボーン列変形フラグ
		public PmxMaterialMorph.MorphData[] sl; // 材質Mulオフセットデータ
		public PmxMaterialMorph.MorphData[] sm; // 材質Addオフセットデータ
		public bool sn; // 材質列変更フラグ

		public Pmx Pmx { get { return sa; } set { sa = value; } } // PMXデータ
		public VertexOffsetData[] VertexOffset { get { return sb; } set { sb = value; } } // 頂点オフセットデータ
		public int[] VertexToOffsetTable { get { return sc; } set { sc = value; } } // 頂点から頂点オフセットへのインデックス変換テーブル
		public UVOffsetData[] UVOffset { get { return sd; } set { sd = value; } } // UVオフセットデータ
		public int[] UVToOffsetTable { get { return se; } set { se = value; } } // UVから頂点オフセットへのインデックス変換テーブル
		public int UVCount { get { return sf; } set { sf = value; } } // 有効なUV要素数
		public int UVACount { get { return sg; } set { sg = value; } } // 有効なUVA要素数

        public Vector3[] TranslateOffset { get { return sh; } set { sh = value; } } // ボーン平行移動オフセットデータ
        public Quaternion[] RotateOffset { get { return sj; } set { sj = value; } } // ボーン回転オフセットデータ
        public bool IsTransformedBone { get { return sk; } set { sk = value; } } // ボーン列変形フラグ

        public PmxMaterialMorph.MorphData[] MaterialMulOffset { get { return sl; } set { sl = value; } } // 材質Mulオフセットデータ
        public PmxMaterialMorph.MorphData[] MaterialAddOffset { get { return sm; } set { sm = value; } } // 材質Addオフセットデータ
        public bool IsTransformedMaterial { get { return sn; } set { sn = value; } } // 材質列変更フラグ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pmx"></param>
		public TransformMorphing( Pmx pmx )
		{
            // When locked, SetPMX is skipped and Pmx stays null; Transform then returns at once.
            if (PMDEditorLibClass.IsLocked()) return;

            this.SetPMX(pmx);
		}

        /// <summary>
        /// データ更新
        /// </summary>
        public void SetPMX( Pmx pmx )
        {
            // 一回リセット
            this.Pmx = null;

            // 再設定
            this.Pmx = pmx;
            // Both caches depend on the model's morphs, so they are rebuilt each time the model is
            // set.
            this.CreateVertexOffset(pmx); // 頂点オフセットを計算し、格納
            this.CreateUVOffset(pmx); // UV,UVAのオフセットを計算し、格納

            // New arrays are zero-filled, so a RotateOffset entry is not an identity quaternion
            // until Clear sets W to 1; Transform calls Clear first.
            this.TranslateOffset = new Vector3[pmx.BoneList.Count]; // 平行移動
            this.RotateOffset = new Quaternion[pmx.BoneList.Count];  // クォータニオン回転

            // Clear later resets these entries by their op type.
            this.MaterialMulOffset = 
                new PmxMaterialMorph.MorphData[pmx.MaterialList.Count]; // Mul
            this.MaterialAddOffset = 
                new PmxMaterialMorph.MorphData[pmx.MaterialList.Count]; // Add
        }

        /// <summary>
        /// 頂点モーフィングオフセットを計算し、内部データに格納
        /// </summary>
        /// <param name="pmx">PMXデータ</param>
        public void CreateVertexOffset( Pmx pmx )
        {
            this.VertexOffset = VertexOffsetData.CreateVertexOffsets(pmx);
            // Maps a vertex index to its slot in VertexOffset; handlers skip negative entries,
            // which mark vertices without a slot.
            this.VertexToOffsetTable = VertexOffsetData.CreateIndexConvertTable(pmx, this.VertexOffset);

        }

        /// <summary>
        /// UV,UVAモーフィングオフセット関係を計算し、内部データに格納
        /// </summary>
        public void CreateUVOffset( Pmx pmx )
        {
            int uv, uva;
            // The UV and UVA counts come back through out parameters; UpdateVertex skips the UV or
            // UVA pass when its count is zero.
            this.UVOffset = UVOffsetData.CreateUVOffsets(pmx, out uv, out uva);
            this.UVCount = uv;
            this.UVACount = uva;
            this.UVToOffsetTable = UVOffsetData.CreateIndexConvertTable(pmx, this.UVOffset);
        }

        /// <summary>
        /// 各オフセットデータ消去
        /// </summary>
        public void Clear()
        {
            // まず各オフセットデータを空に
            for( int i=0; i<VertexOffset.Length; i++ )
            {
                // Every UpdateOffset_ handler adds to the caches instead of overwriting them, so
                // they must be cleared before each pass.
                VertexOffset[i].OffsetClear();
            }

            for( int i=0; i<UVOffset.Length; i++ )
            {
                UVOffset[i].OffsetClear();
            }

            // One loop serves both bone arrays, which SetPMX sizes to the same bone count.
            for( int i=0; i<TranslateOffset.Length; i++ )
            {
                TranslateOffset[i].X = 0.0f;
                TranslateOffset[i].Y = 0.0f;
                TranslateOffset[i].Z = 0.0f;

                RotateOffset[i].X = 0.0f;
                RotateOffset[i].Y = 0.0f;
                RotateOffset[i].Z = 0.0f;
                // W = 1 makes the identity rotation, the neutral start for the products in
                // UpdateOffset_Bone.
                RotateOffset[i].W = 1.0f;
            }
            IsTransformedBone = false;

            for (int i = 0; i < MaterialMulOffset.Length; i++)
            {
                MaterialMulOffset[i].Clear( PmxMaterialMorph.OpType.Mul );
            }
            for (int i = 0; i < MaterialAddOffset.Length; i++)
            {
                MaterialAddOffset[i].Clear( PmxMaterialMorph.OpType.Add );
            }
            IsTransformedMaterial = false;
        }
		
		/// <summary>
        /// val値を基にオフセットを計算し、配列にキャッシュする
        /// </summary>
        public void UpdateOffset_Vertex(PmxMorph morph, float val)
        {
			// val 0 で変化なし
			if( val == 0.0f )
			{
				// A zero weight adds nothing.
				return;
			}
	        

			// val 1 ならば等倍するだけ
			if( val == 1.0f )
			{
				// An exact weight of 1 adds the raw offset and skips the multiply.
				for( int i=0; i<morph.OffsetList.Count; i++ )
				{
					PmxVertexMorph vm = morph.OffsetList[i] as PmxVertexMorph;
					if( vm != null )
					{
						int id = vm.Index;
						// Vertices without a cache slot are skipped.
						if( VertexToOffsetTable[id] >= 0 )
						{
							VertexOffset[VertexToOffsetTable[id]].Offset += vm.Offset;
						}
					}
				}
				return;
			}


			// それ以外は・・・
			for( int i=0; i<morph.OffsetList.Count; i++ )
			{
				PmxVertexMorph vm = morph.OffsetList[i] as PmxVertexMorph;
				if( vm != null )
				{
					int id = vm.Index;
					if( VertexToOffsetTable[id] >= 0 )
					{
						// Linear scaling: val 0.25 on an offset of (0,4,0) adds (0,1,0); weights
						// below 0 or above 1 scale the same way.
						VertexOffset[VertexToOffsetTable[id]].Offset += (val * vm.Offset);
					}
				}
			}
        }
        /// <summary>
        /// Weights work as in UpdateOffset_Vertex, but the morph's Kind picks the channel that
        /// receives the offset, UV or UVA1 to UVA4; other kinds are ignored.
        /// </summary>
        public void UpdateOffset_UV(PmxMorph morph, float val)
        {
			// val 0 で変化なし
			if( val == 0.0f )
			{
				return;
			}


			// val 1 ならば等倍するだけ
			if( val == 1.0f )
			{
				for( int i=0; i<morph.OffsetList.Count; i++ )
				{
					PmxUVMorph uvm = morph.OffsetList[i] as PmxUVMorph;
					if( uvm != null )
					{
						int id = uvm.Index;
						if( UVToOffsetTable[id] >= 0 )
						{
							switch( morph.Kind )
							{
								case PmxMorph.OffsetKind.UV:
									UVOffset[UVToOffsetTable[id]].UV += uvm.Offset;
									break;

								case PmxMorph.OffsetKind.UVA1:
									UVOffset[UVToOffsetTable[id]].UVA1 += uvm.Offset;
									break;

								case PmxMorph.OffsetKind.UVA2:
									UVOffset[UVToOffsetTable[id]].UVA2 += uvm.Offset;
									break;

								case PmxMorph.OffsetKind.UVA3:
									UVOffset[UVToOffsetTable[id]].UVA3 += uvm.Offset;
									break;

								case PmxMorph.OffsetKind.UVA4:
									UVOffset[UVToOffsetTable[id]].UVA4 += uvm.Offset;
									break;
							}
						}
					}
				}
				return;
			}

			
			// それ以外は・・・
			for( int i=0; i<morph.OffsetList.Count; i++ )
			{
				PmxUVMorph uvm = morph.OffsetList[i] as PmxUVMorph;
				if( uvm != null )
				{
					int id = uvm.Index;
					if( UVToOffsetTable[id] >= 0 )
					{
						switch( morph.Kind )
						{
							case PmxMorph.OffsetKind.UV:
								UVOffset[UVToOffsetTable[id]].UV += (val * uvm.Offset);
								break;

							case PmxMorph.OffsetKind.UVA1:
								UVOffset[UVToOffsetTable[id]].UVA1 += (val * uvm.Offset);
								break;

							case PmxMorph.OffsetKind.UVA2:
								UVOffset[UVToOffsetTable[id]].UVA2 += (val * uvm.Offset);
								break;

							case PmxMorph.OffsetKind.UVA3:
								UVOffset[UVToOffsetTable[id]].UVA3 += (val * uvm.Offset);
								break;

							case PmxMorph.OffsetKind.UVA4:
								UVOffset[UVToOffsetTable[id]].UVA4 += (val * uvm.Offset);
								break;
						}
					}
				}
			}
        }
        /// <summary>
        /// Adds weighted translations and composes weighted rotations; each Index goes straight
        /// into the bone arrays.
        /// </summary>
        public void UpdateOffset_Bone(PmxMorph morph, float val)
        {
			// val 0 で変化なし
			if( val == 0.0f )
			{
				// Even at zero weight a bone morph sets IsTransformedBone.
				IsTransformedBone = true;
				return;
			}


			// val 1 ならば等倍するだけ
			if( val == 1.0f )
			{
				for( int i=0; i<morph.OffsetList.Count; i++ )
				{
					PmxBoneMorph bm = morph.OffsetList[i] as PmxBoneMorph;
					if( bm != null )
					{
						TranslateOffset[bm.Index] += bm.Translation;
						// At weight 1 the morph rotation is composed as is, with no Slerp or
						// normalisation.
						RotateOffset[bm.Index] = RotateOffset[bm.Index] * bm.Rotaion; // 回転は合成
                        IsTransformedBone = true;
					}
				}
				return;
			}


			// それ以外は・・・
			for( int i=0; i<morph.OffsetList.Count; i++ )
			{
				PmxBoneMorph bm = morph.OffsetList[i] as PmxBoneMorph;
				if( bm != null )
				{
					TranslateOffset[bm.Index] += (val * bm.Translation);
					// Slerp from identity scales the angle, so val 0.5 gives half the rotation;
					// normalising keeps the running product a unit quaternion.
					RotateOffset[bm.Index] = Quaternion.Normalize( RotateOffset[bm.Index] 
						* Quaternion.Slerp( Quaternion.Identity, bm.Rotaion, val ) ); // 回転は合成
                    IsTransformedBone = true;
				}
			}
        }
        /// <summary>
        /// Each entry is interpolated by val with MorphData.Inter, starting from cleared Mul or Add
        /// data, then folded into the cache for its op.
        /// </summary>
        public void UpdateOffset_Material(PmxMorph morph, float val)
        {
			// val 0 で変化なし
			if( val == 0.0f )
			{
                IsTransformedMaterial = true;
				return;
			}

			Action<PmxMaterialMorph> act = delegate(PmxMaterialMorph dm) {
			    switch (dm.Op)
			    {
			        case PmxMaterialMorph.OpType.Mul:
					{
						PmxMaterialMorph.MorphData data = new PmxMaterialMorph.MorphData();
				        data.Clear( PmxMaterialMorph.OpType.Mul );
				        PmxMaterialMorph.MorphData data2 = PmxMaterialMorph.MorphData.Inter( data, dm.Data, val );

				        // Index -1 applies the entry to every material.
				        if (dm.Index == -1)
				        {
				            for (int i = 0; i < this.MaterialMulOffset.Length; i++)
				            {
				                this.MaterialMulOffset[i].Mul(data2);
				            }
				            IsTransformedMaterial = true;
				        }
				        else if (PmdProc.IsInRange(this.MaterialMulOffset, dm.Index))
				        {
                            this.MaterialMulOffset[dm.Index].Mul( data2 );
				            IsTransformedMaterial = true;
				        }
				        else
				        {
                            // 内部エラー
				        }
					}
					break;

				    case PmxMaterialMorph.OpType.Add:
					{
						PmxMaterialMorph.MorphData data = new PmxMaterialMorph.MorphData();
				        data.Clear(PmxMaterialMorph.OpType.Add);
				        PmxMaterialMorph.MorphData data2 = PmxMaterialMorph.MorphData.Inter( data, dm.Data, val );

				        if (dm.Index == -1)
				        {
				            for (int i = 0; i < this.MaterialAddOffset.Length; i++)
				            {
				                this.MaterialAddOffset[i].Add(data2);
				            }
				            IsTransformedMaterial = true;
				        }
				        else if (PmdProc.IsInRange(this.MaterialAddOffset, dm.Index))
				        {
                            this.MaterialAddOffset[dm.Index].Add( data2 );
				            IsTransformedMaterial = true;
				        }
					}
					break;
			    }

			    // The flag is set for every material entry, whichever branch ran.
			    IsTransformedMaterial = true;
			};

			for( int i=0; i<morph.OffsetList.Count; i++ )
			{
				PmxMaterialMorph dm = morph.OffsetList[i] as PmxMaterialMorph;
				if( dm != null )
				{
					act( dm );
				}
			}
        }
        /// <summary>
        /// Only one level is followed: a member at Ratio 0.8 under a value of 0.5 is driven at 0.4.
        /// Group members are not passed on, and out-of-range indices are skipped.
        /// </summary>
        public void UpdateOffset_Group(PmxMorph morph, float val)
        {
			for( int i=0; i<morph.OffsetList.Count; i++ )
			{
				PmxGroupMorph gm = morph.OffsetList[i] as PmxGroupMorph;
				if( gm != null )
				{
					int index = gm.Index;
					if( PmdProc.IsInRange( this.Pmx.MorphList, index ) )
					{
						PmxMorph src = this.Pmx.MorphList[index];

						if( src.IsVertex)
						{
							UpdateOffset_Vertex( src, val * gm.Ratio );
						}
						else if( src.IsUV)
						{
                            UpdateOffset_UV(src, val * gm.Ratio);
                        }
						else if( src.IsBone)
						{
                            UpdateOffset_Bone(src, val * gm.Ratio);
                        }
						else if( src.IsMaterial)
						{
                            UpdateOffset_Material(src, val * gm.Ratio);
                        }
					}
				}
			}
        }

        /// <summary>
        /// モーフ値を基に各オフセットを計算する
        /// </summary>
        /// <param name="morphVal">各モーフの適用値</param>
        /// <remarks>
        /// Pmx.MorphList内に格納されているモーフ情報から、
        /// 頂点/UV/ボーン/材質の各オフセットを計算し、各配列に格納する
        /// </remarks>
        public void Transform( float[] morphVal )
        {
            // With no model or no morphs the caches are left as they were, not cleared.
            if (this.Pmx == null || this.Pmx.MorphList.Count <= 0) return;

            // まずクリア
            Clear();

            // 計算
            int len = Math.Min(morphVal.Length, this.Pmx.MorphList.Count);
            // morphVal is indexed like Pmx.MorphList; entries past the shorter length are ignored.
            // Each morph goes to one handler, picked by the first Is flag that matches.
            for (int i = 0; i < len; i++)
            {
                float val = morphVal[i];

                PmxMorph src = this.Pmx.MorphList[i];
                if( src.IsVertex)
                {
                    UpdateOffset_Vertex( src, val );
                }
                else if( src.IsUV)
                {
                    UpdateOffset_UV( src, val );
                }
                else if( src.IsBone)
                {
                    UpdateOffset_Bone( src, val );
                }
                else if( src.IsMaterial)
                {
                    UpdateOffset_Material( src, val );
                }
                else if( src.IsGroup)
                {
                    UpdateOffset_Group( src, val );
                }
            }
        }

		/// <summary>
		/// Adds the offsets in place, so the list must hold unmorphed values or offsets pile up
		/// from one call to the next.
		/// </summary>
		public void UpdateVertex( List<PmxVertex> vertexList )
		{
			// 頂点は書き込み。
			for( int i=0; i<VertexOffset.Length; i++ )
			{
				vertexList[VertexOffset[i].Index].Position += VertexOffset[i].Offset;
			}

			// UVの変更
			if( UVCount > 0 )
			{
				for( int i=0; i<UVOffset.Length; i++ )
				{
					// Only the X and Y components of the UV offset are applied.
					vertexList[UVOffset[i].Index].UV.X += UVOffset[i].UV.X;
					vertexList[UVOffset[i].Index].UV.Y += UVOffset[i].UV.Y;
				}
			}

			// UVAの変更
			if( UVACount > 0 )
			{
				for( int i=0; i<UVOffset.Length; i++ )
				{
					int ind = UVOffset[i].Index;
					vertexList[ind].UVA[0] += UVOffset[i].UVA1;
					vertexList[ind].UVA[1] += UVOffset[i].UVA2;
					vertexList[ind].UVA[2] += UVOffset[i].UVA3;
					vertexList[ind].UVA[3] += UVOffset[i].UVA4;
				}
			}
        }

        /// <summary>
        /// Copies by index over the shorter length; UpdateLocalMatrix then combines these values
        /// with the motion parameters.
        /// </summary>
        public void UpdateBone( TransformBoneData[] bone )
        {
            int len = Math.Min( bone.Length, this.TranslateOffset.Length );
            for( int i=0; i<len; i++ )
            {
                bone[i].MorphTranslation = this.TranslateOffset[i];
                bone[i].MorphRotation = this.RotateOffset[i];
            }
        }
	}
}
