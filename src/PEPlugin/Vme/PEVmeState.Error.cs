/*
 * Holds per-frame state records for motion data. Two event-state classes, for a single value and
 * for a light, keep mutable value objects that they clone when copied. Four result structs, for
 * bone, morph, camera and light, keep plain SlimDX vectors, quaternions and floats. Each class
 * reaches its value objects through several alias properties that all end at one public field.
 * FromState copies Frame and calls Clone on each inner value instead of sharing the reference.
 * Each result struct is filled by Set from an element's state and reset by Clear, and both Clone
 * methods copy it through its copy constructor.
 */
using System;
using SlimDX;



namespace PEPlugin.Vme {
    /// <summary>
    /// Keeps one frame's single value in msv; the default constructor allocates it before calling
    /// Clear, which resets that object in place.
    /// </summary>
    public class PEVmeSingleValueState : PEVmeEventState, IPEVmeSingleValueState {

        /// <summary>
        /// Public backing field behind InnerV, InnerValue, V and Value, so assigning through any
        /// setter changes what all four return.
        /// </summary>
        public PEVmeSingleValue msv;
        public PEVmeSingleValue msm;

        public PEVmeSingleValue InnerV {
            get { return msv; }
            set { msv = value; }
        }
        public PEVmeSingleValue InnerValue {
            get { return InnerV; }
            set { InnerV = value; }
        }
        /// <summary>
        /// V and Value both read InnerV (msv). InnerValue reads and writes InnerV too; msm is never
        /// set here, and no accessor here leads to it.
        /// </summary>
        public IPEVmeSingleValue V {
            get { return InnerV; }
        }
        public IPEVmeSingleValue Value {
            get { return V; }
        }

        public PEVmeSingleValueState() {
            InnerV = new PEVmeSingleValue();
            Clear();
        }
        /// <summary>
        /// Skips the default allocation because FromState assigns InnerV itself; state and
        /// state.InnerV must be non-null or this throws NullReferenceException.
        /// </summary>
        public PEVmeSingleValueState(PEVmeSingleValueState state) {
            this.FromState(state);
        }
        /// <summary>
        /// Overwrites Frame and replaces InnerV with a clone rather than clearing the current
        /// object, so a value object still referenced elsewhere is left untouched.
        /// </summary>
        public void FromState(PEVmeSingleValueState state) {
            Frame = state.Frame;
            InnerV = state.InnerV.Clone();
        }
        public void Clear() {
            InnerV.Clear();
        }

        /// <summary>
        /// Goes through the copy constructor, so the result has the same Frame and its own cloned
        /// inner value.
        /// </summary>
        public PEVmeSingleValueState Clone() {
            return new PEVmeSingleValueState(this);
        }
        object ICloneable.Clone() {
            return Clone();
        }
    }

    /// <summary>
    /// Follows the single-value pattern with two vector values: mvc behind InnerC, C and Color, and
    /// mvd behind InnerD, D and Direction.
    /// </summary>
    public class PEVmeLightState : PEVmeEventState, IPEVmeLightState {
        public PEVmeVectorValue mvc;
        public PEVmeVectorValue mvd;

        public PEVmeVectorValue InnerC {
            get { return mvc; }
            set { mvc = value; }
        }
        public PEVmeVectorValue InnerD {
            get { return mvd; }
            set { mvd = value; }
        }
        public IPEVmeVectorValue C {
            get { return InnerC; }
        }
        public IPEVmeVectorValue Color {
            get { return C; }
        }
        public IPEVmeVectorValue D {
            get { return InnerD; }
        }
        public IPEVmeVectorValue Direction {
            get { return D; }
        }

        /// <summary>
        /// Both vectors must exist before Clear runs, because Clear calls Clear on each of them.
        /// </summary>
        public PEVmeLightState() {
            InnerC = new PEVmeVectorValue();
            InnerD = new PEVmeVectorValue();
            Clear();
        }
        public PEVmeLightState(PEVmeLightState state) {
            this.FromState(state);
        }
        /// <summary>
        /// Copies Frame and clones both vectors; the two assignments are independent, so their
        /// order does not matter.
        /// </summary>
        public void FromState(PEVmeLightState state) {
            Frame = state.Frame;
            InnerC = state.InnerC.Clone();
            InnerD = state.InnerD.Clone();
        }
        public void Clear() {
            InnerC.Clear();
            InnerD.Clear();
        }

        public PEVmeLightState Clone() {
            return new PEVmeLightState(this);
        }
        object ICloneable.Clone() {
            return Clone();
        }

    }

    /// <summary>
    /// ボーンの結果値を表現します。
    /// </summary>
    public struct PEVmeBoneResult : IPEVmeBoneResult {

        public Vector3 mt;
        public Quaternion mr;
        public Vector3 ms;

        public Vector3 T {
            get { return mt; }
            set { mt = value; }
        }
        public Vector3 Translation {
            get { return T; }
            set { T = value; }
        }
        public Quaternion R {
            get { return mr; }
            set { mr = value; }
        }
        public Quaternion Rotation {
            get { return R; }
            set { R = value; }
        }
        public Vector3 S {
            get { return ms; }
            set { ms = value; }
        }
        public Vector3 Scale {
            get { return S; }
            set { S = value; }
        }

