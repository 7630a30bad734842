/*
 * Two unrelated helpers share this namespace. AesEnvelope seals data under a fresh random content
 * key, wraps that key under the caller's key, and packs IV, wrapped key and ciphertext into one
 * array that Decrypt slices apart again. SqlWildcardResolver rewrites parsed SELECT statements so
 * that wildcard columns become explicit column lists. It works from either result-set metadata
 * (ExpandWildcards with BuildWildcardMap) or a table-to-columns map (ResolveParser down to
 * ExpandStatement and ExpandTable). Rewritten statements are rebuilt as new objects and wrapped in
 * a new parser that keeps the original text and statement type; when nothing needs expanding, the
 * input parser is returned as is.
 */
namespace App.Messaging {
	internal class AesEnvelope {
		/// <summary>
		/// Sets the length of every IV and of the IV slice at the front of an envelope.
		/// </summary>
		public const int BlockSize = 16; // 0x00000010

		/// <summary>
		/// Sets the length of the random content key, the size of the wrapped-key slice, and the
		/// chunk size Run feeds to the codec.
		/// </summary>
		public const int KeyLength = 32; // 0x00000020

		/// <summary>
		/// Passed by name to CryptoHelper.CreateSymmetricAlgorithm each time a cipher is built.
		/// </summary>
		public const string AlgorithmName = "AES256";

		/// <summary>
		/// Envelope layout is [16-byte IV for the key wrap][32-byte wrapped content key][data
		/// ciphertext], so Decrypt can find every part by fixed offsets.
		/// </summary>
		public byte[] Encrypt(byte[] key, byte[] data) {
			byte[] array = new byte[BlockSize];

			// A new content key is drawn on every call, so encrypting the same data twice yields
			// different envelopes.
			byte[] bytes = this.RandomBytes(KeyLength); 

			byte[] bytes2 = this.RandomBytes(BlockSize);

			// The data is encrypted under the content key, not under the caller's key; the
			// caller's key only ever encrypts the 32 content-key bytes.
			byte[] array2 = EncryptBytes(bytes, array, data);

			// Run sizes its output to its input, so the wrapped key stays exactly KeyLength bytes,
			// which is what Decrypt's fixed slice at offset 16 relies on.
			byte[] array3 = EncryptBytes(key, bytes2, bytes);

			return Concat(bytes2, array3, array2);
		}

		/// <summary>
		/// Reverses Encrypt: it unwraps the content key with the caller's key and the stored IV,
		/// then decrypts the rest with that content key.
		/// </summary>
		public byte[] Decrypt(byte[] key, byte[] envelope) {
			byte[] array = new byte[BlockSize];

			byte[] iv = this.Slice(envelope, 0, BlockSize);

			byte[] array2 = this.Slice(envelope, BlockSize, KeyLength);

			// Offset 48 is BlockSize + KeyLength; for an 80-byte envelope the data slice is 80 -
			// 16 - 32 = 32 bytes. An envelope shorter than 48 bytes gives a negative length, and
			// creating the array in Slice then throws OverflowException.
			byte[] array3 = this.Slice(envelope, 48, envelope.Length - BlockSize - KeyLength);

			byte[] array4 = DecryptBytes(key, iv, array2);

			// The IV here must be the same value Encrypt used for the data layer, which is why
			// both methods build it the same way.
			return DecryptBytes(array4, array, array3);
		}

		private byte[] RandomBytes(int length) {
			return CryptoHelper.GenerateRandomBytes(length);
		}

		/// <summary>
		/// Writes the three arrays back to back in argument order; the result length is the sum of
		/// the three lengths.
		/// </summary>
		private byte[] Concat(byte[] first, byte[] second, byte[] third) {
			byte[] array = new byte[first.Length + second.Length + third.Length];
			ArrayUtil.Copy(first, 0, array, 0, first.Length);
			ArrayUtil.Copy(second, 0, array, first.Length, second.Length);
			ArrayUtil.Copy(third, 0, array, first.Length + second.Length, third.Length);
			return array;
		}

		/// <summary>
		/// Copies length bytes starting at offset into a new array, so the slices do not share
		/// storage with the envelope.
		/// </summary>
		private byte[] Slice(byte[] source, int offset, int length) {
			byte[] array = new byte[length];
			ArrayUtil.Copy(source, offset, array, 0, length);
			return array;
		}

