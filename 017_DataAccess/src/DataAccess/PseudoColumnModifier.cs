/*
 * Marks columns in SQL condition trees as pseudo-columns or pseudo-functions by attaching column
 * metadata that carries two extra property strings. The constructor loads the configured
 * pseudo-column and pseudo-function lists and optionally wraps a supplied column set. The Visit
 * override then inspects each criteria node's operands, routes general and formula columns to the
 * matching OnModifyColumn overload, and recurses into right-hand subqueries through Modify before
 * handing the node to the base visitor. IsPsuedoColumn and IsPseudoFunction decide whether a
 * column qualifies, reading only the fields set in the constructor.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration.Install;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;

using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;

using Microsoft.Win32;

using Community.CsharpSqlite.SQLiteClient;
using nsoftware.IPWorks;
using nsoftware.IPWorksSSH;


namespace DataAccess {
  internal sealed partial class PseudoColumnModifier : SqlModifier {
    /// <summary>
    /// Null when the constructor gets no columns, which switches off the extra-info check in
    /// IsPsuedoColumn.
    /// </summary>
    private ColumnCollection _buildcols;
    /// <summary>
    /// Each entry is column expression text, optionally table-qualified, and it is parsed again on
    /// every lookup.
    /// </summary>
    private string[] _pseudoCols;
    private string[] _pseudoFuncs;

    #region Constructors
    public PseudoColumnModifier(ColumnInfo[] columns) {
      if(columns != null && columns.Length > 0)
        _buildcols = new ColumnCollection(columns);
      else
        _buildcols = null;

      // Both lists stay null when the option is absent, and the lookups treat null as having no
      // entries.
      _pseudoCols = ProviderOptions.Configurations.GetConfigAsStringArray(DbOptions.PseudoColumns, null);
      _pseudoFuncs = ProviderOptions.Configurations.GetConfigAsStringArray(DbOptions.PseudoFunctions, null);
    }
    #endregion

    #region Modifiers
    /// <summary>
    /// Only SqlCriteria nodes are changed, and other condition nodes go straight to the base
    /// visitor. The left operand may be a general or a formula column, but on the right only a
    /// general column or a subquery is handled, so a formula on the right is left as it is.
    /// </summary>
    protected override SqlConditionNode Visit(SqlConditionNode node) {
      if(node is SqlCriteria) {
        var cn = (node as SqlCriteria);
        if(cn.GetLeft() is SqlGeneralColumn) {
          OnModifyColumn((cn.GetLeft() as SqlGeneralColumn));
        } else if(cn.GetLeft() is SqlFormulaColumn) {
          OnModifyColumn((cn.GetLeft() as SqlFormulaColumn));
        }

        if(cn.GetRight() is SqlGeneralColumn) {
          OnModifyColumn((cn.GetRight() as SqlGeneralColumn));
        } else if(cn.GetRight() is SqlSubQueryExpression) {
          // The subquery goes through Modify so that its own conditions get the same treatment.
          Modify((cn.GetRight() as SqlSubQueryExpression).GetQuery());
        }
      }

      return base.Visit(node) as SqlConditionNode;
    }
    #endregion

    private void OnModifyColumn(SqlFormulaColumn col) {
      
      // The formula's column name is matched against the pseudo-function list, ignoring case.
      if(IsPseudoFunction(col.GetColumnName())) {
        var md = col.GetMetadata();
        // A column without SqlColumnMeta gets placeholder metadata with ordinal -1 and data type
        // -99. It keeps the column's own name and alias, so the GetInfo cast below has something
        // to read.
        if(!(md is SqlColumnMeta)) {
          md = new SqlColumnMeta(new MetaInfo(-1, ResponseParser.DecodeStringAlternate(5, 333513047, '\u0088'), ResponseParser.DecodeStringAlternate(3, 333513041, '\u008E'), ResponseParser.DecodeStringAlternate(2, 333513040, '\u009D'), ResponseParser.DecodeStringAlternate(8, 333513050, 'l'), col.GetColumnName(), col.GetAlias(), -99, 0, 0, 0, 0, false, false, false, true, true, false, false, null, null, null));
          col.SetMetadata((SqlColumnMeta)md);
        }

        // MetaInfo is rebuilt field by field from the current info because only the
        // extra-properties list changes, and every other value is copied across unchanged.
        var info = ((SqlColumnMeta)md).GetInfo();
        var exiProps = new JavaArrayList<string>();
        exiProps.Add(nsoftware.IPWorks.ECertMgr.Ⴍ(8, 1, 675257725));
        exiProps.Add(ReturnValueCommand.DecodeTableEntry(1079452923, 10, 2, 4L));
        (md as SqlColumnMeta).SetInfo(new MetaInfo(((ColumnInfo)info).GetOrdinal(), (info as ColumnInfo).GetCatalogName(), ((ColumnInfo)info).GetSchemaName(), (info as ColumnInfo).GetTableName(), (info as ColumnInfo).GetTableAlias(), (info as ColumnInfo).GetColumnName(), (info as ColumnInfo).GetColumnAlias(), (info as ColumnInfo).GetDataType(), (info as ColumnInfo).GetBinaryDataType(), ((ColumnInfo)info).GetColumnSize(), (info as ColumnInfo).GetPrecision(), (info as ColumnInfo).GetScale(), ((ColumnInfo)info).GetIsDbGenerated(), (info as ColumnInfo).GetIsOwnedByDB(), (info as ColumnInfo).GetIsHidden(), ((ColumnInfo)info).GetIsNullable(), (info as ColumnInfo).GetIsReadonly(), ((ColumnInfo)info).GetIsKey(), ((ColumnInfo)info).GetIsAutoIncrement(), (info as ColumnInfo).GetDescription(), ((ColumnInfo)info).GetReference(), exiProps as JavaArrayList<string>));
      }
    }

    private void OnModifyColumn(SqlGeneralColumn col) {

      // An unqualified column is matched against the statement's own table name.
      string tableName = col.GetTableName();
      if(Utilities.IsNullOrEmpty(tableName))
        tableName = _statement.GetTableName();

      if(IsPsuedoColumn(tableName, col.GetColumnName())) {
        var md = col.GetMetadata();
        if(!(md is SqlColumnMeta)) {
          md = new SqlColumnMeta(new MetaInfo(-1, ResponseParser.DecodeStringAlternate(7, 333513045, '\u0019'), ResponseParser.DecodeStringAlternate(2, 333513040, 'S'), ResponseParser.DecodeStringAlternate(3, 333513041, '\u008D'), ResponseParser.DecodeStringAlternate(6, 333513044, '\u001C'), col.GetColumnName(), col.GetAlias(), -99, 0, 0, 0, 0, false, false, false, true, true, false, false, null, null, null));
          col.SetMetadata(md as SqlColumnMeta);
        }

        var info = (md as SqlColumnMeta).GetInfo();
        var exiProps = new JavaArrayList<string>();
        exiProps.Add(nsoftware.IPWorks.ECertMgr.Ⴍ(15, 0, 675257724));
        exiProps.Add(ReturnValueCommand.DecodeTableEntry(1079452927, 5, 6, 4L));
        (md as SqlColumnMeta).SetInfo(new MetaInfo(((ColumnInfo)info).GetOrdinal(), (info as ColumnInfo).GetCatalogName(), ((ColumnInfo)info).GetSchemaName(), (info as ColumnInfo).GetTableName(), (info as ColumnInfo).GetTableAlias(), (info as ColumnInfo).GetColumnName(), ((ColumnInfo)info).GetColumnAlias(), (info as ColumnInfo).GetDataType(), (info as ColumnInfo).GetBinaryDataType(), ((ColumnInfo)info).GetColumnSize(), ((ColumnInfo)info).GetPrecision(), ((ColumnInfo)info).GetScale(), ((ColumnInfo)info).GetIsDbGenerated(), ((ColumnInfo)info).GetIsOwnedByDB(), (info as ColumnInfo).GetIsHidden(), ((ColumnInfo)info).GetIsNullable(), ((ColumnInfo)info).GetIsReadonly(), (info as ColumnInfo).GetIsKey(), ((ColumnInfo)info).GetIsAutoIncrement(), ((ColumnInfo)info).GetDescription(), ((ColumnInfo)info).GetReference(), exiProps));
      }
    }

    /// <summary>
    /// A column qualifies in two ways. The first is a configured entry whose column name equals
    /// requestedCol and whose table is empty, equals name, or name is empty. The second is a
    /// supplied column set that holds requestedCol with an extra-info flag that reads as true.
    /// Example: an entry "ROWID" with no table matches requestedCol "rowid" for any table.
    /// </summary>
    private bool IsPsuedoColumn(string name, string requestedCol) {

      if(_pseudoCols != null) {
        // This statement with a null dialect serves only as parse context for ReadExpression.
        SqlStatement stmt = new SqlSelectStatement((Dialect)null);
        foreach(string col in _pseudoCols) {
          try {
            object o = new SqlTokenizer(col);
            SqlExpression parsedCol = MelmeTro.core.ParserCore.ReadExpression((SqlTokenizer)o, stmt);

            // Entries that parse to anything other than a plain column are skipped, as are entries
            // whose parsing throws.
            if(parsedCol is SqlGeneralColumn) {
              SqlGeneralColumn pseudoCol = (SqlGeneralColumn)parsedCol;

              System.IComparable tableName = pseudoCol.GetTableName();
              string pseudoTable = (object)tableName as string;

              if((Utilities.IsNullOrEmpty(pseudoTable) || Utilities.IsNullOrEmpty(name) || Utilities.EqualIgnoreCase(name, pseudoTable)) /* table match */
                && Utilities.EqualIgnoreCase(requestedCol, pseudoCol.GetColumnName())) { /* requested column == pseudocolumn */

                return true;
              }
            }
          }
          catch(Exception e) { }
        }
      }

      if(null != _buildcols) {
        try {
          // Exists is checked first, so GetExtraInfo is only asked about columns the set holds,
          // and the flag's default is false.
          if(_buildcols.Exists(requestedCol) && (MelmeTro.core.Utilities.GetValueAsBool(_buildcols.GetExtraInfo(requestedCol, nsoftware.IPWorks.ECertMgr.Ⴍ(5, 3, 675257727)), false))) {
            return true;
          }
        } catch(MIRORELException e) { }
      }

      return false;
    }

    /// <summary>
    /// Case-insensitive linear search that returns false when no list is configured.
    /// </summary>
    private bool IsPseudoFunction(string name) {
      if(_pseudoFuncs != null) {
        foreach(string func in _pseudoFuncs) {
          if(Utilities.EqualIgnoreCase(func, name))
            return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Holder for a single daemon logger field that is left unset at construction.
    /// </summary>
    internal sealed class LoggerHolder {
      internal MelmeTro.core.IDaemonLogger Logger;

      internal LoggerHolder() {
      }
    }
  }
}
