/*
 * Moves bone poses between a Pmx model's bone list and a TransformModel's per-bone transforms,
 * matching them by index. The constructor builds a table from bone name to index, which SetVpd
 * uses to write poses back by name. GetVpd reads rotation and translation for the given indices
 * into a Vpd. GetTransformedBoneIndex returns the indices of bones with a non-identity transform,
 * which can be passed to GetVpd.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace PMDEditor
{
	//! Vpd系ファイルのスナップ ショットにアクセスするクラス
	public class VpdTransform
	{
		public Pmx m_pmd;
		public TransformModel m_transModel;

		public Dictionary<string, int> m_indexTable;

		// コンストラクタ
		
		public VpdTransform( Pmx pmd, TransformModel transModel )
		{
			m_pmd = pmd;
			m_transModel = transModel;

			CreateIndexTable();
		}

		public void CreateIndexTable()
		{
			m_indexTable = new Dictionary<string, int>();

			// Only indices valid in both lists are mapped; for example, 100 bones and 80
			// transforms give 0 to 79.
			int n = Math.Min( m_pmd.BoneList.Count, m_transModel.Transform.Length );
			for( int i = 0; i < n; i++ ) {
				string boneName = m_pmd.BoneList[i].Name;
				// Empty names are skipped, and for a duplicate name the first index is kept.
				if( boneName != "" && !m_indexTable.ContainsKey( boneName ) ){	// 不正なファイルチェック
					m_indexTable.Add( boneName, i ); // 名前がかぶることはない
				}
			}
		}

		//! 取得. 
		public Vpd GetVpd( int[] indices = null )
		{
			// With no indices given, every transform index is used, and each index must also be
			// valid for BoneList.
			if( indices == null ) indices = Enumerable.ToArray( Enumerable.Range( 0, m_transModel.Transform.Length ) );
			
			Vpd vpd = new Vpd();
			vpd.ModelName = m_pmd.ModelInfo.ModelName;

			int n = indices.Length;
			for( int i = 0; i < n; i++ ) {
				int index = indices[i];
				Vpd.PoseData pose = new Vpd.PoseData();
				pose.BoneName	= m_pmd.BoneList[index].Name;
				pose.Rotation	= m_transModel[index].Rotation;
				pose.Translation = m_transModel[index].Translation;
				vpd.PoseList.Add( pose );
			}
			
			return vpd;
		}


		//! 何らかのトランスフォームが適応されているボーンのindex一覧を返す
		public int[] GetTransformedBoneIndex()
		{
			int n = m_transModel.Transform.Length;
			List<int> ret = new List<int>();

			SlimDX.Vector3 zv = new SlimDX.Vector3(0,0,0);
			for( int i = 0; i < n; i++ ) {
				// The comparison is exact, so even a tiny rotation or offset counts as
				// transformed.
				if( (m_transModel[i].Rotation != SlimDX.Quaternion.Identity) || (m_transModel[i].Translation != zv) ) {
					// 回転か移動のどちらかしていたら
					ret.Add( i );
				}
			}

			return ret.ToArray();
		}


		//! データをセットする
		public void SetVpd( Vpd vpd )
		{
			int n = vpd.PoseList.Count;
			for( int i = 0; i < n; i++ ) {
				var item = vpd.PoseList[i];
				// Poses whose bone name is not in the table are ignored, and for a repeated name
				// the last pose wins.
				if( m_indexTable.ContainsKey( item.BoneName ) ) {
					int p = m_indexTable[item.BoneName];
					m_transModel[p].Rotation = item.Rotation;
					m_transModel[p].Translation = item.Translation;
				}
			}
		}
	}

}
