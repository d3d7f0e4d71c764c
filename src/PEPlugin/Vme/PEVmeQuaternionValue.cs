/*
 * Keeps a rotation state as three quaternions, a primary value PV, a second value V and an
 * acceleration A, stored in public fields behind short-named properties with long-named aliases.
 * Update advances the state by composing A into V and then V into PV, so identity in A and V
 * leaves PV fixed. Set, SetV and SetA apply a Fix, Add or Multiply operation to one of the three,
 * and ClearV and ClearA reset single members. Copying through the copy constructor or Clone
 * duplicates all three quaternion values.
 */
using System;

namespace PEPlugin.Vme
{
    /// <summary>
    /// クオータニオン値を設定します。
    /// </summary>
    public class PEVmeQuaternionValue : IPEVmeQuaternionValue, IPEVmeQuaternionValueOperator
    {
        /// <summary>
        /// 回転値の初期化を行います。
        /// </summary>
        public PEVmeQuaternionValue()
        {
            Clear();
        }

        /// <summary>
        /// 既存のインスタンスから初期化を行います。
        /// </summary>
        /// <param name="r"></param>
        public PEVmeQuaternionValue(PEVmeQuaternionValue r)
        {
            // SlimDX quaternions are structs, so the new instance is independent of r after this
            // copy.
            FromQuaternionValue(r);
        }

        #region IPEVmePrimaryValue<SlimDX.Quaternion> メンバ

        /// <summary>
        /// 第一優先値を取得または設定します。
        /// </summary>
        public SlimDX.Quaternion PV
        {
            // The backing field _PV is public, so it can also be written directly without passing
            // through this property.
            get { return _PV; }
            set { _PV = value; }
        }

        /// <summary>
        /// 第一優先値を取得または設定します。
        /// </summary>
        public SlimDX.Quaternion PrimaryValue
        {
            get { return PV; }
            set { PV = value; }
        }

        /// <summary>
        /// 値を初期化します。
        /// </summary>
        public void Clear()
        {
            // Identity rather than zero is the neutral value here, because the three are combined
            // by multiplication in Update.
            PV = SlimDX.Quaternion.Identity;
            V = SlimDX.Quaternion.Identity;
            A = SlimDX.Quaternion.Identity;
        }
        #endregion

        #region IPEVmeQuaternionValue メンバ

        /// <summary>
        /// 第二優先値を取得または設定します。
        /// </summary>
        public SlimDX.Quaternion V
        {
            get { return _V; }
            set { _V = value; }
        }

        /// <summary>
        /// 第二優先値を取得または設定します。
        /// </summary>
        public SlimDX.Quaternion Velocity
        {
            get { return V; }
            set { V = value; }
        }

        /// <summary>
        /// 第二優先値を単位元に設定する。この操作は特別なものであり Clone() メソッドでは行われない。
        /// </summary>
        public void ClearV()
        {
            // Only V is reset; PV and A keep their values.
            V = SlimDX.Quaternion.Identity;
        }

        /// <summary>
        /// 加速度値を取得または設定します。
        /// </summary>
        public SlimDX.Quaternion A
        {
            get { return _A; }
            set { _A = value; }
        }

        /// <summary>
        /// 加速度値を取得または設定します。
        /// </summary>
        public SlimDX.Quaternion Acceleration
        {
            get { return A; }
            set { A = value; }
        }

        /// <summary>
        /// 加速度値を単位元に設定する。この操作は特別なものであり Clone() メソッドでは行われない。
        /// </summary>
        public void ClearA()
        {
            // Only A is reset; PV and V keep their values.
            A = SlimDX.Quaternion.Identity;
        }

        /// <summary>
        /// <see cref="PV"/>, <see cref="V"/>, <see cref="A"/> をコピーする
        /// </summary>
        /// <param name="r"></param>
        public void FromQuaternionValue(PEVmeQuaternionValue r)
        {
            // V and A are copied as they are, so a clone continues the same motion under Update.
            PV = r.PV;
            V = r.V;
            A = r.A;
        }
        #endregion

