using System;
using System.Collections.Generic;

namespace EvdeFen.Sql
{
	public partial class SqlParser
	{
		/// <summary>
		/// Rewrites the statement in place with the normalizer's steps for the given options;
		/// metadata, when given, lets the steps look up table columns.
		/// </summary>
		public void Normalize(NormalizationOption options, IDataMetadata metadata)
		{
			if (statement == null || options == null)
			{
				return;
			}
			new DataAccess.SqlNormalizer(options, metadata, new List<Exception>()).Normalize(statement);
		}

		/// <summary>
		/// Normalizes with the rewrites the connection is configured for (DbOptions
		/// NormalizationOptions, given as option names or as a NormalizationOption); a connection
		/// that serves metadata lends it to the steps.
		/// </summary>
		public static void Normalize(SqlParser parser, IDataConnection connection)
		{
			if (parser == null || connection == null)
			{
				return;
			}
			object configured = connection.GetDbOption(DbOptions.NormalizationOptions);
			NormalizationOption options = configured as NormalizationOption;
			if (options == null)
			{
				options = NormalizationOption.BuildNormalizationOption(configured as string[] ?? NormalizationOption.DEFAULT_NORMALIZATIONS);
			}
			parser.Normalize(options, connection as IDataMetadata);
		}
	}
}
