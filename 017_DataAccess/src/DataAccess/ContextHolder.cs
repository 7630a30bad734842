/*
 * Message element type with a nested length-and-array pair; loading the type first registers the
 * resource resolver.
 */
namespace DataAccess
{
	using System;

	using System.Collections.Generic;

	internal partial class ContextHolder : MessageBase
	{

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