        /// <summary>
        /// Assigning this = new zero-fills every field first. A struct constructor must assign all
        /// fields before it calls property setters, so without this line the T, R and S assignments
        /// would not compile.
        /// </summary>
        public PEVmeBoneResult(PEVmeBoneResult r) {
            this = new PEVmeBoneResult();
            T = r.T;
            R = r.R;
            S = r.S;
        }
        /// <summary>
        /// Rotation resets to Quaternion.Identity rather than a zero quaternion, while translation
        /// and scale both become zero vectors.
        /// </summary>
        public void Clear() {
            T = Vector3.Zero;
            R = Quaternion.Identity;
            S = Vector3.Zero;
        }

        /// <summary>
        /// Overwrites all three fields from the PV members of bone.BS.T, bone.BS.R and bone.BS.S.
        /// </summary>
        public void Set(IPEVmeBone bone) {
            T = bone.BS.T.PV;
            R = bone.BS.R.PV;
            S = bone.BS.S.PV;
        }

        object ICloneable.Clone() {
            return new PEVmeBoneResult(this);
        }
        /// <summary>
        /// Struct assignment already copies every field; Clone gives the same field-by-field copy,
        /// and the ICloneable version returns it boxed.
        /// </summary>
        public PEVmeBoneResult Clone() {
            return new PEVmeBoneResult(this);
        }
    }

    /// <summary>
    /// モーフの結果値を表現します。
    /// </summary>
    public struct PEVmeMorphResult : IPEVmeMorphResult {

        public float mv;

        public float V {
            get { return mv; }
            set { mv = value; }
        }
        public float Value {
            get { return V; }
            set { V = value; }
        }

        public PEVmeMorphResult(PEVmeMorphResult r) {
            this = new PEVmeMorphResult();
            V = r.V;
        }
        public void Clear() {
            V = 0.0f;
        }

        /// <summary>
        /// Overwrites V with morph.VS.V.PV.
        /// </summary>
        public void Set(IPEVmeSingleValueElement morph) {
            V = morph.VS.V.PV;
        }

        object ICloneable.Clone() {
            return new PEVmeMorphResult(this);
        }
        public PEVmeMorphResult Clone() {
            return new PEVmeMorphResult(this);
        }
    }

    /// <summary>
    /// カメラの結果値を表現します。
    /// </summary>
    public struct PEVmeCameraResult : IPEVmeCameraResult {

        /// <summary>
        /// Position and Target are aliases of Pos and Tgt; Up and FOV have one name each.
        /// </summary>
        public Vector3 mpos;
        public Vector3 mtgt;
        public Vector3 mup;
        public float mfov;

        public Vector3 Position {
            get { return Pos; }
            set { Pos = value; }
        }
        public Vector3 Pos {
            get { return mpos; }
            set { mpos = value; }
        }
        public Vector3 Target {
            get { return Tgt; }
            set { Tgt = value; }
        }
        public Vector3 Tgt {
            get { return mtgt; }
            set { mtgt = value; }
        }
        public Vector3 Up {
            get { return mup; }
            set { mup = value; }
        }
        public float FOV {
            get { return mfov; }
            set { mfov = value; }
        }

        public PEVmeCameraResult(PEVmeCameraResult r) {
            this = new PEVmeCameraResult();
            Pos = r.Pos;
            Tgt = r.Tgt;
            Up = r.Up;
            FOV = r.FOV;
        }
        /// <summary>
        /// Zeroes the three vectors but sets FOV to 45.0f, so a cleared camera result still has a
        /// nonzero field of view.
        /// </summary>
        public void Clear() {
            Pos = Vector3.Zero;
            Tgt = Vector3.Zero;
            Up = Vector3.Zero;
            FOV = 45.0f;
        }

        /// <summary>
        /// Reads PV from four camera elements, the three vectors through CS.P and the field of view
        /// through VS.V.
        /// </summary>
        public void Set(IPEVmeCamera cm) {
            Pos = cm.Pos.CS.P.PV;
            Tgt = cm.Tgt.CS.P.PV;
            Up = cm.Up.CS.P.PV;
            FOV = cm.FOV.VS.V.PV;
        }

        object ICloneable.Clone() {
            return new PEVmeCameraResult(this);
        }
        public PEVmeCameraResult Clone() {
            return new PEVmeCameraResult(this);
        }
    }

    /// <summary>
    /// ライトの結果値を表現します。
    /// </summary>
    public struct PEVmeLightResult : IPEVmeLightResult {

        /// <summary>
        /// Color and Direction are aliases of C and D, which read and write these fields directly.
        /// </summary>
        public Vector3 mc;
        public Vector3 md;

        public Vector3 C {
            get { return mc; }
            set { mc = value; }
        }
        public Vector3 Color {
            get { return C; }
            set { C = value; }
        }
        public Vector3 D {
            get { return md; }
            set { md = value; }
        }
        public Vector3 Direction {
            get { return D; }
            set { D = value; }
        }

        public PEVmeLightResult(PEVmeLightResult r) {
            this = new PEVmeLightResult();
            C = r.C;
            D = r.D;
        }
        public void Clear() {
            C = Vector3.Zero;
            D = Vector3.Zero;
        }

        /// <summary>
        /// Overwrites both fields from the PV members of light.LS.C and light.LS.D.
        /// </summary>
        public void Set(IPEVmeLight light) {
            C = light.LS.C.PV;
            D = light.LS.D.PV;
        }

        object ICloneable.Clone() {
            return new PEVmeLightResult(this);
        }
        public PEVmeLightResult Clone() {
            return new PEVmeLightResult(this);
        }

    }





}
