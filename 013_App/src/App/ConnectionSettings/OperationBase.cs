/*
 * Holds the request context, the request, its key and the selector options that a concrete
 * operation needs. The constructor takes the connection from the context right away, so a null
 * context fails at construction, and subclasses can use session directly in Execute and Fetch.
 */
using System;
using EvdeFen.Sql;
namespace App.ConnectionSettings
{
    internal abstract class OperationBase : IOperation {
        protected internal DataConnectionBase session;
        protected internal RequestContext context;
        protected internal IRequestMessage request;
        protected internal Object requestKey;
        protected internal NodeSelectorOptions parameters;
        public abstract void Execute();
        public abstract ItemList<IRecord> Fetch();
        protected internal OperationBase(RequestContext context, IRequestMessage request, Object requestKey, NodeSelectorOptions parameters) {
            this.request = request;
            this.requestKey = requestKey;
            this.parameters = parameters;
            this.context = context;
            session = this.context.GetConnection();
        }
    }
}
