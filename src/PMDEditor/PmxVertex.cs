using System;
using System.IO;
using System.Linq;

using SlimDX;

namespace PMDEditor
{
	/// <summary>
	/// 頂点: position, normal, UV, up to four extra UVs, up to four bone weights and the SDEF
	/// parameters.
	/// </summary>
	public class PmxVertex : IPmxObjectKey, IPmxStreamIO, ICloneable
	{
		PmxObject IPmxObjectKey.ObjectKey { get { return PmxObject.Vertex; } }

		/// <summary>
		/// 変形方式, numbered as the PMX deform byte.
		/// </summary>
		public enum DeformType
		{
			BDEF1 = 0,
			BDEF2 = 1,
			BDEF4 = 2,
			SDEF = 3,
		}

		/// <summary>
		/// One bone influence. Bone -1 is an empty slot.
		/// </summary>
		public struct BoneWeight
		{
			public int Bone;
			public float Value;
			public PmxBone RefBone;

			/// <summary>
			/// Returns the weights ordered by value, largest first; equal values keep their order.
			/// </summary>
			public static BoneWeight[] Sort(BoneWeight[] w)
			{
				return w.OrderByDescending(x => x.Value).ToArray();
			}
		}

		const int WeightCount = 4;
		const int UVACount = 4;

		public Vector3 Position;
		public Vector3 Normal;
		public Vector2 UV;
		public Vector4[] UVA;
		public BoneWeight[] Weight;
		public DeformType Deform;
		public float EdgeScale;
		// SDEF: C0 is the centre, R0 and R1 the two reference points; RW0 and RW1 are derived
		// from them by CalcSDEF_RW.
		public Vector3 C0;
		public Vector3 R0;
		public Vector3 R1;
		public Vector3 RW0;
		public Vector3 RW1;

		// Rows of this vertex in the view's data textures; -1 when it has none.
		public int VertexMorphIndex;
		public int UVMorphIndex;
		public int SDEFIndex;

		public PmxVertex()
		{
			this.UVA = new Vector4[UVACount];
			this.Weight = new BoneWeight[WeightCount];
			this.ClearWeight();
			this.Deform = DeformType.BDEF1;
			this.EdgeScale = 1f;
			this.VertexMorphIndex = -1;
			this.UVMorphIndex = -1;
			this.SDEFIndex = -1;
		}

		public PmxVertex(PmxVertex v)
			: this()
		{
			this.FromPmxVertex(v);
		}

		public void FromPmxVertex(PmxVertex v)
		{
			this.Position = v.Position;
			this.Normal = v.Normal;
			this.UV = v.UV;
			Array.Copy(v.UVA, this.UVA, UVACount);
			Array.Copy(v.Weight, this.Weight, WeightCount);
			this.Deform = v.Deform;
			this.EdgeScale = v.EdgeScale;
			this.C0 = v.C0;
			this.R0 = v.R0;
			this.R1 = v.R1;
			this.RW0 = v.RW0;
			this.RW1 = v.RW1;
		}

		/// <summary>
		/// True for SDEF. Setting it selects SDEF, or turns an SDEF vertex back into BDEF2.
		/// </summary>
		public bool SDEF
		{
			get { return this.Deform == DeformType.SDEF; }
			set
			{
				if (value) this.Deform = DeformType.SDEF;
				else if (this.Deform == DeformType.SDEF) this.Deform = DeformType.BDEF2;
			}
		}

		/// <summary>
		/// The PMD form of the weight: the first bone's share in percent, the second bone taking
		/// the rest. For example 0.7 reads 70, and setting 30 gives 0.3 and 0.7.
		/// </summary>
		public int NWeight
		{
			get { return (int)Math.Round(this.Weight[0].Value * 100f); }
			set
			{
				this.Weight[0].Value = value * 0.01f;
				this.Weight[1].Value = 1f - this.Weight[0].Value;
			}
		}

		bool IsValidWeight(int i)
		{
			return this.Weight[i].Bone >= 0 && this.Weight[i].Value > 0f;
		}

