/*
 * Renames result-set columns when the schema transform event fires. For each column it takes the
 * alias, or the column name if there is no alias. It may then pass that name through a normalizer
 * that is given the names produced so far, and then through a translator built from the configured
 * prefix. It builds new column metadata around the result. The level, flag and prefix setters only
 * store values that FireTransformSchema reads when it runs, so they must be called first. The row
 * event does nothing, so rows pass through unchanged.
 */
using EvdeFen.Sql;
using nsoftware.IPWorks;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using System;
using System.Runtime.CompilerServices;
namespace DataAccess
{
	internal sealed partial class SchemaColumnRenamer : ITransformEvents
	{
		private bool enabled;
		/// <summary>
		/// Position holds the level and Text holds the prefix pattern; the constructor starts them
		/// at 0 and null.
		/// </summary>
		private DefaultEIMAPEvents.ParseState settings = new DefaultEIMAPEvents.ParseState();
		public SchemaColumnRenamer()
		{
			settings.Position = 0;
			enabled = false;
			settings.Text = null;
		}

		public void SetLevel(int level)
		{
			settings.Position = level;
		}

		public void SetEnabled(bool value)
		{
			enabled = value;
		}

		public void SetNamePrefix(string prefix)
		{
			settings.Text = prefix;
		}

		public void FireTransformSchema(TransformEventArgs args)
		{
			// Normalization runs when the level is positive or the flag is set. For example, level
			// 0, flag false and no prefix takes the early return and hands back the original
			// column array itself.
			bool normalize = settings.Position > 0 || enabled;
			bool hasPattern = !MelmeTro.core.Utilities.IsNullOrEmpty(settings.Text);
			if (!normalize && !hasPattern)
			{
				args.TransformedColumns = args.Columns;
				return;
			}
			int count = args.Columns.Length;
			args.TransformedColumns = new ColumnInfo[count];
			// These helpers are created lazily, at most once per call. The names table is shared
			// across the loop, so each column is normalized against those handled before it.
			PatternParser parser = null;
			JavaHashtable<string, string> names = null;
			SqlTable table = null;
			for (int index = 0; index < count; index++)
			{
				ColumnInfo column = args.Columns[index];
				string name = (column.GetColumnAlias() != null) ? column.GetColumnAlias() : column.GetColumnName();
				if (normalize)
				{
					if (names == null)
					{
						names = new JavaHashtable<string, string>();
					}
					if (table == null)
					{
						table = new SqlTable(ResponseParser.DecodeStringAlternate(3, 333513041, 'á'));
					}
					name = ColumnNameNormalizer.TrimIdentityName(names, table, name, settings.Position, enabled);
					// Records the normalized name under a key made from the table's full name, two
					// decoded strings and the lowercased name, so that the normalizer sees it when
					// it handles later columns.
					names.Put(EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(table.GetFullName(), MelmeTro.Formatters.toitalic.Ⴃ(991545759, '\u001B', 5), MelmeTro.core.Utilities.ToLower(name), StringResolver.DecodeString(12L, null, 994157583, 2), 'Ư', 'Ƴ'), name);
				}
				if (hasPattern)
				{
					if (parser == null)
					{
						parser = new PatternParser(settings.Text);
					}
					name = parser.Translate(name);
				}
				// The ordinal, table name, table alias and column name are kept; only the
				// resulting name differs from the source column.
				args.TransformedColumns[index] = MetaInfo.CreateFrom(column.GetOrdinal(), column.GetTableName(), column.GetTableAlias(), column.GetColumnName(), name, column);
			}
		}

		public void FireTransformRows(TransformEventArgs args)
		{
		}

		/// <summary>
		/// Registers the resource resolver once, before any instance is used.
		/// </summary>
		static SchemaColumnRenamer()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
