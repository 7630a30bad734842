/*
 * Runs a stored-procedure call on a data connection. It works out the procedure's catalog, schema
 * and name from the query, then runs the call through the connection's data-access chain, or, when
 * the name matches one of two built-in names, runs a script found by a core engine context and
 * returns an empty result set. Before running, PrepareParameters checks each bound parameter's
 * name, turns positional names into the procedure's declared parameter names, and can check names
 * against procedure metadata. Validation depends on Initialize having run, which OnPrepare does.
 * The parameter metadata and the built-in/ordinary decision are each cached in a field after the
 * first lookup.
 */
using System;
using System.Collections.Generic;

namespace DataAccess
{
    internal class StoredProcedureStatement : MelmeTro.core.EvdeFenStatement
    {
        /// <summary>
        /// Set once by the static constructor to two names. GetProcedureKind compares the procedure
        /// name against these without regard to case.
        /// </summary>
        private static string[] builtInProcedureNames;
        /// <summary>
        /// Cache for the procedure's parameter metadata. It stays null until GetProcedureParameters
        /// loads it and is never reset here, so later calls reuse the first result.
        /// </summary>
        protected internal MelmeTro.core.SpParameterCollection Parameters;
        /// <summary>
        /// When true, OnPrepare requires the procedure to exist and PrepareParameters requires each
        /// parameter name to appear in the metadata. Only Initialize sets it, from a connection
        /// property.
        /// </summary>
        private bool validateProcedure=false;
        /// <summary>
        /// -1 means not yet computed, 0 marks a built-in procedure and 1 an ordinary one.
        /// GetProcedureKind fills it in on first use.
        /// </summary>
        private int builtInState=-1;
        public StoredProcedureStatement()
        {
            this.validateProcedure = false;
        }
        public override void Initialize()
        {
            // Reads a boolean connection property, defaulting to false when it is absent.
            this.validateProcedure = this._dataConnection.GetConnectionPropertyAsBoolean(ResponseParser.DecodeStringAlternate(6, 333530198, '3'), false);
        }

        public MelmeTro.core.SpParameterCollection GetProcedureParameters()
        {
            object text_;
            IEnumerable<char> schemaName_;
            IComparable objectName_;
            if (this.Parameters == null)
            {
                EvdeFen.Sql.SqlTable oi_tbl = (EvdeFen.Sql.SqlTable)this.GetProcedureTable();
                try
                {
                    text_ = ((EvdeFen.Sql.SqlTable)oi_tbl).GetCatalog();
                    schemaName_ = ((EvdeFen.Sql.SqlTable)oi_tbl).GetSchema();
                    objectName_ = ((EvdeFen.Sql.SqlTable)oi_tbl).GetName();

                    // Schema and name pass through "as string", so a value of any other type
                    // reaches the connection as null.
                    this.Parameters = this._dataConnection.GetProcedureParameterCollection((string)text_, (object)schemaName_ as string, (object)objectName_ as string);
                }
                catch (Exception e)
                {
                    // Any lookup failure is wrapped with its formatted message and inner
                    // exception. Parameters stays null, so the next call tries the lookup again.
                    throw new MelmeTro.MIRORELException(nsoftware.IPWorks.ECertMgr.Ⴍ(15, 5, 675275632), ProtocolException.FormatException(e), e);
                }
            }
            return Parameters;
        }

        protected internal override EvdeFen.Sql.IResultSet ExecuteQuery()
        {
            object qi;
            object oi;

            // This runs before the built-in check, so built-in calls also get their parameter
            // names checked, renamed and bound.
            PrepareParameters();

            // A kind of 0 means built-in, which skips the data-access chain entirely.
            if (0 == GetProcedureKind())
            {
                return ExecuteBuiltInProcedure();
            }

            object xi = GetExecutingDataContextChain();
            // With no prepared query, a fresh SQLQuery is built on each call from the query and
            // command type. Otherwise the prepared query is reused.
            if (_preparedQuery == null)
            {
                qi = new EvdeFen.Sql.SQLQuery(_query, GetCommandType(), (string)null, (string)null);
                oi = ((EvdeFen.Sql.IDataAccess)xi).ExecuteQuery(qi as EvdeFen.Sql.SQLQuery, _commandParameters, GetBehavior());
            }
            else 
            {
                oi = ((EvdeFen.Sql.IDataAccess)xi).ExecuteQuery(_preparedQuery, _commandParameters, GetBehavior());
            }

            // Any other return value raises a provider exception that carries the original query
            // text.
            if (oi is EvdeFen.Sql.IResultSet) return (EvdeFen.Sql.IResultSet)oi;

            object[] xxx = { _query.GetOriginal() };
            throw MelmeTro.core.CoreProviderExceptions.Exception(nsoftware.IPWorks.ECertMgr.Ⴍ(1, 2, 675257362), TDS.Core.TDS_Token.DecodeCachedString(typeof(DataSourceConnection), 3, 1094183645), xxx);
        }

