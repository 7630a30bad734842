/*
 * Defines a chain of query-normalization steps. Each link keeps the next link and an exception
 * list, and Do_normalize runs the link's own Normalize before passing the same query to the next
 * link.
 */
namespace MelmeTro.core
{
    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    using DataAccess;

    public abstract class QryNormalizePipeLine : global::DataAccess.PipelineBase
    {
        /// <summary>
        /// A null value ends the chain.
        /// </summary>
        protected internal readonly QryNormalizePipeLine _next;

        protected internal readonly IList<Exception> exceptions;

        internal TableAliasRewriter Options2;

        public abstract override void Normalize(SqlStatement qry, IDataMetadata dataMetadata);

        protected internal QryNormalizePipeLine(QryNormalizePipeLine next, IList<Exception> exceptions)
        {
            _next = next;
            this.exceptions = exceptions;
        }

        public void Do_normalize(SqlQueryStatement qry, IDataMetadata dataMetadata)
        {
            // A failing step does not stop the chain. Its exception is recorded when a list was
            // supplied and is dropped otherwise.
            try
            {
                Normalize(qry, dataMetadata);
            }
            catch (Exception exception)
            {
                if (exceptions != null)
                {
                    exceptions.Add(exception);
                }
            }
            finally
            {
                if (_next != null)
                {
                    // This call sits in finally, so it runs whether or not this step threw. The
                    // call is recursive, so stack depth grows with the length of the chain.
                    _next.Do_normalize(qry, dataMetadata);
                }
            }
        }
    }
}
