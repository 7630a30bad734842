using System;

namespace App.Messaging
{
	/// <summary>
	/// Base of the value objects that can be copied. Clone makes a shallow copy unless a subclass
	/// copies deeper.
	/// </summary>
	internal abstract class CloneableBase : ICloneable
	{
		public virtual object Clone()
		{
			return MemberwiseClone();
		}

		/// <summary>
		/// A new buffer holding a copy of the source's bytes, for subclasses that copy deeper.
		/// </summary>
		protected static ByteBuffer2 CopyBuffer(ByteBuffer2 source)
		{
			ByteBuffer2 copy = new ByteBuffer2();
			copy.CopyFrom(source);
			return copy;
		}

		/// <summary>
		/// The encoding for text held as octet strings; subclasses that know better override it.
		/// </summary>
		public virtual string GetEncodingName()
		{
			return "ISO-8859-1";
		}
	}
}
