/*
 * Runs a statement either by passing the query to the executing data-context chain or, when the
 * connection uses the "REFRESH" OAuth grant type without AutoCache, by running a script named
 * "cache" that works from the query's CREATE TABLE definition. OnVerifyQueryCanExecute picks the
 * mode and stores it in useCacheScript, so it must run before ExecuteQuery; otherwise the field
 * stays false and the chain path is used. The cache path fills the script's input item with table
 * and column details, runs the script, and resets the connection's metadata cache for the table
 * when the script reports a positive count. The engine context is built once and reused.
 */
using System;

namespace DataAccess
{
  internal sealed class ColumnsQueryStatement : MelmeTro.core.EvdeFenStatement
  {
        /// <summary>
        /// Set only by OnVerifyQueryCanExecute and read by ExecuteQuery to choose the execution
        /// path.
        /// </summary>
        private bool useCacheScript = false;
        protected internal override EvdeFen.Sql.IResultSet ExecuteQuery()
        {
          EvdeFen.Sql.SQLQuery query = new EvdeFen.Sql.SQLQuery(this._query, this._commandType, null, null);
          object result;
          if (this.useCacheScript)
            result = this.ExecuteCacheScript();
          else
            result = this.GetExecutingDataContextChain().ExecuteQuery(query, this._commandParameters, this._behavior);
          // The "as" cast yields null instead of throwing when the result is not an IResultSet.
          return result as EvdeFen.Sql.IResultSet;
        }
  
        protected internal override void OnVerifyQueryCanExecute()
        {
          base.OnVerifyQueryCanExecute();
          // The DDL check runs when accessibility constraints are enabled, and a failure throws
          // before any mode is chosen.
          if (this._enableAccessibilityConstraint && !this._dataConnection.CheckConstraint(MelmeTro.core.ConstraintTypes.DDL))
          {
            object[] ddlArgs = new object[1];
            ddlArgs[0] = ReturnValueCommand.DecodeTableEntry(1079459495, 3, 4, 8L);
            throw MelmeTro.core.CoreProviderExceptions.Exception(ReturnValueCommand.DecodeTableEntry(1079471050, 16, 2, 13L), nsoftware.IPWorks.ECertMgr.Ⴍ(3, 1, 675257423), ddlArgs);
          }
          object grantType = this._dataConnection.GetConnectionProperty("OAuthGrantType");
          object autoCache = this._dataConnection.GetConnectionPropertyAsBoolean("AutoCache", false);
          // Case is ignored, so "refresh" with AutoCache unset (false by default) selects the
          // script, while AutoCache true selects the chain.
          this.useCacheScript = MelmeTro.core.Utilities.EqualIgnoreCaseInvariant("REFRESH", (string) grantType) && !Convert.ToBoolean(autoCache);
          if (!this.useCacheScript)
            return;
          // The schema-creation check applies only in cache-script mode.
          if (this._enableAccessibilityConstraint && !this._dataConnection.CheckConstraint(MelmeTro.core.ConstraintTypes.CREATE_SCHEMA))
          {
            object[] schemaArgs = new object[1];
            schemaArgs[0] = ResponseParser.DecodeStringAlternate(3, 333530000, '`');
            throw MelmeTro.core.CoreProviderExceptions.Exception(ReturnValueCommand.DecodeTableEntry(1079471048, 7, 0, 6L), nsoftware.IPWorks.ECertMgr.Ⴍ(1, 3, 675257421), schemaArgs);
          }
        }
  