        #region ICloneable メンバ

        /// <summary>
        /// コピーを生成する
        /// </summary>
        /// <returns></returns>
        object ICloneable.Clone()
        {
            // Both Clone forms build through the copy constructor, so they give the same result.
            return new PEVmeQuaternionValue(this);
        }

        /// <summary>
        /// クローンを生成する
        /// </summary>
        /// <returns></returns>
        public PEVmeQuaternionValue Clone()
        {
            return new PEVmeQuaternionValue(this);
        }

        #endregion

        #region IPEVmeQuaternionValueOperator メンバ

        /// <summary>
        /// 回転値を更新する
        /// </summary>
        public void Update()
        {
            // V is updated before PV uses it. Example with A a 1 degree turn about one axis and V,
            // PV at identity: the first Update gives V = 1, PV = 1 degree; the second gives V = 2,
            // PV = 3 degrees, since same-axis turns add their angles.
            V *= A;
            PV *= V;
        }

        /// <summary>
        /// 値を取得する
        /// </summary>
        /// <returns></returns>
        public SlimDX.Quaternion Get()
        {
            return PV;
        }

        /// <summary>
        /// 値を設定する
        /// </summary>
        /// <param name="q"></param>
        /// <param name="op"></param>
        public void Set(SlimDX.Quaternion q, PEVmeQuaternionValueOperatorOpType op= PEVmeQuaternionValueOperatorOpType.Fix)
        {
            // Add is a component-wise sum with no renormalization, Multiply puts q on the right of
            // PV, and any other op value changes nothing.
            switch (op) {
                case PEVmeQuaternionValueOperatorOpType.Fix:
                    PV = q;
                    break;
                case PEVmeQuaternionValueOperatorOpType.Add:
                    PV += q;
                    break;
                case PEVmeQuaternionValueOperatorOpType.Multiply:
                    PV *= q;
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// 第二優先値を取得する
        /// </summary>
        /// <returns></returns>
        public SlimDX.Quaternion GetV()
        {
            return V;
        }

        /// <summary>
        /// 第二優先値を設定する
        /// </summary>
        /// <param name="q"></param>
        /// <param name="op"></param>
        public void SetV(SlimDX.Quaternion q, PEVmeQuaternionValueOperatorOpType op = PEVmeQuaternionValueOperatorOpType.Fix)
        {
            // Same operations as Set, applied to V instead of PV.
            switch (op)
            {
                case PEVmeQuaternionValueOperatorOpType.Fix:
                    V = q;
                    break;
                case PEVmeQuaternionValueOperatorOpType.Add:
                    V += q;
                    break;
                case PEVmeQuaternionValueOperatorOpType.Multiply:
                    V *= q;
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// 加速度値を取得する
        /// </summary>
        /// <returns></returns>
        public SlimDX.Quaternion GetA()
        {
            return A;
        }

        /// <summary>
        /// 加速度値を設定する
        /// </summary>
        /// <param name="q"></param>
        /// <param name="op"></param>
        public void SetA(SlimDX.Quaternion q, PEVmeQuaternionValueOperatorOpType op = PEVmeQuaternionValueOperatorOpType.Fix)
        {
            // Same operations as Set, applied to A instead of PV.
            switch (op)
            {
                case PEVmeQuaternionValueOperatorOpType.Fix:
                    A = q;
                    break;
                case PEVmeQuaternionValueOperatorOpType.Add:
                    A += q;
                    break;
                case PEVmeQuaternionValueOperatorOpType.Multiply:
                    A *= q;
                    break;
                default:
                    return;
            }
        }
        #endregion

        /// <summary>
        /// 第一優先値
        /// </summary>
        public SlimDX.Quaternion _PV;
        /// <summary>
        /// 第二優先値
        /// </summary>
        public SlimDX.Quaternion _V;
        /// <summary>
        /// 加速度値
        /// </summary>
        public SlimDX.Quaternion _A;
    }

}