		/// <summary>
		/// The codec is disposed when the using block ends, so each call builds and releases its
		/// own cipher and transform.
		/// </summary>
		private byte[] EncryptBytes(byte[] key, byte[] iv, byte[] input) {
			using (IBlockCodec codec = CreateCipher().CreateEncryptor(key, iv)) {
				return Run(input, codec);
			}
		}

		private byte[] DecryptBytes(byte[] key, byte[] iv, byte[] input) {
			using (IBlockCodec codec = CreateCipher().CreateDecryptor(key, iv)) {
				return Run(input, codec);
			}
		}

		/// <summary>
		/// Builds a new algorithm object on every call, so encryptors and decryptors never share
		/// mutable state; padding and mode are set the same way for both directions.
		/// </summary>
		private SymmetricCipher2 CreateCipher() {
			SymmetricCipher2 obj = CryptoHelper.CreateSymmetricAlgorithm(AlgorithmName);
			obj.Padding = ResultState.Active;
			obj.Mode = ReportKind.Errors;
			return obj;
		}

		/// <summary>
		/// Feeds the input to the codec in 32-byte chunks and finishes with ProcessBlock on the
		/// remainder. The output buffer is exactly input.Length long. For an 80-byte input, two
		/// chunks cover 0..63, and the final 16 bytes go through ProcessBlock and are copied to
		/// num3.
		/// </summary>
		private byte[] Run(byte[] input, IBlockCodec codec) {
			byte[] array = new byte[input.Length];
			int num = input.Length;
			int num2 = 0;
			int num3 = 0;

			// The condition is strictly greater, so at least one byte, and up to a full 32-byte
			// chunk, is always left for the final ProcessBlock call; an input of exactly 32 bytes
			// skips the loop.
			while (num > KeyLength) {
				int num4 = codec.Transform(input, num2, KeyLength, array, num3);
				num -= KeyLength;
				num2 += KeyLength;
				// The output offset moves by what Transform reports, not by the chunk size, so a
				// codec that holds bytes back is accounted for.
				num3 += num4;
			}

			// Only num bytes of the final block's output are copied, which keeps the total length
			// equal to the input length.
			ArrayUtil.Copy(codec.ProcessBlock(input, num2, num), 0, array, num3, num);
			return array;
		}
	}

	internal sealed class SqlWildcardResolver {
		/// <summary>
		/// Equivalent to ResolveParser with no column map, so the map is taken from
		/// statement.GetColumnMap() when expansion happens.
		/// </summary>
		public static EvdeFen.Sql.SqlParser ResolveWithSchema(EvdeFen.Sql.SqlParser sqlParser, StatementBase statement) {
			return ResolveParser(sqlParser, null, statement);
		}

