/*
 * Wraps another IResultSet and forwards navigation, value, count and watcher calls to it
 * unchanged. Only GetMetadata adds behaviour: on its first call it builds a column description
 * array and caches it for every later call. When neither a column collection nor column
 * definitions were supplied, it may enlarge the reported size of some columns. Otherwise it
 * overrides the key flag, data type, size and scale of each column from a matching definition or
 * collection entry.
 */
using EvdeFen.Sql;

namespace DataAccess
{
		internal sealed class ResultSetWrapper2 : IResultSet
		{
			private SqlCollection<SqlColumnDefinition> columnDefinitions;
			private ColumnInfo[] metadata;
			private IResultSet resultSet;
			private MelmeTro.core.ColumnCollection columns;
			/// <summary>
			/// Only consulted when both columns and columnDefinitions are null; zero or a negative
			/// value turns off the size widening in GetMetadata.
			/// </summary>
			private int maxColumnSize;

			public ResultSetWrapper2(IResultSet resultSet, global::MelmeTro.core.ColumnCollection columns, SqlCollection<SqlColumnDefinition> columnDefinitions, int maxColumnSize)
			{
				this.resultSet = resultSet;
				this.columns = columns;
				this.columnDefinitions = columnDefinitions;
				// Null marks the metadata as not yet built; GetMetadata fills it once, so later
				// changes in the inner result set's metadata are not picked up.
				this.metadata = null;
				this.maxColumnSize = maxColumnSize;
			}
			public void Close() => this.resultSet.Close();
			public bool Absolute(int row)
			{
				IResultSet resultSet = this.resultSet;
				return resultSet.Absolute(row);
			}

			public bool Next()
			{
				IResultSet resultSet = this.resultSet;
				return resultSet.Next();
			}

			public bool Previous()
			{
				IResultSet resultSet = this.resultSet;
				return resultSet.Previous();
			}

			public object GetValue(int column)
			{
				IResultSet resultSet = this.resultSet;
				return resultSet.GetValue(column);
			}

			public object GetValue(int column, int index)
			{
				IResultSet resultSet = this.resultSet;
				return resultSet.GetValue(column, index);
			}

			public int GetColumnCount()
			{
				IResultSet resultSet = this.resultSet;
				return resultSet.GetColumnCount();
			}

			public int GetRowsAffected()
			{
				IResultSet resultSet = this.resultSet;
				return resultSet.GetRowsAffected();
			}

			public void AddNextPageWatcher(INextPageWatcher watcher)
			{
				IResultSet resultSet = this.resultSet;
				resultSet.AddNextPageWatcher(watcher);
			}