        protected internal override void OnVerifyQueryCanExecute()
        {
            base.OnVerifyQueryCanExecute();
            // When the accessibility constraint is on, the connection must allow the EXECUTE
            // constraint.
            if (_enableAccessibilityConstraint && !_dataConnection.CheckConstraint(MelmeTro.core.ConstraintTypes.EXECUTE))
            {
                object[] xxx = { MelmeTro.Formatters.toitalic.Ⴃ(991553717, '\u0005', 0) };
                throw MelmeTro.core.CoreProviderExceptions.Exception(ResponseParser.DecodeStringFromTable(4, 851935756, '¤'), nsoftware.IPWorks.ECertMgr.Ⴍ(11, 0, 675257422), xxx);
            }

            // Execution is refused when a connection property is true and query passthrough is
            // off.
            if (_dataConnection.GetConnectionPropertyAsBoolean(TDS.Core.TDS_Token.DecodeCachedString(typeof(MasterKeyEncryptor), 8, 1094175347), false) && !_dataConnection.GetQueryPassthrough())
            {
                throw MelmeTro.core.CoreProviderExceptions.Exception(nsoftware.IPWorks.ECertMgr.Ⴍ(3, 1, 675257361), MelmeTro.core.MIMEPart.Ⴃ(null, 5, '©', 278974657), new object[0]);
            }
        }

        protected internal override void OnPrepare()
        {
            EvdeFen.Sql.SqlTable oi_tbl;

            oi_tbl = (EvdeFen.Sql.SqlTable)this.GetProcedureTable();
            // Initialize runs here, so until the statement is prepared, validateProcedure keeps
            // the false value set by the constructor.
            Initialize();
            if ( this.validateProcedure )
            {
                object rs = null;
              
                try
                {
                    // Any exception from the lookup is swallowed and rs stays null. The check
                    // below then treats that the same as an empty collection and raises the
                    // not-found error.
                    rs = this._dataConnection.GetProcedureCollection(((EvdeFen.Sql.SqlTable)oi_tbl).GetCatalog(), ((EvdeFen.Sql.SqlTable)oi_tbl).GetSchema(), ((EvdeFen.Sql.SqlTable)oi_tbl).GetName(), true);
                }
                catch (Exception)
                {
                }
                if (!(rs is MelmeTro.core.SpCollection) || ((MelmeTro.core.SpCollection)rs).GetCount() == 0)
                {
                    object[] xxx = { oi_tbl.GetName() };
                    throw MelmeTro.core.CoreProviderExceptions.Exception(nsoftware.IPWorks.ECertMgr.Ⴍ(15, 1, 675257361), MelmeTro.core.ConnectionOption.DecodeString(14, 1116025265, 1), xxx);
                }
            }

        }

        public override int GetAccessibility()
        {
            int accessibility;		

            // Built-in procedures report an accessibility of 0; every other procedure defers to
            // the base class.
            if (0 != GetProcedureKind() )
            {
                accessibility = base.GetAccessibility();
            }
            else 
            {
                accessibility = 0;
            }
            return accessibility;
        }