		public void ClearWeight()
		{
			for (int i = 0; i < WeightCount; i++)
			{
				this.Weight[i].Bone = -1;
				this.Weight[i].Value = 0f;
				this.Weight[i].RefBone = null;
			}
		}

		/// <summary>
		/// Sets BDEF1, BDEF2 or BDEF4 from the number of bones that carry weight. SDEF is kept.
		/// </summary>
		public void UpdateDeformType()
		{
			if (this.Deform == DeformType.SDEF) return;
			int n = 0;
			for (int i = 0; i < WeightCount; i++)
				if (IsValidWeight(i)) n++;
			this.Deform = n <= 1 ? DeformType.BDEF1 : (n == 2 ? DeformType.BDEF2 : DeformType.BDEF4);
		}

		/// <summary>
		/// Moves the slots that carry weight to the front, largest first, and empties the rest.
		/// </summary>
		public void NormalizeWeightOrder()
		{
			var w = BoneWeight.Sort(this.Weight);
			this.ClearWeight();
			int n = 0;
			for (int i = 0; i < WeightCount; i++)
				if (w[i].Bone >= 0 && w[i].Value > 0f) this.Weight[n++] = w[i];
		}

		/// <summary>
		/// Puts the larger of the first two weights first, so the bone a BDEF1 vertex keeps is
		/// the one that carries its weight.
		/// </summary>
		public void NormalizeWeightOrder_BDEF2()
		{
			if (this.Weight[1].Value > this.Weight[0].Value)
				PmdProc.Swap(ref this.Weight[0], ref this.Weight[1]);
		}

		/// <summary>
		/// Scales the weights on valid bones to sum to 1; with sort the slots are then ordered by
		/// NormalizeWeightOrder. Without any weight the first bone slot gets it all.
		/// </summary>
		public void NormalizeWeightSum(bool sort)
		{
			float sum = 0f;
			for (int i = 0; i < WeightCount; i++)
				if (IsValidWeight(i)) sum += this.Weight[i].Value;
			for (int i = 0; i < WeightCount; i++)
			{
				if (!IsValidWeight(i)) this.Weight[i].Value = 0f;
				else this.Weight[i].Value /= sum;
			}
			if (sum <= 0f && this.Weight[0].Bone >= 0) this.Weight[0].Value = 1f;
			if (sort) this.NormalizeWeightOrder();
		}

		/// <summary>
		/// Keeps only the first two slots and scales them to sum to 1.
		/// </summary>
		public void NormalizeWeightSum_BDEF2()
		{
			for (int i = 2; i < WeightCount; i++)
			{
				this.Weight[i].Bone = -1;
				this.Weight[i].Value = 0f;
				this.Weight[i].RefBone = null;
			}
			this.NormalizeWeightSum(false);
		}

		/// <summary>
		/// Empties slots without a bone, joins slots of the same bone, scales the weights to sum
		/// to 1 (see NormalizeWeightSum) and sets the deform type to fit. An SDEF vertex left with
		/// fewer than two bones becomes BDEF.
		/// </summary>
		public void NormalizeWeight(bool sort)
		{
			for (int i = 0; i < WeightCount; i++)
			{
				if (this.Weight[i].Bone < 0) { this.Weight[i].Value = 0f; continue; }
				for (int j = 0; j < i; j++)
				{
					if (this.Weight[j].Bone == this.Weight[i].Bone)
					{
						this.Weight[j].Value += this.Weight[i].Value;
						this.Weight[i].Bone = -1;
						this.Weight[i].Value = 0f;
						this.Weight[i].RefBone = null;
						break;
					}
				}
			}
			this.NormalizeWeightSum(sort);
			if (this.Deform == DeformType.SDEF && !(IsValidWeight(0) && IsValidWeight(1)))
				this.Deform = DeformType.BDEF2;
			this.UpdateDeformType();
		}

