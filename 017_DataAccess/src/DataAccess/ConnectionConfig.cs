/*
 * Builds a setting from a parsed tree node and decides at run time whether it applies to a feed
 * context. The constructor reads each named setting of the node into path tokenizers or a host
 * string, and rejects any name it does not know. Exactly one of the primary path and the condition
 * path must be given. Matching then uses the condition when it exists, or falls back to the base
 * class match.
 */
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed class ConnectionConfig : ConnectionSettings
	{
		/// <summary>
		/// Shared by every instance and assigned in the static constructor; each constructor uses
		/// it to build the result text for its node.
		/// </summary>
		internal static ConnectionOptions Defaults2;

		private string resultText = null;

		private PathTokenizer condition = null;

		public ConnectionConfig(TreeNode node)
			: base()
		{
			Node = node;
			resultText = Defaults2.BuildQueryText(node);
			Successor = null;
			// Setting names are compared case-insensitively, and a later duplicate name overwrites
			// the earlier value.
			for (object enumeration = Node.values.Elements(); ((JavaEnumeration)enumeration).HasMoreElements(); )
			{
				ConnectionSetting setting = (ConnectionSetting)((JavaEnumeration)enumeration).NextElement();
				object name = setting.GetName();
				object value = setting.GetDescription();
				if (Converter.GetEqualsIgnoreCase(name as string, StringResolver.DecodeString(15L, null, 994156096, 0)))
				{
					base.Primary = new PathTokenizer(value as string, Node);
				}
				else if (Converter.GetEqualsIgnoreCase(name as string, nsoftware.IPWorks.ECertMgr.Ⴍ(6, 8, 675264273)))
				{
					Secondary = new PathTokenizer(value as string, Node);
				}
				else if (Converter.GetEqualsIgnoreCase(name as string, ReturnValueCommand.DecodeTableEntry(1079494627, 10, 6, 15L)))
				{
					Host = value as string;
				}
				else if (Converter.GetEqualsIgnoreCase(name as string, MelmeTro.core.ConnectionOption.DecodeString(8, 1116022929, 5)))
				{
					this.condition = new PathTokenizer(value as string, Node);
				}
				else
				{
					// Any setting name outside the four accepted ones aborts construction, and the
					// exception carries the offending name.
					throw new QueryException(resultText, ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'D', 278985571), name as string, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.captcha), 7, 1094158633), '\u01FF', 405), Node);
				}
			}
			// Mode is a fixed value, set the same way whatever settings the node holds.
			Mode = MelmeTro.core.ConnectionOption.DecodeString(3, 1116039042, 0);
			// The primary path and the condition are mutually exclusive: having neither or both
			// throws.
			if (this.condition == null && base.Primary == null)
			{
				throw new QueryException(resultText, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079499199, 17, 8, 7L), resultText, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.SQLBrokerAdvancedInfo), 1, 1094158639), '\u03DB', 945), Node);
			}
			if (base.Primary != null && this.condition != null)
			{
				throw new QueryException(resultText, ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.ConnectionOption.DecodeString(1, 1116039054, 7), resultText, TDS.Core.TDS_Token.DecodeCachedString(typeof(QueryNormalizer4), 8, 1094158630), '\u034D', 807), Node);
			}
		}

		protected internal override bool Matches(FeedContext context)
		{
			return EvaluateCondition(this, context);
		}

		/// <summary>
		/// With no condition, the base match decides. Otherwise the condition is read against the
		/// context, and a non-string result yields false.
		/// </summary>
		public static bool EvaluateCondition(ConnectionConfig config, FeedContext context)
		{
			if (config.condition == null)
			{
				return ConnectionSettings.EvaluateMatch(config, context);
			}
			object value = config.condition.ReadSegment(context);
			if (!(value is string))
			{
				return false;
			}
			// A value equal to this first constant yields false. Any other value matches unless it
			// equals the second constant, ignoring case.
			if (SmpSessionTable.KeysEqual<string, string>(value as string, ResponseParser.DecodeStringAlternate(8, 333513050, 'i'), 'P', '>'))
			{
				return false;
			}
			return !Converter.GetEqualsIgnoreCase(value as string, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.IPbkdfEvents), 5, 1094166854));
		}

		public override string GetResultText()
		{
			return resultText;
		}

		/// <summary>
		/// Writes a header, then eight fields in a fixed order with the condition last, then closes
		/// the block.
		/// </summary>
		protected internal override void WriteFields(QueryFormatter formatter)
		{
			formatter.Append2(MelmeTro.core.ConnectionOption.DecodeString(6, 1116039117, 3));
			object[] array = new object[8];
			array[0] = this.GetResultText();
			array[1] = Secondary;
			array[2] = base.Primary;
			array[3] = Mode;
			array[4] = Fallback;
			array[5] = Filter;
			array[6] = Host;
			array[7] = this.condition;
			formatter.AppendValues(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.ICredentialRetriever), 0, 1094187965), array).Append2(ResponseParser.DecodeStringAlternate(6, 333517656, 'ß'));
			formatter.AppendCurrent().Append2(MelmeTro.Formatters.toitalic.Ⴃ(991532420, 'Â', 1)).AppendNewLine().EndBlock();
		}

		/// <summary>
		/// The resource resolver is registered before Defaults2 is built, because its arguments are
		/// decoded strings.
		/// </summary>
		static ConnectionConfig()
		{
			QueryNormalizer2.RegisterResourceResolver();
			Defaults2 = new ConnectionOptions(MelmeTro.Formatters.toitalic.Ⴃ(991532448, 'Ú', 8), MelmeTro.core.MIMEPart.Ⴃ(null, 1, '¿', 278985973), MelmeTro.Formatters.toitalic.Ⴃ(991532449, '\\', 1), MelmeTro.core.MIMEPart.Ⴃ(null, 4, '}', 278985924), new string[0]);
		}
	}
}