        protected internal virtual EvdeFen.Sql.SqlTable GetProcedureTable()
        {
            EvdeFen.Sql.ISqlElement oi = null;
            object oi3;

            // A query with a callable form takes the table from its parsed statement. Otherwise
            // the original text is parsed as a dotted name.
            if (_query.GetCallable() != null)
            {
                oi = _query.GetStatement().GetTable();
            }
            else 
            {

                oi3 = null;
                try
                {
                    oi3 = MelmeTro.core.ParserCore.ParsePeriodTableName(new EvdeFen.Sql.SqlTokenizer(_query.GetOriginal()));
                }
                catch (Exception)
                {
                    // If parsing throws, the whole original text becomes the table name.
                    oi = new EvdeFen.Sql.SqlTable(_query.GetOriginal());
                }

                // If parsing returns null without throwing, oi stays null and the method returns
                // null, which GetProcedureKind checks for.
                if (oi3 != null)
                {
                    // Elements 0, 1 and 2 of the parsed array are passed to the SqlTable
                    // constructor in that order.
                    oi = new EvdeFen.Sql.SqlTable(((string[])oi3)[0], ((string[])oi3)[1], ((string[])oi3)[2]);
                }
            }
            return (EvdeFen.Sql.SqlTable)oi;
        }

        protected internal virtual void PrepareParameters()
        {
            MelmeTro.core.SpParameterCollection ui_procParams;
            MelmeTro.core.j2cs.JavaArrayList<string> li_procParamOrder;
            object lt_;
            EvdeFen.Sql.QueryParameter param_;
            string oi;
            int qv_paramPos;
            char c;
            int qi_;
            int indexofHash;

            ui_procParams = null;
            li_procParamOrder = null;
            // With no command parameters, nothing is checked, renamed or bound.
            if (this._commandParameters != null)
            {
                qv_paramPos = 0;
                lt_ = _commandParameters.GetEnumerator();
                try
                {
                    while (((EvdeFen.Sql.SqlCollectionEnum<EvdeFen.Sql.QueryParameter>)lt_).MoveNext())
                    {
                        param_ = ((EvdeFen.Sql.SqlCollectionEnum<EvdeFen.Sql.QueryParameter>)lt_).Current as EvdeFen.Sql.QueryParameter;
                        // A 1-based position, reported in the error raised for a null entry.
                        qv_paramPos += 1;
                        if (param_ == null)
                        {
                            object[] xxx = { qv_paramPos };
                            throw MelmeTro.core.CoreProviderExceptions.Exception(nsoftware.IPWorks.ECertMgr.Ⴍ(5, 4, 675257364), ResponseParser.DecodeStringFromTable(4, 851960690, '\u0015'), xxx);
                        }

                        oi = param_.GetName();
                        // A null name, or one for which ParseOrLength gives zero or less, is
                        // rejected and the name is passed into the error.
                        if (oi == null || execmodel.ExistsExecutor.ParseOrLength<string>(oi, 'ō', 'Ź') <= 0)
                        {
                            object[] xxx = { oi };
                            throw MelmeTro.core.CoreProviderExceptions.Exception(nsoftware.IPWorks.ECertMgr.Ⴍ(11, 2, 675257362), ResponseParser.DecodeStringFromTable(5, 851942464, '§'), xxx);
                        }
                        // When the name matches, its first character is dropped before any later
                        // checks.
                        if (StringMatcher3.Matches<string, string>(oi, nsoftware.IPWorks.ECertMgr.Ⴍ(7, 7, 675265713), 'ȓ', 'ɳ'))
                        {
                            oi = MelmeTro.core.j2cs.Converter.GetSubstring(oi, 1);
                        }

                        qi_ = -1;
                        // The name is treated as a position when ParseOrLength is positive or its
                        // first character is a digit from 1 to 9. qi_ stays -1 if that parse
                        // throws.
                        if (execmodel.ExistsExecutor.ParseOrLength<string>(oi, 'ˀ', '˴') > 0 || ((c = EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(oi, 0, '+', 69)) >= '1' && c <= '9'))
                        {
                            try
                            {
                                qi_ = execmodel.ExistsExecutor.ParseOrLength<string>(oi, '\u009D', '¨');
                            }
                            catch (Exception)
                            {
                            }

                            // The declared order is built only once per call, and metadata is
                            // loaded only if this call hasn't already loaded it.
                            if (li_procParamOrder == null)
                            {
                                if (ui_procParams == null)
                                {
                                    ui_procParams = GetProcedureParameters();
                                }
                                li_procParamOrder = GetParameterOrder(ui_procParams);
                            }

                            // Positions are 1-based. For example, position 2 reads index 1, the
                            // second declared parameter that is not of type 3. A position past the
                            // end leaves the name unchanged.
                            if (qi_ != -1 && qi_ - 1 < li_procParamOrder.Size())
                            {
                                oi = li_procParamOrder.Get(qi_ - 1);
                                param_.SetName(oi);
                            }
                        }

                        if (this.validateProcedure)
                        {
                            if (ui_procParams == null)
                            {
                                ui_procParams = GetProcedureParameters();
                            }

                            // A name missing from the metadata is still accepted when IndexOfChar
                            // finds a '#' and the text before it is declared. For example, "p#2"
                            // passes if "p" is declared.
                            if (ui_procParams.IndexOf(oi) == -1)
                            {
                                indexofHash = Sha256Variant.IndexOfChar<string>(oi, '#', 839, 817);
                                if (indexofHash == -1 || ui_procParams.IndexOf(MelmeTro.core.j2cs.Converter.GetSubstring(oi, 0, indexofHash)) == -1)
                                {
                                    object[] xxx = { oi };
                                    throw MelmeTro.core.CoreProviderExceptions.Exception(nsoftware.IPWorks.ECertMgr.Ⴍ(1, 3, 675257363), StringResolver.DecodeString(5L, null, 994179770, 4), xxx);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // The enumerator is disposed even when one of the checks above throws.
                    if (lt_ as EvdeFen.Sql.SqlCollectionEnum<EvdeFen.Sql.QueryParameter> != null)
                    {
                        ((IDisposable)lt_).Dispose();
                    }
                }

                // Binding happens only after every parameter has passed the checks. It uses the
                // configured datetime string format, or the default format when none is set.
                App.Messaging.ProviderHelper.BindStatementParameters(_query, _commandParameters, MelmeTro.core.ProviderOptions.Configurations.GetConfigAsString(EvdeFen.Sql.DbOptions.SourceDatetimeStringFormat, EvdeFen.Sql.SqlValue.DEFAULTDATETIMEFORMAT));
            }

        }

        /// <summary>
        /// Returns declared parameter names in metadata order, skipping any whose type is 3.
        /// Positional parameter names index into this list.
        /// </summary>
        private MelmeTro.core.j2cs.JavaArrayList<string> GetParameterOrder(MelmeTro.core.SpParameterCollection procParams)
        {
            MelmeTro.core.j2cs.JavaArrayList<EvdeFen.Sql.SpParameterInfo> oi;
            MelmeTro.core.j2cs.JavaArrayList<string> li;
            int index;
            object oi3;
            oi = (MelmeTro.core.j2cs.JavaArrayList<EvdeFen.Sql.SpParameterInfo>)procParams.ToJavaArrayList();
            li = new MelmeTro.core.j2cs.JavaArrayList<string>();
            for (index = 0; index < oi.Size(); ++index)
            {
                if (((MelmeTro.core.j2cs.JavaArrayList<EvdeFen.Sql.SpParameterInfo>)oi).Get(index).GetParamType() != 3)
                {
                    ((MelmeTro.core.j2cs.JavaArrayList<string>)li).Add((oi as MelmeTro.core.j2cs.JavaArrayList<EvdeFen.Sql.SpParameterInfo>).Get(index).GetParameterName());
                }
            }

            oi3 = (MelmeTro.core.j2cs.JavaArrayList<string>)li;
            return (MelmeTro.core.j2cs.JavaArrayList<string>)oi3;
        }

        private int GetProcedureKind()
        {
            EvdeFen.Sql.ISqlCloneable schemaName_;
            System.Array textValues_;
            int index_;
            IEnumerable<char> text_;
            int nSqliteMasterPos_;
            if (builtInState == -1)
            {
                // Setting 1 before the lookup means a null table, or no match, is cached as
                // ordinary, so the lookup runs at most once per statement.
                builtInState = 1;
                schemaName_ = GetProcedureTable();
                if ((EvdeFen.Sql.SqlTable)schemaName_ == null)
                {
                    return builtInState;
                }
                textValues_ = builtInProcedureNames;

                index_ = 0;
                while (index_ < ((string[])textValues_).Length)
                {
                    text_ = ((string[])textValues_)[index_];
                    // Matching any one entry marks the procedure as built-in and ends the loop.
                    if (MelmeTro.core.Utilities.EqualIgnoreCase(text_.ToString(), ((EvdeFen.Sql.SqlTable)schemaName_).GetName()))
                    {
                        builtInState = 0;
                        break;
                    }
                    ++index_;
                }
            }
            nSqliteMasterPos_ = builtInState;
            return nSqliteMasterPos_;
        }

        /// <summary>
        /// Runs a built-in procedure as a script in a new engine context on the same connection,
        /// passing the command parameters by name.
        /// </summary>
        private EvdeFen.Sql.IResultSet ExecuteBuiltInProcedure()
        {
            int ii_length;
            int qv_position;
            object oi_param;
            object oi;
            object of;
            object oi3;
            EvdeFen.Sql.SqlTable oi_tbl;
            object ro;
            MelmeTro.core.j2cs.JavaHashtable li_param;
            MelmeTro.MIRORELCallback oi_res;

            oi_tbl = (EvdeFen.Sql.SqlTable)this.GetProcedureTable();

            oi = new MelmeTro.core.CoreEngineContext(this._dataConnection, null);
            // The script name is the procedure name plus a fixed suffix, searched in the built-in
            // script location. If no script is found, an exception carrying the procedure name is
            // raised.
            of = ((MelmeTro.core.CoreEngineContext)oi).FindScript(QueryPreparationStatement.ConcatenateValues<string, string>((oi_tbl).GetName(), MelmeTro.core.ConnectionOption.DecodeString(7, 1116032862, 1), 767, 745), MelmeTro.core.CoreEngineContext.SCRIPT_LOC_BUILDIN);
            if (!(of is MelmeTro.core.MIRORELScript))
            {
                object[] xxx = { oi_tbl.GetName() };
                throw MelmeTro.core.CoreProviderExceptions.Exception(nsoftware.IPWorks.ECertMgr.Ⴍ(14, 0, 675257360), MelmeTro.core.ConnectionOption.DecodeString(11, 1116025266, 2), xxx);
            }

            li_param = new MelmeTro.core.j2cs.JavaHashtable();
            if (this._commandParameters != null)
            {
                ii_length = this._commandParameters.Size();
                for (qv_position = 0; qv_position < ii_length; ++qv_position)
                {
                    oi_param = this._commandParameters.Get(qv_position);
                    // Each key is the parameter name passed through ToLowerOrFullPath, and each
                    // value is the parameter value as a string.
                    li_param.Put(StringConverter2.ToLowerOrFullPath<string>(((EvdeFen.Sql.QueryParameter)(oi_param)).GetName(), '?', '%'), ((EvdeFen.Sql.QueryParameter)(oi_param)).GetValueAsString());
                }

            }

            oi_res = new MelmeTro.core.MIRORELResults();
            oi3 = ((MelmeTro.core.CoreEngineContext)oi).CreateMIRORELContext(MelmeTro.core.MIRORELCallArgs.Script(((EvdeFen.Sql.SqlTable)oi_tbl).GetName(), li_param), (MelmeTro.core.MIRORELResults)oi_res);
            ((MelmeTro.core.CoreEngineContext)oi).Execute((MelmeTro.MIRORELContext)oi3, (MelmeTro.core.MIRORELScript)of);
            // The caller gets an empty result set no matter what the script produced.
            ro = new MelmeTro.core.EmptyResultSet();

            return (EvdeFen.Sql.IResultSet)ro;
        }
        static StoredProcedureStatement()
        {
            string[] oi;

            // Registration runs before either name is resolved.
            QueryNormalizer2.RegisterResourceResolver();
            oi = new string[2];
            oi[0] = ResponseParser.DecodeStringAlternate(5, 333528179, '3');
            oi[1] = DaemonDataSourceFactory.ResolveName('L', 1, 1485123066, typeof(IntFieldSerializer));
            StoredProcedureStatement.builtInProcedureNames = oi;
        }
    }
}
