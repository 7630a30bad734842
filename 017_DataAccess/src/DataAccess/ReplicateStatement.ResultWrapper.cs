/*
 * Advances the wrapped result set by one row and, when a row exists, copies its optional
 * LastUpdateDate, SequenceNumber and Id columns, found by name, into Timestamp, Revision and
 * Label.
 */
using System;
using System.Data;
using System.Xml.XPath;

using MelmeTro.core;
using MelmeTro;

using EvdeFen.Sql;

namespace DataAccess
{
	sealed partial class ReplicateStatement : EvdeFenStatement
	{
		sealed partial class ResultWrapper
		{
			public void ReadRow()
			{
				// With no further row, all three properties keep their earlier values.
				if (!resultSet.Next())
				{
					return;
				}

				ColumnCollection columns = new ColumnCollection(resultSet.GetMetadata());
				int index = columns.IndexOf("LastUpdateDate", null);
				if (index > -1)
				{
					Object value = resultSet.GetValue(index, 6);
					// A null value leaves Timestamp as it was.
					if (value != null)
					{
						Timestamp = (MIRORELDateTime)value;
					}
				}

				index = columns.IndexOf("SequenceNumber", null);
				if (index > -1)
				{
					Object value = resultSet.GetValue(index, 11);
					if (value != null)
					{
						Revision = (int)value;
					}
				}

				index = columns.IndexOf("Id", null);
				if (index > -1)
				{
					// Unlike the fields above, Label is assigned even when the value is null.
					Label = (String)resultSet.GetValue(index, 16);
				}
			}
		}
	}
}
