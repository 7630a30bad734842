/*
 * Routes batched statements to the first batch-capable data access layer of a connection; when
 * there is no such layer, adding does nothing and the queries return zero, null or an empty array.
 * The batch keys of each added statement are checked once through
 * BatchOperationManager.CheckBatchKeys, and the result is cached per statement until ClearBatch.
 * ExecuteBatch may switch auto-commit off for the run, then commits or rolls back, restores
 * auto-commit and advances batchNumber.
 */
using EvdeFen.Sql;
using System;

namespace App.Messaging {
    internal class BatchOperationWrapper : IBatchOperationMgr
    {
        public void AddBatch(SqlParser parser)
        {
            // With no batch manager the statement is silently ignored; keys are checked before
            // queuing, so a statement whose check throws is never added.
            if (this.batchManager != null)
            {
                this.EnsureBatchKeysChecked(parser);
                this.batchManager.AddBatch(parser);
            }
        }

        public void AddBatch(SqlParser parser, QueryParameterCollection parameters)
        {
            if (this.batchManager != null)
            {
                this.EnsureBatchKeysChecked(parser);
                this.batchManager.AddBatch(parser, parameters);
            }
        }

        public void ClearBatch()
        {
            // Clearing the key cache makes statements added after this point be checked again.
            this.checkedStatements.Clear();
            if (this.batchManager != null)
            {
                this.batchManager.ClearBatch();
            }
        }

        public int[] ExecuteBatch()
        {
            bool autoCommitDisabled = false;
            try
            {
                // The setting defaults to true; auto-commit is changed only when the manager is a
                // data access layer that currently reports auto-commit as on.
                if (this.connection.GetBoolProperty("DisableAutoCommitInBatch", true) && this.IsAutoCommit())
                {
                    autoCommitDisabled = this.SetAutoCommit(false);
                }
            }
            catch (Exception ex)
            {
                // A failure to read or change auto-commit is logged and the batch still runs;
                // autoCommitDisabled stays false, so no commit, rollback or restore follows.
                this.connection.WriteLog(ex.Message, 2);
            }
            int[] array;
            try
            {
                // An empty array is returned when there is no batch manager.
                array = new int[0];
                if (this.batchManager != null)
                {
                    array = this.batchManager.ExecuteBatch();
                    if (autoCommitDisabled)
                    {
                        this.connection.CommitTransaction();
                    }
                }
            }
            catch (Exception ex)
            {
                // A rollback is issued only when this method turned auto-commit off.
                if (autoCommitDisabled)
                {
                    try
                    {
                        this.connection.RollbackTransaction();
                    }
                    catch (Exception rollbackEx)
                    {
                        this.connection.WriteLog(rollbackEx.Message, 2);
                    }
                }
                // Every failure, including one raised by the commit, is rethrown as a
                // MirorelException built from MailException.GetMessage(ex).
                throw new MirorelException("Batch", MailException.GetMessage(ex));
            }
            finally
            {
                // Advances on every call, whether the batch succeeds or fails.
                this.batchNumber++;
                if (autoCommitDisabled)
                {
                    // Auto-commit is restored only when this call turned it off.
                    this.SetAutoCommit(true);
                }
            }
            return array;
        }

        public int GetBatchAffectedRows(int index)
        {
            if (this.batchManager != null)
            {
                return this.batchManager.GetBatchAffectedRows(index);
            }
            return 0;
        }

        public Exception GetBatchError(int index)
        {
            if (this.batchManager != null)
            {
                return this.batchManager.GetBatchError(index);
            }
            return null;
        }

        public int GetBatchCount()
        {
            if (this.batchManager != null)
            {
                return this.batchManager.GetBatchCount();
            }
            return 0;
        }

        private static IBatchOperationMgr FindBatchManager(ConnectionBase connection)
        {
            // Walks the chain from GetDataAccess through GetNext and takes the first layer that
            // implements IBatchOperationMgr; returns null if none does.
            for (IDataAccess dataAccess = connection.GetDataAccess(); dataAccess != null; dataAccess = dataAccess.GetNext())
            {
                if (dataAccess is IBatchOperationMgr)
                {
                    return (IBatchOperationMgr)dataAccess;
                }
            }
            return null;
        }

        private bool IsAutoCommit()
        {
            IBatchOperationMgr batchOperationMgr = this.batchManager;
            return batchOperationMgr is IDataAccess && ((IDataAccess)batchOperationMgr).GetAutoCommit();
        }

        private bool SetAutoCommit(bool autoCommit)
        {
            IBatchOperationMgr batchOperationMgr = this.batchManager;
            var dataAccess = batchOperationMgr as IDataAccess;
            if (dataAccess != null)
            {
                dataAccess.SetAutoCommit(autoCommit);
                return true;
            }
            return false;
        }

        private void EnsureBatchKeysChecked(SqlParser parser)
        {
            SqlStatement sqlStatement = null;
            if (parser != null)
            {
                sqlStatement = parser.GetStatement();
                // A statement that was already checked is skipped. The cache is keyed by the
                // SqlStatement, and a null parser or statement is checked every time without being
                // cached.
                if (sqlStatement != null && this.checkedStatements.ContainsKey(sqlStatement))
                {
                    return;
                }
            }
            BatchOperationManager.CheckBatchKeys(parser, this.connection);
            if (sqlStatement != null)
            {
                this.checkedStatements.Put(sqlStatement, "true");
            }
        }

        public BatchOperationWrapper(ConnectionBase connection)
        {
            this.connection = connection;
            this.checkedStatements = new KeyValueMap<SqlStatement, string>();
            try
            {
                // Any error while locating the manager leaves batchManager null, so the wrapper
                // then does nothing.
                this.batchManager = BatchOperationWrapper.FindBatchManager(connection);
            }
            catch (Exception)
            {
            }
        }

        private ConnectionBase connection;

        private IBatchOperationMgr batchManager;

        private KeyValueMap<SqlStatement, string> checkedStatements;

        /// <summary>
        /// Starts at 1 and counts ExecuteBatch calls.
        /// </summary>
        internal int batchNumber = 1;
    }
}
