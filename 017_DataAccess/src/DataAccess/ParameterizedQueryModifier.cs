/*
 * Rewrites a parsed SQL statement in two ways. Table names are swapped for the names MetadataUtil
 * maps them to. When a parameter collection is given, literal values in the column clause become
 * "@p" references, and a matching QueryParameter is added for each one. The constructor first
 * copies the names of the existing parameters into a shared name list, so that each generated name
 * avoids them. For string literals, the connection's column metadata for the statement's table
 * sets the parameter's type code.
 */
using System;
using System.Drawing;
using EvdeFen.Sql;
using EvdeFen.Functions;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
  sealed class ParameterizedQueryModifier : SqlModifier
  {
    /// <summary>
    /// Holds the parameter collection and the list of names already taken; the constructor fills it
    /// and column visits extend it.
    /// </summary>
    SIGN.SignatureState state = new SIGN.SignatureState();

    public ParameterizedQueryModifier(EvdeFenConnection connection, QueryParameterCollection parameters)
    {
		this.connection = connection;
		state.Parameters = parameters;
		state.Columns = new JavaArrayList<String>();
		// With no incoming parameters the name list starts empty, and literals are left in the
		// query as they are.
		if(state.Parameters != null) {
			// These names are recorded so that GetUniqueName skips them when it picks a new name.
			for(int n = 0; n < parameters.Size(); n++) {
				state.Columns.Add(parameters.Get(n).GetName());
			}
		}
	}

    /// <summary>
    /// Builds a copy of the table with the mapped name only when that name differs from the current
    /// one, ignoring case; otherwise the base visitor handles the table.
    /// </summary>
    protected override SqlTable Visit(SqlTable table) {
		String tableName = table.GetName();
		if(!Utilities.IsNullOrEmpty(tableName)) {
			String realTableName = MetadataUtil.ToRealTableName(tableName as String);
			if(!Utilities.EqualIgnoreCase(tableName as String, realTableName as String)) {
				String alias = table.GetAlias();
				// An alias equal to the old name is renamed too: if table A maps to B and its
				// alias is A, the alias becomes B.
				if(Utilities.EqualIgnoreCase(tableName as String, alias as String)) {
					alias = realTableName;
				}
				return new SqlTable(table.GetCatalog(), table.GetSchema(), realTableName as String, alias, table.GetJoin(), table.GetNestedJoin(), table.GetQuery(), table.GetTableValueFunction()) ;
			}
		}
		return base.Visit(table);
	}

    protected override SqlColumn Visit(SqlColumn column){
      Object columnCollection = null;
      // Only literal columns in the column clause get parameters, and only when a collection
      // exists to receive them.
      if(this._clause == CLAUSE_TYPE.COLUMNS && state.Parameters != null){
        if(column is SqlGeneralColumn && !column.IsValueParameter())
        {
          SqlValue columnValue = (SqlValue)column.EvaluateValue();
          // NULL values stay inline and use up no name.
          if(columnValue.GetValueType() == SqlValueType.NULL)
            return column;

          String parameterName = GetUniqueName("ၭჃႷဢ", state.Columns, 0);
          SqlColumn parameterColumn;
          QueryParameter parameter;

          if(!column.HasAlias())
            parameterColumn = new SqlGeneralColumn(column.GetTable(), column.GetColumnName(), new SqlValueExpression("@p" + parameterName));
          else
            parameterColumn = new SqlGeneralColumn(column.GetTable(), column.GetColumnName(), column.GetAlias(), new SqlValueExpression("@p" + parameterName));

          // The name is recorded at once, so the next literal gets the next index.
          state.Columns.Add(parameterName);
          switch(columnValue.GetValueType()){
            case SqlValueType.BOOLEAN:
              parameter = new QueryParameter(parameterName, 3, columnValue.GetValueAsBool(false));
              break;
            case SqlValueType.NUMBER:
              parameter = new QueryParameter(parameterName, 8, columnValue.GetValueAsDouble(0));
              break;
            case SqlValueType.STRING:
            {
              int dataType = 16;
              // Column metadata is fetched only when a string value needs a type code.
              if(columnCollection == null)
                columnCollection = this.connection.GetColumnCollection(null, null, MetadataUtil.ToRealTableName(this._statement.GetTableName()));
              String columnName = column.GetColumnName();
              // A known column's type code replaces the default 16; codes 5 and 6 convert the
              // value to a date, and other codes keep it as a string.
              if((columnCollection as ColumnCollection).Exists(columnName))
                dataType = (columnCollection as ColumnCollection).GetDataType(columnName);
              if(dataType == 5 || dataType == 6)
                parameter = new QueryParameter(parameterName, dataType, columnValue.GetValueAsDate(MIRORELDateTime.Now()));
              else
                parameter = new QueryParameter(parameterName, dataType, columnValue.GetValueAsString("NULL"));
              break;
            }
            default:
              // Other value types pass their original value, with no type code given.
              parameter = new QueryParameter(parameterName, columnValue.GetOriginalValue());
              break;                                              
          }
          state.Parameters.Add(parameter);
          return parameterColumn;
        }
      }

      SqlColumn visited = base.Visit(column);
      return visited;
    }

    /// <summary>
    /// Raises index until prefix+index is free, so if prefix+"0" and prefix+"1" are taken, the
    /// result is prefix+"2".
    /// </summary>
    static String GetUniqueName(String prefix, JavaArrayList<String> names, int index) {
		while(names.Contains(prefix + index)) {
			index++;
		}
		return prefix + index;
	}

    /// <summary>
    /// Holds position, buffer, length, offset, depth and source fields; its constructor leaves each
    /// one at its default.
    /// </summary>
    internal sealed class RewriteState {
      internal int Position;
      internal byte[] Buffer;
      internal int Length;
      internal int Offset;
      internal int Depth;
      internal ByteBuffer7 Source;

      internal RewriteState() {
      }
    }

    /// <summary>
    /// Holds codec, session, list, flag and two buffer fields; its constructor leaves each one at
    /// its default.
    /// </summary>
    internal sealed class RewriteContext {
      internal KeyParameterCodec Table;
      internal HandshakeSession2 Column;
      internal ItemList Join;
      internal int Flags;
      internal ByteBuffer6 Left;
      internal ByteBuffer6 Right;

      internal RewriteContext() {
      }
    }
  }
}
