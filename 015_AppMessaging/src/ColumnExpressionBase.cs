/*
 * Models one column or value inside a parsed SQL expression tree, holding either a value
 * expression (a constant or a named parameter) or a plain column reference that is later bound to
 * a row position. Resolve turns a value expression into a fixed value plus column metadata once,
 * and Bind gives a column reference its row index and metadata from the column it maps to.
 * GetValueForRow then serves each row, reading by index when there is no expression. Grouping,
 * ordering and similar flags come from the owning expression, and GetColumnInfo needs Resolve or
 * Bind to have set the metadata first.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	internal abstract class ColumnExpressionBase : ColumnNode, ExpressionBase, ExpressionNode, IColumnMeta, IValue
	{
		public static string ConstMarker = "@Const@";

		private ExpressionNode parent;

		private IValue value;

		private SqlExpression valueExpression;

		private string columnName;

		private string columnAlias;

		private string tableAlias;

		private SqlTable table;

		private ColumnInfo columnInfo;

		private bool resolved;

		private bool isPseudoColumn;

		private SqlExpression sourceExpression;

		private int index = -1;

		private int sequence = -1;

		private int offset = -1;

		private int sortOrder = -1;

		private QueryResolver.ColumnMap.ColumnEntry sourceLocation;

		protected ColumnExpressionBase(SqlExpression column, SqlExpression expr, string name, SqlTable table, string label, string id, ExpressionNode expression)
		{
			valueExpression = expr;
			sourceExpression = column;
			columnName = name;
			this.table = table;
			columnAlias = label;
			// An explicit id wins over the table's own alias, and the alias stays null when
			// neither is given.
			tableAlias = id == null ? (table == null ? null : table.GetAlias()) : id;
			parent = expression;
		}

		/// <summary>
		/// The index argument becomes the clone's sort order, while the clone keeps this column's
		/// row index; CloneWithPosition(3, e) on a column with row index 5 gives a clone with row
		/// index 5 and sort order 3.
		/// </summary>
		public ColumnNode CloneWithPosition(int index, QueryResolver.ColumnMap.ColumnEntry brk)
		{
			ColumnExpressionBase pu = CloneShallow();
			pu.value = value;
			pu.sequence = sequence;
			pu.offset = offset;
			pu.index = this.index;
			pu.sourceExpression = sourceExpression;
			pu.sortOrder = index;
			pu.sourceLocation = brk;
			return pu;
		}

		/// <summary>
		/// Builds metadata for a computed value that belongs to no table, from the given name, data
		/// type and display length.
		/// </summary>
		private ColumnInfo CreateColumnInfo(string rh, int rv, int hys)
		{
			return new MetaInfo(-1, "", "", "", "", rh, GetColumnAlias(), rv, 0, hys, 0, 0, false, false, false, true, true, false, false, null, null, null);
		}

		public void Accept(object k)
		{
		}

		public bool ReferencesExpression(object w)
		{
			return w != null && sourceExpression == w;
		}

		/// <summary>
		/// Matches by reference against each item in turn; a null list gives false.
		/// </summary>
		public bool ReferencesExpression(ItemList<object> ej)
		{
			if (ej == null)
			{
				return false;
			}
			using (ItemEnumerator2<object> qk = ej.GetItemEnumerator())
			{
				while (qk.MoveNext())
				{
					object w = qk.Item;
					if (ReferencesExpression(w))
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool IsParameter()
		{
			return ExpressionParser.IsParameterExpression(valueExpression);
		}

		protected abstract ColumnExpressionBase CloneShallow();

		public SqlExpression GetSourceExpression()
		{
			return sourceExpression;
		}

		public void SetOwner(ExpressionNode expression)
		{
			parent = expression;
		}

		protected void SetColumnName(string name)
		{
			columnName = name;
		}

		public void SetTable(SqlTable table)
		{
			this.table = table;
			// The alias changes only when the new table has a non-empty alias, so setting a null
			// or unaliased table keeps the earlier alias.
			if (table != null && table.GetAlias() != null && table.GetAlias().Length > 0)
			{
				tableAlias = table.GetAlias();
			}
		}

		public abstract void CopyStateFrom(ColumnNode ef);

		protected ExpressionNode GetOwner()
		{
			return parent;
		}

		public string GetColumnName()
		{
			return columnName;
		}

		public SqlTable GetTable()
		{
			return table;
		}

		public string GetColumnAlias()
		{
			return columnAlias;
		}

		public string GetTableAlias()
		{
			return tableAlias;
		}

		/// <summary>
		/// These flags are read from the owning expression and are false when there is no owner.
		/// </summary>
		public virtual bool IsCorrelated()
		{
			return GetParent() != null && GetParent().IsCorrelated();
		}
		public virtual bool IsDistinct()
		{
			return GetParent() != null && GetParent().IsDistinct();
		}

		public bool IsGrouped()
		{
			return GetParent() != null && GetParent().IsGrouped();
		}

		public virtual bool HasExpression()
		{
			return valueExpression != null;
		}

		public bool IsAggregate()
		{
			return GetParent() != null && GetParent().IsAggregate();
		}

		public bool IsOrdered()
		{
			return GetParent() != null && GetParent().IsOrdered();
		}

		public bool IsWindowed()
		{
			return GetParent() != null && GetParent().IsWindowed();
		}

		public ExpressionNode GetParent()
		{
			return parent;
		}

		public abstract TextBuilder AppendSql(TextBuilder bb);

		public object GetRawValue()
		{
			return value.GetRawValue();
		}

		public void Replace(object on)
		{
		}

		public void CacheConverted(object k)
		{
		}

		/// <summary>
		/// Runs only once because of the resolved flag. A parameter is looked up by name in the
		/// context's meta source, so this branch needs a non-null context. A constant is evaluated,
		/// and its text ("&lt;null&gt;" for a null value) serves as the name when there is no
		/// alias: a literal 42 without an alias gets the name "42" and length 2. A plain column
		/// reference changes only the pseudo-column flag here, since Bind supplies its metadata.
		/// </summary>
		public virtual void Resolve(QueryContext2 eh)
		{
			if (resolved)
			{
				return;
			}
			if (HasExpression())
			{
				if (IsParameter())
				{
					string kl = ((SqlValueExpression)(object)valueExpression).GetParameterName();
					QueryParameter flm = eh.GetMetaSource().FindParameter(kl);
					ScalarValue qd = new ScalarValue(flm.GetOriginalValue(), flm.GetValueAsString(), flm.GetDataType());
					value = qd;
					string our = qd.ToString();
					columnInfo = CreateColumnInfo(flm.GetName(), flm.GetDataType(), our.Length);
				}
				else
				{
					SqlValue qbp = valueExpression.Evaluate();
					string em = qbp.GetValueAsString("<null>");
					value = ColumnExpressionBase.CreateValue(qbp, em, -99);
					string it = GetColumnAlias();
					if (it == null || it.Length == 0)
					{
						it = em;
					}
					columnInfo = CreateColumnInfo(it, qbp.GetDataType(), em.Length);
				}
			}
			// The flag never resets to false here; it is set when the metadata's ISPSEUDOCOLUMN
			// extra info equals "true", ignoring case.
			isPseudoColumn = (isPseudoColumn || columnInfo != null && IdentifierComparison.EqualsIgnoreCase(columnInfo.GetExtraInfo("ISPSEUDOCOLUMN"), "true"));
			resolved = true;
		}

		/// <summary>
		/// Converts by SQL value type; for BOOLEAN, DATETIME and NUMBER a null original value stays
		/// null instead of becoming the default passed to the getter, and the NULL type returns the
		/// shared NullValue.
		/// </summary>
		public static IValue CreateValue(SqlValue qbp, string em, int hys)
		{
			SqlValueType sei = qbp.GetValueType();
			if (sei == SqlValueType.BOOLEAN)
			{
				return new ScalarValue(qbp.GetOriginalValue() == null ? null : (object)qbp.GetValueAsBool(false), em, hys);
			}
			if (sei == SqlValueType.DATETIME)
			{
				return new ScalarValue((object)(qbp.GetOriginalValue() == null ? null : qbp.GetValueAsDate(null)), em, hys);
			}
			if (sei == SqlValueType.NUMBER)
			{
				return new ScalarValue(qbp.GetOriginalValue() == null ? null : qbp.GetValueAsNumber(0.0), em, hys);
			}
			if (sei == SqlValueType.NULL)
			{
				return ScalarValue.NullValue;
			}
			if (sei == SqlValueType.STRING)
			{
				return new ScalarValue((object)qbp.GetValueAsString(null), em, hys);
			}
			return new ScalarValue(qbp.GetOriginalValue(), em, hys);
		}

		/// <summary>
		/// Without an expression, the row value at the bound index is stored in value, so later
		/// IsNull, CompareValues and GetTypeCode calls see the row read last. An unbound column
		/// (index below 0) yields NullValue.
		/// </summary>
		public virtual IValue GetValueForRow(IEvaluationContext el)
		{
			if (IsPseudoColumn() && index < 0)
			{
				return ScalarValue.NullValue;
			}
			if (!HasExpression())
			{
				if (index < 0)
				{
					return ScalarValue.NullValue;
				}
				value = el.GetValueAt(index);
			}
			return value;
		}

		/// <summary>
		/// Reads the result position; it returns null when that position is unset or past the end
		/// of the context.
		/// </summary>
		public virtual IValue GetRowValue(IEvaluationContext ep)
		{
			if (sequence >= 0 && ep != null && ep.Count > sequence)
			{
				return ep.GetValueAt(sequence);
			}
			return null;
		}

		/// <summary>
		/// A missing value sorts below a present one: a present value against null gives
		/// int.MaxValue, null against a present value gives -int.MaxValue, and two nulls give 0.
		/// </summary>
		public virtual int CompareValues(IValue k)
		{
			if (value != null)
			{
				if (k != null)
				{
					return value.CompareValues(k);
				}
				return int.MaxValue;
			}
			if (k != null)
			{
				return -int.MaxValue;
			}
			return 0;
		}

		public void SetRowIndex(int i)
		{
			index = i;
		}

		public int GetRowIndex()
		{
			return index;
		}

		public void SetResultIndex(int i)
		{
			sequence = i;
		}

		public int GetResultIndex()
		{
			return sequence;
		}

		/// <summary>
		/// The ordinal goes to the owner when there is one, and this node's own offset is set only
		/// when there is no owner.
		/// </summary>
		public void SetOrdinal(int en)
		{
			if (GetParent() != null)
			{
				GetParent().SetOrdinal(en);
				return;
			}
			offset = en;
		}

		public int GetOrdinal()
		{
			return offset;
		}

		public bool IsNull()
		{
			return value == null || value.IsNull();
		}

		public int GetTypeCode()
		{
			if (value != null)
			{
				return value.GetTypeCode();
			}
			return DataValue.DataType2.NullKind.GetOrdinal();
		}

		public virtual int GetFormatCode()
		{
			if (value != null)
			{
				return value.GetFormatCode();
			}
			return -99;
		}

		public virtual void SetChildren(ExpressionBase a, ExpressionBase b)
		{
		}

		public virtual ItemList<ExpressionBase> GetChildren()
		{
			return null;
		}

		/// <summary>
		/// Two parameters match only each other, by name ignoring case. Two value expressions match
		/// by their resolved values. Two column references need the same column name and table
		/// alias, ignoring case. A node that is not a column matches by name. Every match must also
		/// pass FormulaColumnBase.SameExpression.
		/// </summary>
		public bool IsSameAs(ExpressionNode rc)
		{
			if (rc is ColumnNode)
			{
				ColumnNode qk = (ColumnNode)rc;
				if (IsParameter() || qk.IsParameter())
				{
					if (IsParameter() && qk.IsParameter())
					{
						SqlValueExpression flm = (SqlValueExpression)GetValueExpression();
						SqlValueExpression qbp = (SqlValueExpression)qk.GetValueExpression();
						return IdentifierComparison.EqualsIgnoreCase(flm.GetParameterName(), qbp.GetParameterName());
					}
					return false;
				}
				if (HasExpression() ^ qk.HasExpression())
				{
					return false;
				}
				if (HasExpression())
				{
					// Parameters have already returned above, so this call takes only the
					// evaluation branch, which does not use the context.
					Resolve((QueryContext2)null);
					((ExpressionNode)qk).Resolve((QueryContext2)null);
					return CompareValues((IValue)qk) == 0;
				}
				if (!IdentifierComparison.EqualsIgnoreCase(GetColumnName(), qk.GetColumnName()) || !IdentifierComparison.EqualsIgnoreCase(GetTable().GetAlias(), qk.GetTable().GetAlias()))
				{
					return false;
				}
			}
			else if (!IdentifierComparison.EqualsIgnoreCase(GetName2(), rc.GetName2()))
			{
				return false;
			}
			return FormulaColumnBase.SameExpression(this, rc);
		}

		public void SetValue(IValue k)
		{
		}

		public IValue GetNullValue()
		{
			return null;
		}

		public string GetName2()
		{
			return GetColumnName();
		}

		public SqlExpression GetValueExpression()
		{
			return valueExpression;
		}

		/// <summary>
		/// Both arguments go unused, and the result is rebuilt from the metadata that Resolve or
		/// Bind stored.
		/// </summary>
		public virtual ColumnInfo GetColumnInfo(int i, int g)
		{
			return MetaInfo.CreateFrom(i, columnInfo.GetTableName(), columnInfo.GetTableAlias(), columnInfo.GetColumnName(), columnInfo.GetColumnAlias(), columnInfo);
		}

		public ExpressionNode[] GetPath()
		{
			return new ExpressionNode[]
			{
				this
			};
		}

		public void Bind(int index, ColumnInfo qn)
		{
			// A wildcard column takes its name and alias from the bound column's alias, by which a
			// derived table's column is known outside it.
			if (IdentifierComparison.EqualsIgnoreCase(GetColumnName(), "*"))
			{
				columnName = qn.GetColumnAlias();
				columnAlias = qn.GetColumnAlias();
			}
			this.index = index;
			string hl;
			string acc;
			// Union columns take their table name and alias from the bound metadata, and other
			// columns take them from their own table.
			if (this is UnionSelectPlan.UnionColumnExpression)
			{
				hl = qn.GetTableName();
				acc = qn.GetTableAlias();
			}
			else
			{
				hl = GetTable().GetValidName();
				acc = GetTableAlias();
			}
			columnInfo = MetaInfo.CreateFrom(qn.GetOrdinal(), hl, acc, GetName2(), GetColumnAlias(), qn);
		}

		public virtual bool IsPseudoColumn()
		{
			return isPseudoColumn;
		}

		protected void SetPseudoColumn(bool isPseudoColumn)
		{
			this.isPseudoColumn = isPseudoColumn;
		}

		public virtual bool IsLeaf()
		{
			return false;
		}

		public int GetSortOrder()
		{
			return sortOrder;
		}

		protected void SetSortOrder(int oe)
		{
			sortOrder = oe;
		}

		public QueryResolver.ColumnMap.ColumnEntry GetSourceLocation()
		{
			return sourceLocation;
		}
	}
}
