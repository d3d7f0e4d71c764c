/*
 * Stores one PMX value whose Kind tags it as Int, Float, Vector2, Vector3 or Vector4. Int values
 * live in m_valN, and every other kind lives in m_valF with unused trailing components set to
 * zero. SetValue writes both the tag and the storage. The GetValue and CopyTo methods convert from
 * the stored kind: an Int becomes X with zeros after it, and vector kinds are truncated or padded.
 * CopyTo writes only the components the stored kind has and leaves the rest of the target
 * unchanged.
 */
using System;

using SlimDX;
using SlimDX.Direct3D9;

namespace PMDEditor
{
	//! Pmxの値を表すクラス. PMXでは値には { Int, Float, Vector2, Vector3, Vector4 } の計5種類があり得るのでそれを扱うための構造
	public class PmxValueData : ICloneable
	{
		/// <summary>
		/// Kind decides which storage field holds the value; the other field is ignored.
		/// </summary>
		public PmxValueKind Kind
		{ get; set; }

		//! Int, Floatなどのバリュー部分
		public int m_valN;
		public Vector4 m_valF;

		public PmxValueData()
		{
			// A new value reads as Float 0, because m_valF starts out zeroed.
			this.Kind = PmxValueKind.Float;
		}

		//! コピーコンストラクタ
		public PmxValueData( PmxValueData d )
		{
			this.Kind = d.Kind;
			this.m_valN = d.m_valN;
			this.m_valF = d.m_valF;
		}

		#region setValue/getValueなど
		//! int型の値セット
		public PmxValueData( int v ){ SetValue( v ); }
		//! float型の値セット
		public PmxValueData( float v ){ SetValue( v ); }
		//! Vector2型の値セット
		public PmxValueData( Vector2 v ){ SetValue( v ); }
		//! Vector3型の値セット
		public PmxValueData( Vector3 v ){ SetValue( v ); }
		//! Vector4型の値セット
		public PmxValueData( Vector4 v ){ SetValue( v ); }


		//! int型の値取得. 元の型が Int以外の場合は 謎変換される
		public int GetValue_Int()
		{
			// Non-Int kinds are truncated toward zero, so an X of 2.7 gives 2 and an X of -2.7
			// gives -2.
			if( Kind == PmxValueKind.Int ) return m_valN;
			else return (int)m_valF.X;
		}
		//! float型の値取得
		public float GetValue_Float()
		{
			// Ints above 2^24 in magnitude can lose precision when converted to float.
			if( Kind == PmxValueKind.Int ) return m_valN;
			else return (float)m_valF.X;
		}
		//! Vector2型の値取得
		public Vector2 GetValue_Vector2()
		{
			// For example, Int 5 gives (5, 0).
			if( Kind == PmxValueKind.Int ) return new Vector2( m_valN, 0 );
			else return new Vector2( m_valF.X, m_valF.Y );
		}
		//! Vector3型の値取得
		public Vector3 GetValue_Vector3()
		{
			if( Kind == PmxValueKind.Int ) return new Vector3( m_valN, 0, 0 );
			else return new Vector3( m_valF.X, m_valF.Y, m_valF.Z );
		}
		//! Vector4型の値取得
		public Vector4 GetValue_Vector4()
		{
			if( Kind == PmxValueKind.Int ) return new Vector4( m_valN, 0, 0, 0 );
			else return m_valF;
		}


		//! int型の値の確定
		public void SetValue( int v )
		{
			this.Kind = PmxValueKind.Int;
			// m_valF keeps its old contents, but reads ignore it because Kind is now Int.
			m_valN = v;
		}
		//! float型の値の確定
		public void SetValue( float v )
		{
			this.Kind = PmxValueKind.Float;
			// Y, Z and W are set to zero, so reading a Float as a Vector3 gives (v, 0, 0).
			m_valF = new Vector4( v, 0, 0, 0 );
		}
		//! Vector2型の値の確定
		public void SetValue( Vector2 v )
		{
			this.Kind = PmxValueKind.Vector2;
			m_valF = new Vector4( v.X, v.Y, 0, 0 );
		}
		//! Vector3型の値の確定
		public void SetValue( Vector3 v )
		{
			this.Kind = PmxValueKind.Vector3;
			m_valF = new Vector4( v.X, v.Y, v.Z, 0 );
		}
		//! Vector4型の値の確定
		public void SetValue( Vector4 v )
		{
			this.Kind = PmxValueKind.Vector4;
			m_valF = new Vector4( v.X, v.Y, v.Z, v.W );
		}
		#endregion


		#region 型ごとにコピー
		//! intにコピー
		public void CopyToInt( ref int v )
		{
			if( Kind == PmxValueKind.Int ) v = m_valN;
			else v = (int)m_valF.X;
		}
		//! floatにコピー
		public void CopyToFloat( ref float v )
		{
			if( Kind == PmxValueKind.Int ) v = m_valN;
			else v = m_valF.X;
		}
		//! Vector2にコピー
		public void CopyToVector2( ref Vector2 v )
		{
			// For Int or Float only X is written, so a target of (1, 2) given Float 3 becomes (3,
			// 2); kinds not listed leave the target unchanged.
			switch( Kind ){
			default:
				return;
			case PmxValueKind.Int:
				v.X = m_valN;
				return;
			case PmxValueKind.Float:
				v.X = m_valF.X;
				return;
			case PmxValueKind.Vector2:
			case PmxValueKind.Vector3:
			case PmxValueKind.Vector4:
				v.X = m_valF.X;
				v.Y = m_valF.Y;
				return;
			}
		}
		//! Vector3にコピー
		public void CopyToVector3( ref Vector3 v )
		{
			// Each kind writes as many components as it has, capped at three; for example, Vector2
			// keeps the target's Z.
			switch( Kind ){
			default:
				return;
			case PmxValueKind.Int:
				v.X = m_valN;
				return;
			case PmxValueKind.Float:
				v.X = m_valF.X;
				return;
			case PmxValueKind.Vector2:
				v.X = m_valF.X;
				v.Y = m_valF.Y;
				return;
			case PmxValueKind.Vector3:
			case PmxValueKind.Vector4:
				v.X = m_valF.X;
				v.Y = m_valF.Y;
				v.Z = m_valF.Z;
				return;
			}
		}
		//! Vector4にコピー
		public void CopyToVector4( ref Vector4 v )
		{
			// A Vector3 source writes X, Y and Z and leaves the target's W as it was.
			switch( Kind ){
			default:
				return;
			case PmxValueKind.Int:
				v.X = m_valN;
				return;
			case PmxValueKind.Float:
				v.X = m_valF.X;
				return;
			case PmxValueKind.Vector2:
				v.X = m_valF.X;
				v.Y = m_valF.Y;
				return;
			case PmxValueKind.Vector3:
				v.X = m_valF.X;
				v.Y = m_valF.Y;
				v.Z = m_valF.Z;
				return;
			case PmxValueKind.Vector4:
				v.X = m_valF.X;
				v.Y = m_valF.Y;
				v.Z = m_valF.Z;
				v.W = m_valF.W;
				return;
			}
		}
		#endregion

		#region ICloneable
		/// <summary>
		/// Both Clone methods go through the copy constructor, which copies Kind and both storage
		/// fields.
		/// </summary>
		object ICloneable.Clone() { return new PmxValueData(this); }
		public PmxValueData Clone(){ return new PmxValueData(this); }
		#endregion
	}


}
