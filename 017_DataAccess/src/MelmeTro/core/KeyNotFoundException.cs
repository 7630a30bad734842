using System;
using System.Collections.Generic;

namespace MelmeTro.core
{
	/// <summary>
	/// A lookup by key found nothing.
	/// </summary>
	public class KeyNotFoundException : Exception
	{
		/// <summary>
		/// The error list a sub-query normalizer hands to its stage.
		/// </summary>
		internal sealed class SubQueryContext
		{
			internal IList<Exception> Errors;
		}
	}
}
