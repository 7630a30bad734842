namespace DataAccess
{
	using System;

	using System.Collections.Generic;

	internal class ContextHolder : MessageBase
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

		internal sealed class ByteHolder
		{
			internal int Length;

			internal byte[] Data;

			internal ByteHolder()
			{
			}
		}

		static ContextHolder()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public ContextHolder()
		{
		}
	}
}
