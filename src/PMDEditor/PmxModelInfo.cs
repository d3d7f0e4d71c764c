/*
 * Holds the model's name and comment in Japanese and English. It reads and writes them as four
 * strings in the order name, English name, comment, English comment, using the string encoding of
 * the element format.
 */
using System;
using System.IO;

namespace PMDEditor
{
	/// <summary>
	/// モデル情報: model name and comment, each in Japanese and English.
	/// </summary>
	public class PmxModelInfo : IPmxObjectKey, IPmxStreamIO, ICloneable
	{
		PmxObject IPmxObjectKey.ObjectKey { get { return PmxObject.ModelInfo; } }

		public string ModelName;
		public string ModelNameE;
		public string Comment;
		public string CommentE;

		public PmxModelInfo()
		{
			this.ModelName = "";
			this.ModelNameE = "";
			this.Comment = "";
			this.CommentE = "";
		}

		/// <summary>
		/// This constructor does not run the default one; FromModelInfo sets all four fields, so
		/// none is null unless it is null in info.
		/// </summary>
		public PmxModelInfo(PmxModelInfo info)
		{
			this.FromModelInfo(info);
		}

		public void FromModelInfo(PmxModelInfo info)
		{
			this.ModelName = info.ModelName;
			this.ModelNameE = info.ModelNameE;
			this.Comment = info.Comment;
			this.CommentE = info.CommentE;
		}

		#region IPmxStreamIO

		/// <summary>
		/// Reads and writes must keep the same four-string order, because the stream carries no
		/// field tags.
		/// </summary>
		public void FromStreamEx(Stream s, PmxElementFormat f = null)
		{
			this.ModelName = PmxStreamHelper.ReadString(s, f);
			this.ModelNameE = PmxStreamHelper.ReadString(s, f);
			this.Comment = PmxStreamHelper.ReadString(s, f);
			this.CommentE = PmxStreamHelper.ReadString(s, f);
		}

		public void ToStreamEx(Stream s, PmxElementFormat f = null)
		{
			PmxStreamHelper.WriteString(s, this.ModelName, f);
			PmxStreamHelper.WriteString(s, this.ModelNameE, f);
			PmxStreamHelper.WriteString(s, this.Comment, f);
			PmxStreamHelper.WriteString(s, this.CommentE, f);
		}

		#endregion

		#region ICloneable

		object ICloneable.Clone() { return new PmxModelInfo(this); }

		public PmxModelInfo Clone() { return new PmxModelInfo(this); }

		#endregion
	}
}