		/// <summary>
		/// Expands wildcards using result-set metadata. Only a top-level plain SELECT is rebuilt; a
		/// union, or a SELECT that NeedsExpansion rejects, is returned as the original parser.
		/// </summary>
		public static EvdeFen.Sql.SqlParser ExpandWildcards(EvdeFen.Sql.SqlParser sqlParser, EvdeFen.Sql.IResultSet resultSet) {
			if (sqlParser.GetSelect() != null) {
				ItemList<EvdeFen.Sql.SqlColumn> wildcardColumns = new ItemList<EvdeFen.Sql.SqlColumn>();
				// Fills wildcardColumns as a side effect: a bare * is replaced there by one
				// table-qualified wildcard per FROM and join table, which the unqualified branch
				// below walks.
				KeyValueMap<string, ColumnInfoCollection> asteriskInfo = BuildWildcardMap(sqlParser.GetSelect(), resultSet, wildcardColumns);

				if (sqlParser.GetSelect() != null && NeedsExpansion(sqlParser.GetSelect())) {
					EvdeFen.Sql.SqlQueryStatement select = sqlParser.GetSelect();

					if (select is EvdeFen.Sql.SqlSelectStatement) {
						EvdeFen.Sql.SqlSelectStatement selectStatement = (EvdeFen.Sql.SqlSelectStatement)select;
						EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns = selectStatement.GetColumns();
						EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> sqlCollection = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();

						for (int i = 0; i < columns.Size(); i++) {
							EvdeFen.Sql.SqlColumn sqlColumn = columns.Get(i);

							// Qualified wildcards use the column aliases from the metadata, while
							// the bare-* branch uses column names; non-wildcard columns are copied
							// through in their original position.
							if (sqlColumn is EvdeFen.Sql.SqlWildcardColumn) {
								EvdeFen.Sql.SqlTable ownerTable = sqlColumn.GetTable();

								if (ownerTable != null) {
									// Keys in asteriskInfo are lowercase valid names, so the
									// lookup is lowercased to match. A table with no entry
									// contributes no columns and the wildcard simply disappears.
									string key = StringUtil.ToLower(ownerTable.GetValidName());

									if (asteriskInfo.ContainsKey(key)) {
										ColumnInfoCollection actualColumnList = asteriskInfo.Get(key);

										for (int j = 0; j < actualColumnList.GetCount(); j++) {
											sqlCollection.Add(new EvdeFen.Sql.SqlGeneralColumn(ownerTable, actualColumnList.ColumnAliasAt(j)));
										}
									}
								} else {
									using (ItemEnumerator2<EvdeFen.Sql.SqlColumn> wildcardsEnum = wildcardColumns.Iterate()) {
										while (wildcardsEnum.MoveNext()) {
											EvdeFen.Sql.SqlColumn wildcard = wildcardsEnum.s;

											if (wildcard is EvdeFen.Sql.SqlWildcardColumn && wildcard.GetTable() != null) {
												string str = wildcard.GetTable().GetValidName().ToLower();
												if (!asteriskInfo.ContainsKey(str)) {
													continue;
												}

												ColumnInfoCollection columnList = asteriskInfo.Get(str);

												// The owner table is rebuilt from the first metadata
												// column's catalog, schema, table and alias, so
												// every column added for this table gets that
												// qualifier.
												if (columnList.GetCount() != 0) {
													EvdeFen.Sql.ColumnInfo firstColumn = columnList.ColumnAt(0);
													ownerTable = new EvdeFen.Sql.SqlTable(firstColumn.GetCatalogName(), firstColumn.GetSchemaName(), firstColumn.GetTableName(), firstColumn.GetTableAlias());
												}

												for (int j = 0; j < columnList.GetCount(); j++) {
													sqlCollection.Add(new EvdeFen.Sql.SqlGeneralColumn(ownerTable, columnList.ColumnNameAt(j)));
												}
											}
										}
									}
								}
							} else {
								sqlCollection.Add(sqlColumn);
							}
						}

						// Everything but the column list is carried over unchanged, and the option
						// is copied separately because the constructor does not take it.
						EvdeFen.Sql.SqlSelectStatement newSelect = new EvdeFen.Sql.SqlSelectStatement(sqlCollection, selectStatement.GetHavingClause(), selectStatement.GetCriteria(), selectStatement.GetOrderBy(), selectStatement.GetGroupBy(), selectStatement.GetEachGroupBy(), selectStatement.GetTables(), selectStatement.GetParameterList(), selectStatement.GetFromLast(), selectStatement.GetLimitExpr(), selectStatement.GetOffsetExpr(), selectStatement.IsDistinct(), selectStatement.GetDialectProcessor());
						newSelect.SetOption(selectStatement.GetOption());

						EvdeFen.Sql.SqlParser parser = new EvdeFen.Sql.SqlParser(sqlParser.GetOriginal(), newSelect, sqlParser.GetStatementType());
						return parser;
					}
				}
			}

			return sqlParser;
		}

		/// <summary>
		/// columnMap may be null. ExpandStatement then falls back to statement.GetColumnMap(), and
		/// with no map or an empty one the query comes back unchanged.
		/// </summary>
		public static EvdeFen.Sql.SqlParser ResolveParser(EvdeFen.Sql.SqlParser sqlParser, KeyValueMap<string, ColumnInfoCollection> columnMap, StatementBase statement) {
			if (sqlParser.GetSelect() != null && NeedsExpansion(sqlParser.GetSelect())) {
				EvdeFen.Sql.SqlQueryStatement select = ExpandStatement(sqlParser.GetSelect(), columnMap, statement);
				EvdeFen.Sql.SqlParser newParser = new EvdeFen.Sql.SqlParser(sqlParser.GetOriginal(), select, sqlParser.GetStatementType());
				return newParser;
			}

			return sqlParser;
		}

