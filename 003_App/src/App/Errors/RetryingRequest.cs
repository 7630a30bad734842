/*
 * Runs one operation against an invocation's target and retries it, waiting between attempts, when
 * the failure is or wraps a RetryableException. Execute drives the loop, Dispatch chooses
 * method-call or named-command execution, and RecordRetry advances the shared attempt count, delay
 * and last error. Initialize should run before Execute so the logger, starting delay and attempt
 * limit come from RetryConfig; otherwise maxAttempts stays 1. A ServiceException caused by
 * TransientError instead gets one immediate reconnect dispatch.
 */
using System;
using System.Threading;

namespace App.Errors
{

    internal class RetryingRequest : RequestBase
    {
        private int attempt;
        /// <summary>
        /// Wait in milliseconds passed to Thread.Sleep; reloaded from RetryConfig after a success
        /// or once the loop ends.
        /// </summary>
        private int delay;
        private int maxAttempts;
        /// <summary>
        /// Counts reconnect dispatches and is never reset here, so the reconnect path runs at most
        /// once per instance.
        /// </summary>
        private int transientRetries;
        private string operationName;
        private RequestContext context;
        private Exception lastError;
        protected internal Logger Logger;

        public RetryingRequest( string requestSql,  RequestContext updateableResultSet)
        {
            context = updateableResultSet;
            operationName = requestSql;
            attempt = 0;
            transientRetries = 0;
            maxAttempts = 1;
        }

        public void Execute(IInvocation connectionObject)
        {
            bool flag = false;
            ExecutionScope.ScopeInvocation connectionWrapper = (ExecutionScope.ScopeInvocation)connectionObject.GetScopeInvocation();

            // attempt grows only in RecordRetry, so with maxAttempts 3 the body runs at most three
            // times unless a success or a rethrow ends it sooner.
            while (attempt < maxAttempts)
            {
                RetryableException retryable = null;
                try
                {
                    Dispatch(connectionWrapper);
                    attempt = 0;
                    delay = RetryConfig.GetDelay(Logger);
                    flag = true;
                    break;
                }
                catch (RetryableException ex)
                {
                    retryable = ex;
                }
                catch (ServiceException e)
                {
                    if (RequestHelpers.HasCause(e, typeof(TransientError)) && transientRetries < 1)
                    {
                        RequestTracker tracker = new RequestTracker(Logger, null);
                        tracker.SetState(RequestState.Reconnect);

                        // This second dispatch is outside the try, so any exception it throws
                        // leaves Execute directly with no further retries.
                        Dispatch(connectionWrapper);

                        transientRetries++;
                        attempt = 0;
                        delay = RetryConfig.GetDelay(Logger);
                        flag = true;
                        break;
                    }
                    else
                    {
                        retryable = FindRetryable(e);
                        if (retryable == null)
                        {
                            // A ServiceException with no RetryableException in its inner chain is
                            // not retried.
                            throw;
                        }
                    }
                }
                if (retryable != null)
                {
                    // A positive retry-after replaces the delay and stays in effect for later
                    // attempts; zero keeps the current delay.
                    if(retryable.GetRetryAfter() > 0)
                    {
                        delay = retryable.GetRetryAfter();
                    }
                    Thread.Sleep(delay);
                    RecordRetry(retryable);
                }
            }

            // Reached when every attempt failed; counters reset so the instance can run again,
            // then the last retryable error is thrown.
            if (!flag)
            {
                attempt = 0;
                delay = RetryConfig.GetDelay(Logger);
                if (lastError != null)
                {
                    throw lastError;
                }
            }
        }

        public string GetOperationName()
        {
            string name = operationName;
            return name;
        }

        internal void Initialize(Logger logger)
        {
            Logger = logger;
            delay = RetryConfig.GetDelay(Logger);
            maxAttempts = RetryConfig.GetMaxAttempts(Logger);
        }

        private void Dispatch(ExecutionScope.ScopeInvocation invocation)
        {
            if (invocation.Operation is MethodCall)
            {
                InvokeMethod((MethodCall)invocation.Operation, invocation);
            }
            else if (invocation.Operation is string)
            {
                InvokeNamed((string)invocation.Operation, invocation);
            }
            else
            {
                throw new ServiceException("CoreException", "Unsupported operation.");
            }
        }

        private void InvokeMethod(MethodCall call, ExecutionScope.ScopeInvocation invocation)
        {
            invocation.Target.Invoke(call, context);
        }

        private void InvokeNamed(string name, ExecutionScope.ScopeInvocation invocation)
        {
            MethodDescriptor descriptor = invocation.Resolver.Resolve(name);

            if (descriptor == null)
            {
                throw new ServiceException("CoreException", "Unsupported operation.");
            }

            RequestContext requestContext = invocation.Target.CreateContext();
            ((IContextFlag)requestContext).SetFlag(true);
            RequestHelpers.CopyValues(context, requestContext, false);
            ((IContextFlag)requestContext).SetFlag(false);

            // With no parameters the command runs directly; otherwise the parameters are bound and
            // applied to the target's execution token.
            if (RequestHelpers.IsEmpty(descriptor.Parameters))
            {
                invocation.Target.ExecuteCommand(descriptor.Command);
            }
            else
            {
                ParameterBinder binder = new ParameterBinder(null);
                ExecutionToken token = ((IInvocationSource)invocation.Target).GetToken();
                binder.Bind(descriptor.Name, descriptor.ParameterTypes, descriptor.Parameters, null, null);

                binder.Apply(token);
            }
        }

        private void RecordRetry(RetryableException error)
        {
            attempt++;

            // A negative retry-after doubles the delay for the next wait, since the current sleep
            // already used the old value: 100 becomes 200, then 400.
            if (error.GetRetryAfter() < 0)
            {
                delay = delay * 2;
            }

            lastError = error;

            if (Logger != null)
            {
                string message = StringFormatter.Format("Retrying the request attempt number [{0}] after finding error: {1}", new object[] { attempt, RequestHelpers.GetMessage(error) });
                Logger.Log(message, 2);
            }
        }

        private RetryableException FindRetryable(ServiceException error)
        {
            // The search starts at the inner exception, so the error itself is never matched.
            System.Exception e = error.InnerException;

            while (e != null)
            {
                if (e is RetryableException)
                {
                    RetryableException o = (RetryableException)e;
                    return o;
                }
                e = e.InnerException;
            }

            return null;
        }
    }
}
