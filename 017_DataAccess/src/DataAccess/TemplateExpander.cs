/*
 * Replaces each of a fixed set of sixteen tokens in a string with a value that a subclass
 * supplies. The static constructor fills the token array once, before any expansion runs.
 * ResolveString then walks that array in order. For each token it finds, it asks the abstract
 * ResolveToken for a value and substitutes that value.
 */
using System;

namespace DataAccess
{
	internal abstract class TemplateExpander : IStringResolver
	{
		private static string[] tokens;

		public string ResolveString(string a)
		{
			// Tokens are tried in array order against the already-updated string, so a replacement
			// value that contains a later token is expanded again when that later token's turn
			// comes.
			for (var b = 0; b < TemplateExpander.tokens.Length; b++)
			{
				if (MelmeTro.core.Utilities.Contains(a, TemplateExpander.tokens[b], true))
				{
					// ResolveToken is only called for tokens actually present, so an absent token
					// never triggers a lookup.
					var c = this.ResolveToken(TemplateExpander.tokens[b]);
					a = MelmeTro.core.Utilities.ReplaceString(a, TemplateExpander.tokens[b], c);
				}
			}
			return a;
		}

		protected internal abstract string ResolveToken(string p0);

		static TemplateExpander()
		{
			// Each of the sixteen slots is filled by a decoding helper with fixed arguments. The
			// array is assigned to the shared field only after every slot is set.
			var a = new string[16];
			a[0] = DaemonDataSourceFactory.ResolveName('7', 4, 1485122097, typeof(QueryExecutor));
			a[1] = ReturnValueCommand.DecodeTableEntry(1079448920, 12, 4, 0L);
			a[2] = ResponseParser.DecodeStringAlternate(3, 333527720, 'û');
			a[3] = nsoftware.IPWorks.ECertMgr.DecodeString(7, 0, 675277586);
			a[4] = MelmeTro.Formatters.toitalic.DecodeString(991530196, '¢', 5);
			a[5] = DaemonDataSourceFactory.ResolveName('±', 0, 1485122073, typeof(NativeMethods));
			a[6] = ReturnValueCommand.DecodeTableEntry(1079448945, 6, 6, 5L);
			a[7] = ResponseParser.DecodeStringAlternate(6, 333528399, '\u0090');
			a[8] = nsoftware.IPWorks.ECertMgr.DecodeString(11, 4, 675277623);
			a[9] = MelmeTro.core.ConnectionOption.DecodeString(1, 1116035605, 0);
			a[10] = MelmeTro.Formatters.toitalic.DecodeString(991530226, '\u0099', 3);
			a[11] = ResponseParser.DecodeStringFromTable(4, 851940697, 'Å');
			a[12] = DaemonDataSourceFactory.ResolveName('9', 6, 1485122174, typeof(MelmeTro.core.AuthException));
			a[13] = StringResolver.DecodeString(9L, null, 994173352, 2);
			a[14] = ReturnValueCommand.DecodeTableEntry(1079449012, 7, 3, 3L);
			a[15] = MelmeTro.core.MIMEPart.DecodeString(null, 3, '}', 278977065);
			TemplateExpander.tokens = a;
		}

		protected TemplateExpander() : base()
		{
		}
	}
}
