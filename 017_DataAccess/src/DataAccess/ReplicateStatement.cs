/*
 * Runs a replicate (sync) statement through the base statement's lifecycle. Initialize opens a
 * cache data access and builds the cache options, storing any failure instead of throwing it.
 * OnPrepare then rethrows that failure, builds the per-table steps, parses the start and end dates
 * and creates the writer. ExecuteQuery walks the steps, holding a lock on each target table, and
 * OnExecuted logs the totals. The phases share their state through fileMover (data access, steps,
 * dates, counters, last error), so Initialize must run before OnPrepare, and OnPrepare before
 * ExecuteQuery.
 */
using System;

namespace DataAccess
{
	//Class 'Replicate' - Sync (Replicate Operator)
	internal sealed partial class ReplicateStatement : MelmeTro.core.EvdeFenStatement
	{
		#region Members

		private static EvdeFen.Sql.SqlGeneralColumn generalColumn;

        public static string Label;

        EvdeFen.Sql.ILogger logger = null;
		CacheLoader replicateWriter;
		MelmeTro.core.j2cs.JavaHashtable<string, string> Replication = null;

		private MelmeTro.core.StatusTableUpgradeManager upgradeManager;
		public MelmeTro.core.CacheOptions Options;
		/// <summary>
		/// Initialize sets this back to 0 on every call, whether or not it succeeds.
		/// </summary>
		public int MinimumAge = 0;
		#endregion

		#region Constructors

		/// <summary>
		/// The parameterless constructor turns the accessibility constraint on.
		/// </summary>
		public ReplicateStatement() : this(true)
		{
		}
        /// <summary>
        /// Carries state from one phase to the next: the opened data access, the step array, the
        /// parsed dates, the written and deleted counters and any error caught in Initialize.
        /// </summary>
        private MelmeTro.FileOps.Move.ExecState fileMover = new MelmeTro.FileOps.Move.ExecState();
        public ReplicateStatement(bool a) 
		{
			// OnVerifyQueryCanExecute checks the REPLICATE constraint only when this flag is true.
			this._enableAccessibilityConstraint = a;
		}
		#endregion

		#region Initialize
		public override void Initialize()
		{
			base.Initialize();
			object a = null;
			// Any exception is stored in fileMover.LastError instead of being thrown, so
			// Initialize always finishes and OnPrepare raises the error later.
			try
			{
				a = OpenDataAccess();
                object b = BuildCacheOptions(LoadOptionValues((EvdeFen.Sql.IDataAccess)a));

				// Merges the connection string, the query's own replicate options and the options
				// loaded from the data access. If ToOptionMap does not return a JavaHashtable, the
				// as cast passes null.
				Options = MelmeTro.core.CacheOptions.Create(_dataConnection.CreateConnectionString(false), ToOptionMap(_query.GetReplicate().GetOptions()) as MelmeTro.core.j2cs.JavaHashtable<string, string>, (MelmeTro.core.CacheOptions)b);
				// A null or empty temp-table suffix is replaced with a default value.
				if(MelmeTro.core.Utilities.IsNullOrEmpty(Options.TempTableSuffix))
					Options.TempTableSuffix = StringResolver.DecodeString(10, null, 994179555, 0);

                // MergeAlways comes from provider configuration and defaults to false.
                Options.MergeAlways = MelmeTro.core.ProviderOptions.Configurations.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.MergeAlways, false);
			}
			catch (Exception b)
			{
                fileMover.LastError = b;
			}
            MinimumAge = 0;
		}
		#endregion

		#region Override

		protected internal override void OnVerifyQueryCanExecute()
		{
			base.OnVerifyQueryCanExecute();

			if (this._enableAccessibilityConstraint && !(this._dataConnection.CheckConstraint(MelmeTro.core.ConstraintTypes.REPLICATE)))
				throw MelmeTro.core.CoreProviderExceptions.Exception("Limited", "ConstaintsBreached", new object[] {MelmeTro.core.ConnectionOption.DecodeString(11, 1116025343, 5) });
			
		}