			public ColumnInfo[] GetMetadata()
			{
				// After the first build the cached array is returned as is, even if it is empty.
				if (this.metadata == null)
				{
					// Supplying either override source switches to the override branch below; the
					// maxColumnSize widening then never happens.
					if (this.columns == null && this.columnDefinitions == null)
					{
						this.metadata = this.resultSet.GetMetadata();
						if (this.maxColumnSize > 0)
						{
							ColumnInfo[] columnInfos = this.metadata;
							MelmeTro.core.j2cs.JavaArrayList<ColumnInfo> javaArrayList = new MelmeTro.core.j2cs.JavaArrayList<ColumnInfo>();
							for (int i = 0; i < columnInfos.Length; i++)
							{
								ColumnInfo columnInfo = columnInfos[i];
								// Only non-key columns with data type 16 and a size above the
								// limit are rebuilt with size int.MaxValue. For example, with
								// maxColumnSize 100 a size-200 column reports int.MaxValue, while
								// a size-50 column or a key column keeps its size.
								if (columnInfo.GetDataType() == 16 && !columnInfo.GetIsKey() && columnInfo.GetColumnSize() > this.maxColumnSize)
								{
									// Every other field is copied from the source column; only the
									// column size is replaced.
									javaArrayList.Add(new MetaInfo(columnInfo.GetOrdinal(), columnInfo.GetCatalogName(), columnInfo.GetSchemaName(), columnInfo.GetTableName(), columnInfo.GetTableAlias(), columnInfo.GetColumnName(), columnInfo.GetColumnAlias(), columnInfo.GetDataType(), columnInfo.GetBinaryDataType(), int.MaxValue, columnInfo.GetPrecision(), columnInfo.GetScale(), columnInfo.GetIsDbGenerated(), columnInfo.GetIsOwnedByDB(), columnInfo.GetIsHidden(), columnInfo.GetIsNullable(), columnInfo.GetIsReadonly(), columnInfo.GetIsKey(), columnInfo.GetIsAutoIncrement(), columnInfo.GetDescription(), columnInfo.GetReference(), InfoUtilities.CloneExtraInfo(columnInfo)));
								}
								else
								{
									javaArrayList.Add(columnInfo);
								}
							}
							this.metadata = javaArrayList.ToArray();
						}
					}
					else
					{
						ColumnInfo[] metadata2 = this.resultSet.GetMetadata();
						MelmeTro.core.j2cs.JavaArrayList<ColumnInfo> javaArrayList2 = new MelmeTro.core.j2cs.JavaArrayList<ColumnInfo>();
						for (int i = 0; i < metadata2.Length; i++)
						{
							ColumnInfo columnInfo = metadata2[i];
							// Definitions are matched by column name ignoring case; the collection
							// lookup below uses the same name.
							SqlColumnDefinition definition = this.FindColumnDefinition(columnInfo.GetColumnName());
							ColumnInfo columnInfo2 = null;
							if (this.columns != null && this.columns.Exists(columnInfo.GetColumnName()))
							{
								columnInfo2 = this.columns.GetItem(columnInfo.GetColumnName());
							}
							// A column passes through untouched when it has no definition and
							// either no collection entry or an entry that agrees on the key flag.
							// Any definition, even one with all fields empty, forces a rebuilt
							// entry.
							if (definition == null && (columnInfo2 == null || columnInfo.GetIsKey() == columnInfo2.GetIsKey()))
							{
								javaArrayList2.Add(columnInfo);
							}
							else
							{
								bool isKey;
								// Precedence for the key flag is definition, then collection
								// entry, then the inner result set's own value.
								if (definition != null)
								{
									isKey = definition.IsKey;
								}
								else if (columnInfo2 != null)
								{
									isKey = columnInfo2.GetIsKey();
								}
								else
								{
									isKey = columnInfo.GetIsKey();
								}
								int num4;
								// A null or empty string in the definition means keep the inner
								// result set's value; the same rule holds for size and scale
								// below.
								if (definition == null || MelmeTro.core.Utilities.IsNullOrEmpty(definition.DataType))
								{
									num4 = columnInfo.GetDataType();
								}
								else
								{
									num4 = MelmeTro.core.MetadataUtil.GetTypeCode(definition.DataType);
								}
								int num5;
								if (definition == null || MelmeTro.core.Utilities.IsNullOrEmpty(definition.ColumnSize))
								{
									num5 = columnInfo.GetColumnSize();
								}
								else
								{
									num5 = MelmeTro.core.Utilities.GetValueAsInt(definition.ColumnSize, 255);
								}
								int num3;
								if (definition == null || MelmeTro.core.Utilities.IsNullOrEmpty(definition.Scale))
								{
									num3 = columnInfo.GetScale();
								}
								else
								{
									num3 = MelmeTro.core.Utilities.GetValueAsInt(definition.Scale, 0);
								}
								// Only type, size, scale and key flag can differ from the source
								// column; precision, nullability and the other flags are copied as
								// reported.
								javaArrayList2.Add(new MetaInfo(columnInfo.GetOrdinal(), columnInfo.GetCatalogName(), columnInfo.GetSchemaName(), columnInfo.GetTableName(), columnInfo.GetTableAlias(), columnInfo.GetColumnName(), columnInfo.GetColumnAlias(), num4, columnInfo.GetBinaryDataType(), num5, columnInfo.GetPrecision(), num3, columnInfo.GetIsDbGenerated(), columnInfo.GetIsOwnedByDB(), columnInfo.GetIsHidden(), columnInfo.GetIsNullable(), columnInfo.GetIsReadonly(), isKey, columnInfo.GetIsAutoIncrement(), columnInfo.GetDescription(), columnInfo.GetReference(), InfoUtilities.CloneExtraInfo(columnInfo)));
							}
						}
						this.metadata = javaArrayList2.ToArray();
					}
				}
				return this.metadata;
			}

			/// <summary>
			/// Returns the first definition whose name matches ignoring case, so with duplicate
			/// names the earliest one wins; returns null when there are no definitions or none
			/// match.
			/// </summary>
			private SqlColumnDefinition FindColumnDefinition(string columnName)
			{
				if (this.columnDefinitions == null)
				{
					return null;
				}
				foreach (SqlColumnDefinition definition in this.columnDefinitions)
				{
					if (MelmeTro.core.Utilities.EqualIgnoreCase(columnName, definition.ColumnName))
					{
						return definition;
					}
				}
				return null;
			}
		}
}