		/// <summary>
		/// Any statement type other than SELECT or UNION answers false; a union needs expansion
		/// when either side does, checked recursively.
		/// </summary>
		private static bool NeedsExpansion(EvdeFen.Sql.SqlQueryStatement statement) {
			if (statement is EvdeFen.Sql.SqlSelectStatement) {
				return SelectNeedsExpansion((EvdeFen.Sql.SqlSelectStatement)statement);
			} else {
				return statement is EvdeFen.Sql.SqlSelectUnionStatement && (NeedsExpansion(((EvdeFen.Sql.SqlSelectUnionStatement)statement).GetLeft()) || NeedsExpansion(((EvdeFen.Sql.SqlSelectUnionStatement)statement).GetRight()));
			}
		}

		/// <summary>
		/// True for a star in the select list, a nested query in the FROM or join chain, or a
		/// subquery directly in WHERE or HAVING.
		/// </summary>
		private static bool SelectNeedsExpansion(EvdeFen.Sql.SqlSelectStatement select) {
			if (select.IsAsteriskQuery()) {
				return true;
			} else if (TableNeedsExpansion(select.GetTable())) {
				return true;
			} else if (ConditionNeedsExpansion(select.GetCriteria())) {
				return true;
			} else if (ConditionNeedsExpansion(select.GetHavingClause())) {
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// A null table is false. Nested-query tables are checked first, then each joined table is
		/// checked in turn, stopping at the first that needs expansion.
		/// </summary>
		private static bool TableNeedsExpansion(EvdeFen.Sql.SqlTable table) {
			bool result = false;

			if (table != null) {
				if (table.IsNestedQueryTable()) {
					result = NeedsExpansion(table.GetQuery());
				}

				if (!result) {
					while (table.HasJoin()) {
						EvdeFen.Sql.SqlTable joinTable = table.GetJoin().GetTable();
						result = TableNeedsExpansion(joinTable);
				
						if (result) {
							break;
						}

						table = joinTable;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Only a top-level EXISTS or IN (SELECT ...) condition is looked into; any other node,
		/// including null, yields false.
		/// </summary>
		private static bool ConditionNeedsExpansion(EvdeFen.Sql.SqlConditionNode condition) {
			bool result = false;

			if (condition is EvdeFen.Sql.SqlConditionExists) {
				result = NeedsExpansion(((EvdeFen.Sql.SqlConditionExists)condition).GetSubQuery());
			} else if (condition is EvdeFen.Sql.SqlConditionInSelect) {
				result = NeedsExpansion(((EvdeFen.Sql.SqlConditionInSelect)condition).GetRightQuery());
			}

			return result;
		}

		/// <summary>
		/// Returns the table rebuilt with expanded subqueries and joins, and records in
		/// tableColumns and aliases the explicit columns each alias contributes. Aliases are
		/// appended in FROM and join order, which decides the column order of a bare * later.
		/// </summary>
		private static EvdeFen.Sql.SqlTable ExpandTable(EvdeFen.Sql.SqlTable source, KeyValueMap<string, ColumnInfoCollection> columnMap, StatementBase statement, KeyValueMap<string, EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>> tableColumns, ItemList<string> aliases) {
			EvdeFen.Sql.SqlTable table = source;

			// For a derived table, its expanded select list becomes the table's columns, each
			// qualified by the derived table's alias and named by the inner column's alias.
			if (source.IsNestedQueryTable()) {
				EvdeFen.Sql.SqlQueryStatement select = source.GetQuery();
				select = ExpandStatement(select, columnMap, statement);
				string str = StringUtil.ToLower(source.GetAlias());
				EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> column = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();

				foreach (EvdeFen.Sql.SqlColumn c in select.GetColumns()) {
					EvdeFen.Sql.SqlTable sqlTable = new EvdeFen.Sql.SqlTable(table.GetAlias());
					column.Add(new EvdeFen.Sql.SqlGeneralColumn(sqlTable, c.GetAlias()));
				}

				aliases.Add(str);
				tableColumns.Put(str, column);
				table = new EvdeFen.Sql.SqlTable(source.GetCatalog(), source.GetSchema(), source.GetName(), source.GetAlias(), source.GetJoin(), source.GetNestedJoin(), select, source.GetTableValueFunction(), source.GetCrossApply());
			} else if (source.IsNestedJoinTable()) {
				ExpandTable(source.GetNestedJoin(), columnMap, statement, tableColumns, aliases);
			} else {
				string str2 = StringUtil.ToLower(source.GetName());

				// The fallback map is fetched only when no map was passed down; recursive calls
				// then receive the resolved map.
				if (columnMap == null && statement != null) {
					columnMap = statement.GetColumnMap();
				}

				if (columnMap != null && columnMap.ContainsKey(str2)) {
					ColumnInfoCollection columnInfos = columnMap.Get(str2);
					EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> sqlCollection = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();

					for (int i = 0; i < columnInfos.GetCount(); i++) {
						string str3 = columnInfos.GetExtraInfo3(i, "InternalTableName");

						// Pseudo-columns flagged "true" in the extra info are left out of the
						// expansion.
						if (!StringUtil.EqualsIgnoreCase(columnInfos.GetExtraInfo3(i, "IsPseudoColumn"), "true")) {
							if (StringUtil.IsNullOrEmpty(str3)) {
								str3 = columnInfos.TableNameAt(i);
							}

							// The qualifier starts as the internal or reported table name, is
							// replaced by the source name when it differs from it, and is finally
							// replaced by the alias if one exists. For Orders AS o, every column
							// becomes o.column.
							if (!StringUtil.EqualsIgnoreCase(str3, str2)) {
								str3 = source.GetName();
							}

							if (source.HasAlias()) {
								str3 = source.GetAlias();
							}

							EvdeFen.Sql.SqlGeneralColumn item = new EvdeFen.Sql.SqlGeneralColumn(new EvdeFen.Sql.SqlTable(str3), columnInfos.ColumnNameAt(i));
							sqlCollection.Add(item);
						}
					}

					aliases.Add(StringUtil.ToLower(source.GetAlias()));
					tableColumns.Put(StringUtil.ToLower(source.GetAlias()), sqlCollection);
					AddCrossApplyColumns(source, tableColumns, aliases);
				}
			}

			// Join tables are expanded into separate maps and merged afterwards, so an alias
			// already known on the left keeps its columns.
			if (source.HasJoin()) {
				EvdeFen.Sql.SqlJoin join = source.GetJoin();
				EvdeFen.Sql.SqlTable table2 = join.GetTable();

				var joinColumns = new KeyValueMap<string, EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>>();
				var joinAliases = new ItemList<string>();
				EvdeFen.Sql.SqlTable joined = ExpandTable(table2, columnMap, statement, joinColumns, joinAliases);

				join = new EvdeFen.Sql.SqlJoin(join.GetJoinType(), joined, join.GetCondition(), join.IsEach(), join.HasOuter());
				table = new EvdeFen.Sql.SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), table.GetAlias(), join, table.GetNestedJoin(), table.GetQuery(), table.GetTableValueFunction(), table.GetCrossApply());

				if (joinColumns.GetCount() > 0) {
					using (ItemEnumerator2<string> enumerator = joinAliases.Iterate()) {
						while (enumerator.MoveNext()) {
							string str4 = enumerator.s;
							EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> value = joinColumns.Get(str4);

							// The first registration of an alias wins, and merged join aliases are
							// appended after the current table's own aliases.
							if (!tableColumns.ContainsKey(str4)) {
								tableColumns.Put(str4, value);
								aliases.Add(str4);
							}
						}
					}
				}
			}

			return table;
		}

		private static void AddCrossApplyColumns(EvdeFen.Sql.SqlTable table, KeyValueMap<string, EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>> tableColumns, ItemList<string> aliases) {
			// Follows the chain of cross applies attached to the table, registering each one's
			// columns under its alias.
			for (EvdeFen.Sql.SqlCrossApply sql = table.GetCrossApply(); sql != null; sql = sql.GetCrossApply()) {
				AddCrossApply(sql, tableColumns, aliases);
			}
		}

		private static void AddCrossApply(EvdeFen.Sql.SqlCrossApply crossApply, KeyValueMap<string, EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>> tableColumns, ItemList<string> aliases) {
			EvdeFen.Sql.SqlTable pseudoTable = crossApply.GetPseudoTable();
			EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();

			// Cross-apply columns come from the declared column definitions, qualified by the
			// pseudo table rather than by the alias.
			foreach (EvdeFen.Sql.SqlColumnDefinition columnDefinition in crossApply.GetColumnDefinitions()) {
				EvdeFen.Sql.SqlGeneralColumn item = new EvdeFen.Sql.SqlGeneralColumn(pseudoTable, columnDefinition.ColumnName);
				columns.Add(item);
			}

			aliases.Add(StringUtil.ToLower(crossApply.GetAlias()));
			tableColumns.Put(StringUtil.ToLower(crossApply.GetAlias()), columns);
		}

		/// <summary>
		/// For SELECT, this rebuilds the statement with wildcards replaced by the columns that
		/// ExpandTable collected; for UNION, it rebuilds both sides. Statements that need no
		/// expansion come back as the same object.
		/// </summary>
		private static EvdeFen.Sql.SqlQueryStatement ExpandStatement(EvdeFen.Sql.SqlQueryStatement statement, KeyValueMap<string, ColumnInfoCollection> columnMap, StatementBase owner) {
			if (statement is EvdeFen.Sql.SqlSelectStatement && NeedsExpansion(statement)) {
				EvdeFen.Sql.SqlSelectStatement sqlSelectStatement = (EvdeFen.Sql.SqlSelectStatement)statement;
				EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns = sqlSelectStatement.GetColumns();
				EvdeFen.Sql.SqlConditionNode havingClause = sqlSelectStatement.GetHavingClause();
				EvdeFen.Sql.SqlConditionNode criteria = sqlSelectStatement.GetCriteria();
				EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlOrderSpec> orderBy = sqlSelectStatement.GetOrderBy();
				EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression> groupBy = sqlSelectStatement.GetGroupBy();
				EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlTable> tables = sqlSelectStatement.GetTables();
				EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlValueExpression> parameterList = sqlSelectStatement.GetParameterList();
				bool fromLast = sqlSelectStatement.GetFromLast();
				EvdeFen.Sql.SqlExpression limitExpr = sqlSelectStatement.GetLimitExpr();
				EvdeFen.Sql.SqlExpression offsetExpr = sqlSelectStatement.GetOffsetExpr();
				EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> sqlCollection = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();
				EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlTable> sqlCollection2 = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlTable>();
				
				var tableColumns = new KeyValueMap<string, EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>>();
				var aliases = new ItemList<string>();

				if (columnMap == null && owner != null) {
					columnMap = owner.GetColumnMap();
				}

				// Without a non-empty column map, nothing can be resolved, so even a star query is
				// returned untouched.
				if (columnMap == null || columnMap.GetCount() <= 0) {
					return statement;
				} else {
					// Tables must be expanded before the select list is walked, because that walk
					// reads only tableColumns and aliases.
					foreach (EvdeFen.Sql.SqlTable item2 in tables) {
						EvdeFen.Sql.SqlTable item = ExpandTable(item2, columnMap, owner, tableColumns, aliases);
						sqlCollection2.Add(item);
					}

					for (int i = 0; i < columns.Size(); i++) {
						EvdeFen.Sql.SqlColumn c = columns.Get(i);

						if (c is EvdeFen.Sql.SqlWildcardColumn) {
							EvdeFen.Sql.SqlTable table = c.GetTable();

							if (table != null) {
								string key = StringUtil.ToLower(table.GetAlias());

								// When the written qualifier is not a registered alias, it is
								// mapped through GetResolvedTable and that table's alias is tried
								// instead. If both miss, the wildcard yields no columns.
								if (!tableColumns.ContainsKey(key)) {
									key = StringUtil.ToLower(statement.GetResolvedTable(key).GetAlias());
								}

								if (tableColumns.ContainsKey(key)) {
									foreach (EvdeFen.Sql.SqlColumn item3 in tableColumns.Get(key)) {
										sqlCollection.Add(item3);
									}
								}
							} else if (tableColumns.GetCount() > 0) {
								// A bare * expands to every registered alias's columns in
								// registration order; if no alias was registered, the star is
								// dropped.
								using (ItemEnumerator2<string> enumerator2 = aliases.Iterate()) {
									while (enumerator2.MoveNext()) {
										string key2 = enumerator2.s;

										foreach (EvdeFen.Sql.SqlColumn item5 in tableColumns.Get(key2)) {
											sqlCollection.Add(item5);
										}
									}
								}
							}
						} else {
							sqlCollection.Add(c);
						}
					}

					// Only a top-level EXISTS or IN-select criterion is rebuilt with its subquery
					// expanded; other conditions are kept as given.
					if (criteria is EvdeFen.Sql.SqlConditionExists) {
						criteria = new EvdeFen.Sql.SqlConditionExists(ExpandStatement(((EvdeFen.Sql.SqlConditionExists)criteria).GetSubQuery(), columnMap, owner));
					} else if (criteria is EvdeFen.Sql.SqlConditionInSelect) {
						EvdeFen.Sql.SqlConditionInSelect sqlConditionInSelect = (EvdeFen.Sql.SqlConditionInSelect)criteria;
						criteria = new EvdeFen.Sql.SqlConditionInSelect(sqlConditionInSelect.GetLeft(), ExpandStatement(sqlConditionInSelect.GetRightQuery(), columnMap, owner), sqlConditionInSelect.IsAll(), sqlConditionInSelect.GetOperator());
					}

					if (havingClause is EvdeFen.Sql.SqlConditionExists) {
						havingClause = new EvdeFen.Sql.SqlConditionExists(ExpandStatement(((EvdeFen.Sql.SqlConditionExists)havingClause).GetSubQuery(), columnMap, owner));
					} else if (havingClause is EvdeFen.Sql.SqlConditionInSelect) {
						EvdeFen.Sql.SqlConditionInSelect sqlConditionInSelect2 = (EvdeFen.Sql.SqlConditionInSelect)havingClause;
						havingClause = new EvdeFen.Sql.SqlConditionInSelect(sqlConditionInSelect2.GetLeft(), ExpandStatement(sqlConditionInSelect2.GetRightQuery(), columnMap, owner), sqlConditionInSelect2.IsAll(), sqlConditionInSelect2.GetOperator());
					}

					EvdeFen.Sql.SqlSelectStatement sqlSelectStatement2 = new EvdeFen.Sql.SqlSelectStatement(sqlCollection, havingClause, criteria, orderBy, groupBy, sqlSelectStatement.GetEachGroupBy(), sqlCollection2, parameterList, fromLast, limitExpr, offsetExpr, statement.IsDistinct(), statement.GetDialectProcessor());
					sqlSelectStatement2.SetOption(sqlSelectStatement.GetOption());
					return sqlSelectStatement2;
				}
			} else if (statement is EvdeFen.Sql.SqlSelectUnionStatement && NeedsExpansion(statement)) {
				EvdeFen.Sql.SqlSelectUnionStatement sqlSelectUnionStatement = (EvdeFen.Sql.SqlSelectUnionStatement)statement;
				EvdeFen.Sql.SqlQueryStatement left = ExpandStatement(sqlSelectUnionStatement.GetLeft(), columnMap, owner);
				EvdeFen.Sql.SqlQueryStatement right = ExpandStatement(sqlSelectUnionStatement.GetRight(), columnMap, owner);
				// The union is rebuilt with the same dialect processor and union type, using the
				// expanded left and right sides.
				EvdeFen.Sql.SqlSelectUnionStatement sqlSelectUnionStatement2 = new EvdeFen.Sql.SqlSelectUnionStatement(left, sqlSelectUnionStatement.GetDialectProcessor());
				sqlSelectUnionStatement2.SetUnionType(sqlSelectUnionStatement.GetUnionType());
				sqlSelectUnionStatement2.SetRight(right);
				return sqlSelectUnionStatement2;
			} else {
				return statement;
			}
		}

		/// <summary>
		/// Maps lowercase table names to the slice of result-set metadata for each wildcard. It
		/// walks the filled wildcards list in order with a shared cursor. For SELECT *, x FROM a
		/// JOIN b and metadata [a.id, a.n, b.id, b.v, a.x], *a takes 0..1 and stops at b, *b takes
		/// 2..3, and x consumes slot 4.
		/// </summary>
		public static KeyValueMap<string, ColumnInfoCollection> BuildWildcardMap(EvdeFen.Sql.SqlQueryStatement statement, EvdeFen.Sql.IResultSet resultSet, ItemList<EvdeFen.Sql.SqlColumn> wildcards) {
			KeyValueMap<string, ColumnInfoCollection> result = new KeyValueMap<string, ColumnInfoCollection>();

			// A null or non-star statement gives an empty map and leaves wildcards unfilled.
			if (statement == null) {
				return result;
			} else if (!statement.IsAsteriskQuery()) {
				return result;
			} else {
				int num = 0;
				var columnData = resultSet.GetMetadata();

				// The order of wildcards must match the order of columns in the result set, since
				// the second pass consumes metadata positionally.
				foreach (EvdeFen.Sql.SqlColumn asteriskQuery in statement.GetColumns()) {
					if (asteriskQuery is EvdeFen.Sql.SqlWildcardColumn) {
						if (((EvdeFen.Sql.SqlWildcardColumn) asteriskQuery).GetTable() == null) {
							wildcards.Add(new EvdeFen.Sql.SqlWildcardColumn((EvdeFen.Sql.SqlTable) statement.GetTable().Clone()));

							if (statement.IsJoinQuery()) {
								foreach (EvdeFen.Sql.SqlJoin join in statement.GetJoins()) {
									wildcards.Add(new EvdeFen.Sql.SqlWildcardColumn((EvdeFen.Sql.SqlTable) join.GetTable().Clone()));
								}
							}
						} else {
							wildcards.Add(asteriskQuery);
						}
					} else {
						wildcards.Add(asteriskQuery);
					}
				}

				using (ItemEnumerator2<EvdeFen.Sql.SqlColumn> wildcardsEnum = wildcards.Iterate()) {
					while (wildcardsEnum.MoveNext()) {
						EvdeFen.Sql.SqlColumn wildcard = wildcardsEnum.s;

						if (wildcard is EvdeFen.Sql.SqlWildcardColumn) {
							ColumnInfoCollection columns = new ColumnInfoCollection();
							string tableName = null;
							int i = num;

							bool isPseudoColumn = false;

							// i starts at the cursor. Leading entries with neither a table name
							// nor an internal table name are skipped by advancing num, so the
							// first real entry still meets i == num.
							for (; i < columnData.Length; i++) {
								EvdeFen.Sql.ColumnInfo sqlInfo = columnData[i];
								string sqlTable = sqlInfo.GetTableName();
								string resultTable = sqlInfo.GetExtraInfo("InternalTableName");
							
								if (sqlTable == null && resultTable == null) {
									num++;
								} else {
									// The first entry fixes the run's table. A qualified wildcard
									// accepts it when the name matches either the table name or
									// the internal name, and the latter marks the run as pseudo.
									if (i == num) {
										if (wildcard.GetTable() != null) {
											isPseudoColumn = NamesEqual(wildcard.GetTable().GetValidName(), resultTable);

											if (!StringUtil.EqualsIgnoreCase(wildcard.GetTable().GetValidName(), sqlTable) && !isPseudoColumn) {
												break;
											}
										}

										tableName = isPseudoColumn ? resultTable : sqlTable;
									} else {
										if (isPseudoColumn) {
											sqlTable = resultTable;
										}

										// The run ends at the first entry from another table;
										// duplicates by table alias and column alias are skipped
										// rather than added.
										if (!NamesEqual(tableName, sqlTable)) {
											break;
										}

										columns.ResetIndex();

										if (ContainsColumn(columns, sqlInfo)) {
											continue;
										}
									}

									columns.Add(sqlInfo);
								}
							}

							// The run's table name is mapped to the resolved table's valid name
							// where one exists; a run that stopped immediately leaves tableName
							// null and adds nothing.
							EvdeFen.Sql.SqlTable resolvedTable = statement.GetResolvedTable(tableName);

							if (resolvedTable != null) {
								tableName = resolvedTable.GetValidName();
							}

							if (!StringUtil.IsNullOrEmpty(tableName)) {
								string str3 = tableName.ToLower();

								// The first run for a table name wins; later wildcards for the
								// same table do not replace it.
								if (!result.ContainsKey(str3)) {
									result.Put(str3, columns);
								}
							}

							// The cursor moves to where this run stopped, so the next wildcard
							// starts at the first entry it did not take.
							num = i;
						} else {
							// Each non-wildcard column in the select list uses up exactly one
							// metadata slot.
							num++;
						}
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Case-insensitive comparison; when first is null, the names count as equal only if second
		/// is also null.
		/// </summary>
		private static bool NamesEqual(string first, string second) {
			return first != null ? StringHelper.EqualsIgnoreCase(first, second) : second == first;
		}

		/// <summary>
		/// Linear scan that matches on both table alias and column alias, using NamesEqual's rules
		/// for nulls.
		/// </summary>
		private static bool ContainsColumn(ColumnInfoCollection columns, EvdeFen.Sql.ColumnInfo column) {
			for (int index = 0; index < columns.GetCount(); index++) {
				EvdeFen.Sql.ColumnInfo existing = columns.ColumnAt(index);

				if (NamesEqual(existing.GetTableAlias(), column.GetTableAlias()) && NamesEqual(existing.GetColumnAlias(), column.GetColumnAlias())) {
					return true;
				}
			}

			return false;
		}
	}
}
