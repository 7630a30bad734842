/*
 * Abstract base for expression handlers chosen by name. Parse and ParseWithTag compare the name
 * against three keys and build an EncoderFactory, StoreFactory or ChannelFactory carrying the tag,
 * and subclasses implement Visit and Render over a SqlNode.
 */
using System;

namespace DataAccess
{
	internal abstract partial class SqlExpression2
	{
		protected string source;

		protected SqlExpression2(string A_0)
		{
			this.source = A_0;
		}

		static SqlExpression2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public static SqlExpression2 Parse(string A_0)
		{
			return SqlExpression2.ParseWithTag(A_0, null);
		}

		public static SqlExpression2 ParseWithTag(string A_0, string A_1)
		{
			// The checks run in order, so the first key that matches decides the type; Parse
			// passes a null tag.
			if (SmpSessionTable.KeysEqual(A_0, nsoftware.IPWorks.ECertMgr.Ⴍ(11, 8, 675227305), 'ʞ', '˰'))
			{
				return new EncoderFactory(A_1);
			}

			if (SmpSessionTable.KeysEqual(A_0, ReturnValueCommand.DecodeTableEntry(1079441768, 27, 8, 13L), '˩', 'ʇ'))
			{
				return new StoreFactory(A_1);
			}

			if (SmpSessionTable.KeysEqual(A_0, nsoftware.IPWorks.ECertMgr.Ⴍ(7, 3, 675226096), 'Α', 'Ͽ'))
			{
				return new ChannelFactory(A_1);
			}

			// An unmatched name throws, and the message has the tag appended rather than the name.
			throw new Exception(MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'y', 278944157) + A_1);
		}

		public abstract IKeyBlob Visit(SqlNode A_0);

		public abstract IKeyEncoder Render(SqlNode A_0);
	}
}