		protected internal override void OnPrepare()
		{

			// Rethrows the error that Initialize deferred.
			if(fileMover.LastError != null)
				throw fileMover.LastError;

			logger = _dataConnection.GetLogger();

			fileMover.Items = BuildReplicateTables(_query.GetReplicate()) as ReplicateStatement.JoinStep[];

			// Upgrade-only runs skip date parsing and the upgrade check. They create a writer only
			// when the status table is in use.
			if (Options.UpgradeOnly)
			{
				if (!(Options.IgnoreUsingStatusTable))
				{
					replicateWriter = CacheLoader.Create2(_dataConnection, Options);
				}
			}
			else
			{
				// StartTime is cleared first, so an empty ReplicateStartDate leaves it null.
				fileMover.StartTime = null;
				if (!(MelmeTro.core.Utilities.IsNullOrEmpty(this.Options.ReplicateStartDate)))
				{
					try
					{
                        // If parsing fails, two localized messages are joined into one exception
                        // that keeps the parse error as its inner exception.
                        fileMover.StartTime = (MelmeTro.core.MIRORELDateTime)MelmeTro.core.MIRORELDateTime.Parse(this.Options.ReplicateStartDate);
					}
					catch (Exception ex)
					{
                        string a;object y;
                            y = MelmeTro.core.CoreProviderExceptions.LocalizedMessage(MelmeTro.core.ConnectionOption.DecodeString(8, 1116034073, 5), new object[0]);
                            a = MelmeTro.core.CoreProviderExceptions.LocalizedMessage(nsoftware.IPWorks.ECertMgr.Ⴍ(14, 6, 675257270), new object[] { this.Options.ReplicateStartDate });

						throw new Exception(((string)(y)) + ((string)(a)), ex);
					} 
				}

				if (!(MelmeTro.core.Utilities.IsNullOrEmpty(this.Options.ReplicateEndDate)))
				{
					try
					{
                        fileMover.EndTime=(MelmeTro.core.MIRORELDateTime)MelmeTro.core.MIRORELDateTime.Parse(this.Options.ReplicateEndDate);
					}
					catch (Exception ex)
					{
                        string a;object y;

                            y = MelmeTro.core.CoreProviderExceptions.LocalizedMessage(TDS.Core.TDS_Token.DecodeCachedString(typeof(ByteBuffer4), 4, 1094183063), new object[0]);
                            a = MelmeTro.core.CoreProviderExceptions.LocalizedMessage(nsoftware.IPWorks.ECertMgr.Ⴍ(12, 8, 675257272), new object[] { this.Options.ReplicateEndDate });
						throw new Exception(((string)(y)) + ((string)(a)), ex);
					} 
				}

				// This only ever sets SkipDeleted to true; it never clears it.
				if (_query.GetCache().IsSkipDeleted())
				{
                    Options.SkipDeleted = true;
				}

                if (!(Options.IgnoreUsingStatusTable))
                {
                    replicateWriter = CacheLoader.Create2(_dataConnection, Options);
                    object obj = GetUpgradeManager();
                    // A status table that still needs an upgrade makes the statement fail as
                    // read-only. Only the UpgradeOnly path bypasses this check.
                    if ((obj as MelmeTro.core.StatusTableUpgradeManager).NeedToUpgrade())
                    {

                        throw MelmeTro.core.CoreProviderExceptions.Exception("ReadOnly", "ReadOnlyConnection", new object[] { });
                    }
                }
			}
            
		}

		protected internal override void OnExecuting()
		{
			base.OnExecuting();
			// Logs only if OnPrepare has already obtained a logger.
			if(logger != null)
			    logger.Log(2, ("Executing"), MelmeTro.core.CoreLogMessages.LocalizedMessage("Executing SYNC query {0}", new object[] { _query.GetOriginal() }));
		}

