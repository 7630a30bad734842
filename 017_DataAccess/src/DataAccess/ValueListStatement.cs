/*
 * Checks that the tokenizer's last token matches one of a fixed set of expected values, and throws
 * with that token's value if it matches none of them. The constructor reads no further tokens, so
 * values and text stay unset; only Copy assigns them, from a source statement. Clone follows the
 * same pattern as the other statements: a private constructor, then Copy. A nested holder keeps
 * metadata and result items as plain fields.
 */
using System;

using EvdeFen.Sql;

using MySQL.Core;

using nsoftware.IPWorks;

using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;

namespace DataAccess
{
	internal sealed class ValueListStatement : SqlStatement
	{
		private string[] values;
		private string text;

		public ValueListStatement(SqlTokenizer tokenizer, Dialect dialect) : base(dialect)
		{
			SqlToken t = tokenizer.LastToken();

			// The first comparison is tested on its own; when it matches, the other comparisons
			// are skipped and construction succeeds.
			if (!CbcCipher.ObjectsEqual<object, object>(t, ECertMgr.DecodeString(6, 7, 675244318), 247, 221))
			{
				if (!CbcCipher.ObjectsEqual<object, object>(t, ResponseParser.DecodeStringAlternate(3, 333523483, '\u0088'), 48, 26)
					&& !CbcCipher.ObjectsEqual<object, object>(t, toitalic.DecodeString(991528136, '"', 8), 79, 101)
					&& !CbcCipher.ObjectsEqual<object, object>(t, ConnectionOption.DecodeString(15, 1116065520, 3), 384, 426)
					&& !CbcCipher.ObjectsEqual<object, object>(t, DaemonDataSourceFactory.ResolveName('\u0002', 3, 1485120488, typeof(ColumnNameResolver)), 628, 606)
					&& !CbcCipher.ObjectsEqual<object, object>(t, ResponseParser.DecodeStringAlternate(3, 333530286, 'G'), 188, 150))
				{
					throw MySqlExceptions.Exception(ConnectionOption.DecodeString(5, 1116065529, 1), MIMEPart.DecodeString(null, 1, '^', 278937768), new object[] { t.Value });
				}
			}
		}

		private ValueListStatement() : base(null)
		{
		}

		#region methods
		/// <summary>
		/// Copies the state of the <param name="v"></param> instance into this instance.
		/// </summary>
		/// <param name="v">The source object for the copy.</param>
		protected override void Copy(SqlStatement v)
		{
			base.Copy(v);
			ValueListStatement source = (ValueListStatement)(object)v;
			text = (source as ValueListStatement).text;
			// The array reference is shared with the source rather than copied, so changing an
			// element affects both statements.
			values = (source as ValueListStatement).values;
		}
		public override void Accept(ISqlQueryVisitor visitor)
		{
		}
		public override object Clone()
		{
			SqlStatement clone = new ValueListStatement();
			(clone as ValueListStatement).Copy((SqlStatement)(object)this);
			return (clone as ValueListStatement);
		}
		#endregion

		internal sealed class ResultHolder
		{
			internal MetaInfo[] MetaInfos;
			internal JavaArrayList<MIRORELItem> ResultItems;

			internal ResultHolder()
			{
			}
		}
	}
}
