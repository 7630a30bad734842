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
		/// The encoding for text held as octet strings; subclasses that know better override it.
		/// </summary>
		public virtual string GetEncodingName()
		{
			return "ISO-8859-1";
		}
	}
}
