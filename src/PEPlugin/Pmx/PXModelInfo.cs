/*
 * Exposes a PmxModelInfo through IPXModelInfo and ICloneable. It forwards the model name, the
 * comment and their E variants straight to the base properties, so there is no separate
 * interface-side copy to keep in step, and both Clone methods rely on the base copy constructor.
 */
using System;
using SlimDX;

#pragma warning disable 1591

namespace PEPlugin.Pmx
{
    /// <summary>
    /// IPXModelInfoの実装。
    /// </summary>
    public class PXModelInfo : PMDEditor.PmxModelInfo, IPXModelInfo, ICloneable
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PXModelInfo() : base() { }

        /// <summary>
        /// PmxModelInfoから複製する。
        /// </summary>
        /// <param name="info"></param>
        public PXModelInfo(PMDEditor.PmxModelInfo info) : base(info) { }

        /// <summary>
        /// PXModelInfoから複製する。
        /// </summary>
        /// <param name="info"></param>
        public PXModelInfo(PXModelInfo info) : base(info) { }

        #region IPXModelInfo members

        /// <summary>
        /// Explicit implementations, reachable only through an IPXModelInfo reference; on the class
        /// itself the base members are used.
        /// </summary>
        string IPXModelInfo.ModelName { get { return base.ModelName; } set { base.ModelName = value; } }
        string IPXModelInfo.ModelNameE { get { return base.ModelNameE; } set { base.ModelNameE = value; } }
        string IPXModelInfo.Comment { get { return base.Comment; } set { base.Comment = value; } }
        string IPXModelInfo.CommentE { get { return base.CommentE; } set { base.CommentE = value; } }

        #endregion

        /// <summary>
        /// 複製を作成する。
        /// </summary>
        /// <returns></returns>
        object ICloneable.Clone() { return new PXModelInfo(this); }

        /// <summary>
        /// 自身の複製を作成する。
        /// </summary>
        /// <returns></returns>
        public new PXModelInfo Clone() { return new PXModelInfo(this); }
    }
}