        private EvdeFen.Sql.IResultSet ExecuteCacheScript()
        {
          // The cast assumes the query holds a CREATE TABLE statement and throws
          // InvalidCastException otherwise.
          EvdeFen.Sql.SqlCreateTableStatement createTableStatement = (EvdeFen.Sql.SqlCreateTableStatement) this._query.GetCreateTable();
          EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumnDefinition> columnDefinitions = createTableStatement.GetColumnDefinitions();
          MelmeTro.core.CoreEngineContext context = this.GetEngineContext();
          MelmeTro.core.MIRORELScript script = context.FindScript("cache");
          // With no "cache" script, nothing runs and an update result of 0 is returned.
          if (script == null)
            return (EvdeFen.Sql.IResultSet) new MelmeTro.core.UpdateResultSet(0);
          MelmeTro.core.MIRORELResults mirorelResults = new MelmeTro.core.MIRORELResults();
          MelmeTro.MIRORELContext mirorelContext = context.CreateMIRORELContext(null, mirorelResults);
          ConfigNode mirorelItem = (ConfigNode) ((VectorMirorelItem) mirorelContext.GetInputItem()).GetVectorItem();
          EvdeFen.Sql.SqlTable sqlTable = (EvdeFen.Sql.SqlTable) createTableStatement.GetTable();
          // String concatenation turns the boolean into "True" or "False".
          mirorelItem.SetValue("create_ifnotexists", "" + createTableStatement.GetCreateIfNotExists());
          // The table's own catalog and schema take priority, and the connection's names fill in
          // when they are empty.
          if (!MelmeTro.core.Utilities.IsNullOrEmpty(sqlTable.GetCatalog()))
            mirorelItem.SetValue("catalog", sqlTable.GetCatalog());
          else
            mirorelItem.SetValue("catalog", this._dataConnection.GetCatalogName());
          if (!MelmeTro.core.Utilities.IsNullOrEmpty(sqlTable.GetSchema()))
            mirorelItem.SetValue("schema", sqlTable.GetSchema());
          else
            mirorelItem.SetValue("schema", this._dataConnection.GetSchemaName());
          mirorelItem.SetValue("table", sqlTable.GetName());
          // Each column uses the same index in every cols_* array, so entry i in each array
          // describes the same column.
          for (int index = 0; index < columnDefinitions.Size(); ++index)
          {
              EvdeFen.Sql.SqlColumnDefinition sqlColumnDefinition = columnDefinitions.Get(index);
            mirorelItem.SetValueAt("cols_name", sqlColumnDefinition.ColumnName, index);
            mirorelItem.SetValueAt("cols_type", sqlColumnDefinition.DataType, index);
            mirorelItem.SetValueAt("cols_size", sqlColumnDefinition.ColumnSize, index);
            // A missing scale is sent as "0".
            mirorelItem.SetValueAt("cols_scale", sqlColumnDefinition.Scale == null ? "0" : sqlColumnDefinition.Scale, index);
            mirorelItem.SetValueAt("cols_key", sqlColumnDefinition.IsKey.ToString(), index);
            mirorelItem.SetValueAt("cols_nullable", sqlColumnDefinition.IsNullable.ToString(), index);
            mirorelItem.SetValueAt("cols_default", sqlColumnDefinition.DefaultValue, index);
            mirorelItem.SetValueAt("cols_autoincrement", sqlColumnDefinition.AutoIncrement, index);
          }
          mirorelItem.SetValue("location", this._dataConnection.GetLocation());
          context.Execute(mirorelContext, script);
            MelmeTro.core.j2cs.JavaArrayList<MelmeTro.MIRORELItem> results = mirorelResults.GetItems();
          int count = 0;
          if (results.Size() > 0)
            count = MelmeTro.core.Utilities.GetValueAsInt(results.Get(0).GetAttr("count"), 0);
          if (count > 0)
            this._dataConnection.ResetMetaCacheTable(sqlTable.GetCatalog(), sqlTable.GetSchema(), sqlTable.GetName());
          // The returned update count is 0 whatever count the script reported.
          return (EvdeFen.Sql.IResultSet) new MelmeTro.core.UpdateResultSet(0);
        }
        private MelmeTro.core.CoreEngineContext GetEngineContext()
        {
          // Created on first use and kept in engineContext for later calls on this statement.
          if (this.engineContext == null)
            this.engineContext = new MelmeTro.core.CoreEngineContext(this._dataConnection, this.GetExecutingDataContextChain());
          return this.engineContext;
        }
        private MelmeTro.core.CoreEngineContext engineContext;
    }
}