		protected internal override EvdeFen.Sql.IResultSet ExecuteQuery()
		{
			int num = 0;
			object obj = null;

			object cols = null;

			// In upgrade-only mode the result is the sum of the rows affected by ReplicateTable
			// for each step.
			if(Options.UpgradeOnly)
			{
				foreach(ReplicateStatement.JoinStep replicate_child in fileMover.Items)
				{
					object ResultSet = ReplicateTable(replicate_child.ReplicateStatement);
					num += ((EvdeFen.Sql.IResultSet)ResultSet).GetRowsAffected();
				}

				return new MelmeTro.core.UpdateResultSet(num);
			}

			// Both counters are reset on each execution.
			fileMover.Attempts = 0;
			fileMover.Index = 0;
			try
			{
				// Registers the statement under the connection id and the current time. The key
				// that comes back is pinned here and removed in the outer finally.
				cols = App.Messaging.StatementRegistry.GetOrCreate(this, _dataConnection.GetConnectionId(), MelmeTro.core.MIRORELDateTime.Now());
				App.Messaging.StatementRegistry.SetPinned(cols as string, true);
				if (obj == null)
				{
					obj = fileMover.Items;
				}
				for(int i = 0; i < ((ReplicateStatement.JoinStep[]) obj).Length; i++)
				{
					object b = ((ReplicateStatement.JoinStep[]) obj)[i];

					object a = null;

					try
					{
						// If CreateReplicateLock throws, a stays null and the finally block passes
						// null to ReleaseLock.
						a = CreateReplicateLock(((ReplicateStatement.JoinStep)b).GetTargetTable());
						((ReplicateStatement.JoinStep)b).ReplicateRows(cols as string, GetCommandParameters());
					}
					catch (MelmeTro.core.ReplicateBusyException busyEx)
					{
						// A table that another replicate is using is skipped with a level-4 log
						// entry, and the run carries on.
						if(logger != null)
						    logger.Log(4, ("Error during replicating table"), MelmeTro.core.CoreLogMessages.LocalizedMessage("Skipping replicate table '{0}' because it is in use by other replicate.", new object[] { ((ReplicateStatement.JoinStep)b).GetTargetTable().GetName() }));
						continue;
					}
					catch (Exception ex)
					{
						if (logger != null)
						    logger.Log(1, ("Error During Sync Table : "), MelmeTro.core.CoreLogMessages.LocalizedMessage("There is an error occured during the sync. Error : {0}", new object[] { MelmeTro.core.Utilities.GetExceptionMessage((ex)) }));

						// Any other error is rethrown unless there are at least two steps and
						// ContinueOnError is set. With a single step, every error propagates.
						if (fileMover.Items.Length <= 1 || !Options.ContinueOnError)
							throw;
						continue;
					}

					finally
					{
						// This also runs when the loop continues after an error, so a lock is
						// released on every path.
						this.ReleaseLock((MelmeTro.core.ReplicateLock)a);
					}

					// Only tables that complete add to the totals: GetIndex goes into Attempts,
					// which is returned, and GetOffset goes into Index.
					fileMover.Attempts += ((ReplicateStatement.JoinStep)b).GetIndex();
					fileMover.Index = fileMover.Index + ((ReplicateStatement.JoinStep)b).GetOffset();
				}
				return new MelmeTro.core.UpdateResultSet(fileMover.Attempts);
			}
			catch (Exception ex)
			{
				if(logger != null)
                    logger.Log(0, ("Fatal Error for Sync Query : "), StringResolver.DecodeString(15, null, 994179656, 1) + ProtocolException.FormatException(ex));
				
				throw;
			}
			finally
			{
				// The registry entry is removed on every exit, including rethrown errors.
				App.Messaging.StatementRegistry.Remove(cols as string);
			}
		}

        protected internal override EvdeFen.Sql.IResultSet OnExecuted(EvdeFen.Sql.IResultSet value)
		{
            // Index is reported as Written and Attempts as Deleted. The time is milliseconds
            // elapsed since queryStartTime.
            if(logger != null)
			    logger.Log(1, ResponseParser.Encode(2, 333513040, 'Ø'), MelmeTro.core.CoreLogMessages.LocalizedMessage("Sync Target: {0}, Written : {1}, Deleted : {2}, Time: {3}MS", new object[] { _query.GetOriginal(), fileMover.Index, fileMover.Attempts, TimeHelper.GetUnixTimeMilliseconds() - queryStartTime }));
			return value;
		}

		public override void Close()
		{
			// Disconnects only when multiple connections are allowed, which matches OpenDataAccess
			// calling Connect only in that case.
			if(fileMover.DataAccess != null && fileMover.DataAccess.GetDbOption().AllowMultipleConnections)
			{
				fileMover.DataAccess.Disconnect();
				fileMover.DataAccess = null;
			}

			base.Close();
		}


		public EvdeFen.Sql.IDataAccess OpenDataAccess()
		{
			object value;

			// The data access is opened once and then reused. If the first context does not allow
			// multiple connections, the context from GetCacheDataContext(false) is kept without
			// calling Connect. Otherwise the first context is connected and kept.
			if (fileMover.DataAccess == null)
			{
                value = _dataConnection.GetCacheDataContext(true);
                if (!(((EvdeFen.Sql.IDataAccess)value).GetDbOption().AllowMultipleConnections))
                {
                    fileMover.DataAccess = _dataConnection.GetCacheDataContext(false) as EvdeFen.Sql.IDataAccess;
                    return fileMover.DataAccess;
                }

                fileMover.DataAccess = value as EvdeFen.Sql.IDataAccess;
                fileMover.DataAccess.Connect();
			}
			value = fileMover.DataAccess; 
			return value as EvdeFen.Sql.IDataAccess;
		}

        protected internal EvdeFen.Sql.IResultSet ExecuteStatement(App.Messaging.CacheStatementExecutor a, EvdeFen.Sql.QueryParameterCollection b)
		{
			object value;

			// Returns null if the executor's result is not an IResultSet.
			value = a.Execute(b);

			return value as EvdeFen.Sql.IResultSet;
		}
        #endregion
	}
}
