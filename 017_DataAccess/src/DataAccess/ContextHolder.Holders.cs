	using System;

	using System.Collections.Generic;
namespace DataAccess
{
	internal partial class ContextHolder
	{
		/// <summary>
		/// Nested holder types carry state and do no parsing of their own.
		/// </summary>
		internal sealed class ExceptionHolder
		{
			internal IList<Exception> Exceptions;

			internal ExceptionHolder()
			{
			}
		}
	}
}
