/*
 * Wraps an IOperation so that Execute and Fetch rerun it while it fails with a RetryableException,
 * either thrown directly or nested inside an ApiException, sleeping between attempts. The retry
 * limit and starting wait come from the connection's properties, then the global options, then
 * built-in defaults, all read once in the constructor. Each failure bumps a shared attempt
 * counter, may double the wait, is added to the error list and is logged. Success resets the
 * counter and wait and clears the list. When attempts run out the loop ends without throwing,
 * leaving the failures in GetErrors.
 */
using System;
using EvdeFen.Sql;
using System.Threading;
namespace App.ConnectionSettings
{
    internal class RetryingOperation : IOperation {
        private IDataConnection connection;
        private int attempts;
        private int waitTime;
        private int maxRetries;
        private IOperation operation;
        /// <summary>
        /// Failures since the last success; exposed through GetErrors.
        /// </summary>
        private ItemList<RetryableException> errors;
        public RetryingOperation(IDataConnection connection, IOperation operation) {
            this.connection = connection;
            this.operation = operation;
            errors = new ItemList<RetryableException>();
            attempts = 0;
            waitTime = GetRetryWaitTime();
            maxRetries = GetMaxRetries();
        }
        /// <summary>
        /// The loop ends either on success or when attempts reaches maxRetries; an ApiException
        /// with no retryable cause is rethrown at once.
        /// </summary>
        public void Execute() {
            bool succeeded = false;
            while (!RetriesExhausted()) {
                RetryableException error = null;
                try {
                    operation.Execute();
                    succeeded = true;
                    // Resetting here lets the same instance be reused for a later call with the
                    // full retry budget and the base wait.
                    attempts = 0;
                    waitTime = GetRetryWaitTime();
                    break;
                } catch (RetryableException ex) {
                    error = ex;
                } catch (ApiException ex) {
                    error = FindRetryable(ex);
                    if (error == null) {
                        throw ex;
                    }
                }
                if (error != null) {
                    // A positive wait carried by the error overrides the current one; zero or
                    // negative keeps it.
                    if (error.GetRetryWait() > 0) {
                        waitTime = error.GetRetryWait();
                    }
                    Thread.Sleep(waitTime);
                    RecordFailure(error);
                }
            }
            if (succeeded) {
                errors.Clear();
            }
        }
        public void ExecuteInner() {
            operation.Execute();
        }
        public ItemList<IRecord> Fetch() {
            bool succeeded = false;
            ItemList<IRecord> records = null;
            while (!RetriesExhausted()) {
                RetryableException error = null;
                try {
                    records = operation.Fetch();
                    succeeded = true;
                    attempts = 0;
                    waitTime = GetRetryWaitTime();
                    break;
                } catch (RetryableException ex) {
                    error = ex;
                } catch (ApiException ex) {
                    error = FindRetryable(ex);
                    if (error == null) {
                        throw ex;
                    }
                }
                if (error != null) {
                    if (error.GetRetryWait() > 0) {
                        waitTime = error.GetRetryWait();
                    }
                    Thread.Sleep(waitTime);
                    RecordFailure(error);
                    if (!RetriesExhausted()) {
                        ExecuteInner();
                    }
                }
            }
            if (succeeded) {
                errors.Clear();
            }
            // Stays null if every attempt failed, since records is only assigned on success.
            return records;
        }
        public ItemList<RetryableException> GetErrors() {
            return errors;
        }
        private bool RetriesExhausted() {
            bool exhausted = attempts >= maxRetries;
            return exhausted;
        }
        /// <summary>
        /// With the defaults and errors reporting -1, the sleeps run 2000, 4000, 8000 and 16000 ms,
        /// and the fourth failure exhausts the loop; the sleep happens even after the last failure.
        /// </summary>
        private void RecordFailure(RetryableException error) {
            attempts++;
            // Doubling happens only when the error gives a negative wait; a zero wait leaves
            // waitTime unchanged.
            if (error.GetRetryWait() < 0) {
                waitTime *= 2;
            }
            errors.Add(error);
            if (connection is DataConnectionBase) {
                DataConnectionBase session = (DataConnectionBase)connection;
                session.Log(TextFormat.Format("Retrying the request attempt number [{0}] after finding error: {1}", new Object[] { attempts, StringHelper.GetErrorMessage(error) }), 2);
            }
        }
        /// <summary>
        /// The connection property wins if it is zero or more, else the global option if zero or
        /// more, else 2000 ms; a property read that throws ApiException counts as unset.
        /// </summary>
        private int GetRetryWaitTime() {
            int result;
            int configured = 0;
            try {
                configured = StringHelper.ParseInt(connection.GetConnectionProperty("RetryWaitTime"), -1);
            } catch (ApiException) {
                configured = -1;
            }
            if (configured > -1) {
                result = configured;
            } else {
                if (DataAccessFactory.OptionBuilder.GetConfigAsInteger(DbOptions.RetryWaitTime) > -1) {
                    result = DataAccessFactory.OptionBuilder.GetConfigAsInteger(DbOptions.RetryWaitTime);
                } else {
                    result = 2000;
                }
            }
            return result;
        }
        private int GetMaxRetries() {
            int result;
            int configured = 0;
            try {
                configured = StringHelper.ParseInt(connection.GetConnectionProperty("MaximumRequestRetries"), -1);
            } catch (ApiException) {
                configured = -1;
            }
            if (configured > -1) {
                result = configured;
            } else {
                if (DataAccessFactory.OptionBuilder.GetConfigAsInteger(DbOptions.MaximumRequestRetries) > -1) {
                    result = DataAccessFactory.OptionBuilder.GetConfigAsInteger(DbOptions.MaximumRequestRetries);
                } else {
                    result = 4;
                }
            }
            // A zero or negative limit becomes 1, so the loop always makes at least one attempt.
            if (result <= 0) {
                result = 1;
            }
            return result;
        }
        /// <summary>
        /// Walks the InnerException chain and returns the first RetryableException, or null if none
        /// is nested.
        /// </summary>
        private RetryableException FindRetryable(ApiException exception) {
            var inner = exception.InnerException;
            while (inner != null) {
                if (inner is RetryableException) {
                    return (RetryableException)inner;
                }
                inner = inner.InnerException;
            }
            return null;
        }
    }
}
