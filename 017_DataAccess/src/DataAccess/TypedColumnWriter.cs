/*
 * Works like TypedColumnReader with three names: the static constructor computes aliasNames, and
 * each instance registers a provider for each recognised name in Tables, where CreateTable returns
 * it or null.
 */
using System;

using MelmeTro.core;
using EvdeFen.Sql;

namespace DataAccess
{
	internal sealed class TypedColumnWriter : ResultSetBase2
	{
		private readonly MelmeTro.core.MIRORELInfoContext context;

		public static string[] aliasNames;

		public TypedColumnWriter(MelmeTro.core.MIRORELInfoContext mirorelContext, DataSourceRegistry info) : base(info)
		{
			this.context = mirorelContext;
			// Each element is read as IComparable and cast back to string, so any non-string
			// element would throw here.
			foreach (IComparable text in TypedColumnWriter.aliasNames)
			{
				this.RegisterTable((string)text);
			}
		}

		private void RegisterTable(string text)
		{
			// Typed object, so the provider check below needs "as" to get the ResultSetProvider
			// back.
			object sqlelement = null;
			EvdeFen.Sql.ColumnInfo[] columns = (EvdeFen.Sql.ColumnInfo[])this.context.GetColumns(null, TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.LogicalOperator), 4, 1094169709), text);
			if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(text, ReturnValueCommand.DecodeTableEntry(1079432827, 15, 0, 14L)))
			{
				sqlelement = new ProcedureResultSet(this.Host, columns);
			}
			else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(text, MelmeTro.Formatters.toitalic.Ⴃ(991558798, 'á', 2)))
			{
				sqlelement = new TableResultSet(this.Host, columns);
			}
			else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(text, ResponseParser.DecodeStringFromTable(2, 851934389, 'p')))
			{
				sqlelement = new ProcedureParameterTable(this.Host, columns);
			}
			// Null here means no branch matched, and the name gets no entry.
			if (sqlelement as ResultSetProvider == null)
			{
				return;
			}
			this.Tables.Put(text, sqlelement as ResultSetProvider);
		}

		public override ResultSetProvider CreateTable(string text)
		{
			if (!this.Tables.ContainsKey(text))
			{
				return null;
			}
			object table = this.Tables.Lookup(text);
			// The direct cast throws if the stored value is not a ResultSetProvider, where the
			// reader's "as" would return null instead.
			return (ResultSetProvider)table;
		}

		static TypedColumnWriter()
		{
			// Called before aliasNames is built, matching the reader's static constructor.
			QueryNormalizer2.RegisterResourceResolver();
			aliasNames = new string[]
			{
				ReturnValueCommand.DecodeTableEntry(1079432826, 27, 1, 12L),
				MelmeTro.Formatters.toitalic.Ⴃ(991558792, 'v', 4),
				ResponseParser.DecodeStringFromTable(6, 851934385, 'O')
			};
		}
	}
}