		/// <summary>
		/// Derives RW0 and RW1: each reference point less the weighted mean of the two, as the
		/// SDEF transform in TransformModel expects.
		/// </summary>
		public void CalcSDEF_RW()
		{
			Vector3 rw = this.Weight[0].Value * this.R0 + this.Weight[1].Value * this.R1;
			this.RW0 = this.R0 - rw;
			this.RW1 = this.R1 - rw;
		}

		#region IPmxStreamIO

		/// <summary>
		/// Reads a PMX 2.0 vertex; the QDEF deform of PMX 2.1 is turned down.
		/// </summary>
		public void FromStreamEx(Stream s, PmxElementFormat f = null)
		{
			this.Position = PmxStreamHelper.ReadVector3(s);
			this.Normal = PmxStreamHelper.ReadVector3(s);
			this.UV = PmxStreamHelper.ReadVector2(s);
			for (int i = 0; i < f.UVACount; i++)
				this.UVA[i] = PmxStreamHelper.ReadVector4(s);
			int deform = PmxStreamHelper.ReadByte(s);
			if (deform > (int)DeformType.SDEF)
				throw new InvalidDataException("未対応の変形方式です");
			this.Deform = (DeformType)deform;
			this.ClearWeight();
			int n = this.Deform == DeformType.BDEF1 ? 1 : (this.Deform == DeformType.BDEF4 ? 4 : 2);
			for (int i = 0; i < n; i++)
				this.Weight[i].Bone = PmxStreamHelper.ReadElement_Int32(s, f.BoneSize, true);
			switch (this.Deform)
			{
				case DeformType.BDEF1:
					this.Weight[0].Value = 1f;
					break;
				case DeformType.BDEF4:
					for (int i = 0; i < 4; i++)
						this.Weight[i].Value = PmxStreamHelper.ReadSingle(s);
					break;
				default:
					this.Weight[0].Value = PmxStreamHelper.ReadSingle(s);
					this.Weight[1].Value = 1f - this.Weight[0].Value;
					break;
			}
			if (this.Deform == DeformType.SDEF)
			{
				this.C0 = PmxStreamHelper.ReadVector3(s);
				this.R0 = PmxStreamHelper.ReadVector3(s);
				this.R1 = PmxStreamHelper.ReadVector3(s);
				this.CalcSDEF_RW();
			}
			this.EdgeScale = PmxStreamHelper.ReadSingle(s);
		}

		public void ToStreamEx(Stream s, PmxElementFormat f = null)
		{
			V3_BytesConvert.ToStream(s, this.Position);
			V3_BytesConvert.ToStream(s, this.Normal);
			V2_BytesConvert.ToStream(s, this.UV);
			for (int i = 0; i < f.UVACount; i++)
				V4_BytesConvert.ToStream(s, this.UVA[i]);
			s.WriteByte((byte)this.Deform);
			int n = this.Deform == DeformType.BDEF1 ? 1 : (this.Deform == DeformType.BDEF4 ? 4 : 2);
			for (int i = 0; i < n; i++)
				PmxStreamHelper.WriteElement_Int32(s, this.Weight[i].Bone, f.BoneSize, true);
			if (this.Deform == DeformType.BDEF4)
			{
				for (int i = 0; i < 4; i++)
					PmxStreamHelper.WriteSingle(s, this.Weight[i].Value);
			}
			else if (this.Deform != DeformType.BDEF1)
				PmxStreamHelper.WriteSingle(s, this.Weight[0].Value);
			if (this.Deform == DeformType.SDEF)
			{
				V3_BytesConvert.ToStream(s, this.C0);
				V3_BytesConvert.ToStream(s, this.R0);
				V3_BytesConvert.ToStream(s, this.R1);
			}
			PmxStreamHelper.WriteSingle(s, this.EdgeScale);
		}

		#endregion

		#region ICloneable

		object ICloneable.Clone() { return new PmxVertex(this); }

		public PmxVertex Clone() { return new PmxVertex(this); }

		#endregion
	}
}
