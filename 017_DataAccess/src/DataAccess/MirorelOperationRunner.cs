/*
 * Runs one MIRORELOperation against a FeedContext. The operation comes either from the constructor
 * or from a name parsed out of a query string, and in the second case it is created lazily from
 * the context. SetAck resets the parameters, creates the operation if needed, and calls
 * PrepareAndExecute. That method pops entries off the context, evaluates them through a cached
 * QueryBuilder, and then executes the operation or replays items stored in ConnectionSession.
 * OnEvent forwards events only after PrepareAndExecute has stored the settings sink.
 */
using System;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data;
using System.Data.Common;
using MelmeTro;

namespace DataAccess
{
    internal sealed class MirorelOperationRunner : IPacketSink, IEventSink
    {
        /// <summary>
        /// Query text from BuildQuery in the string constructor, empty in the operation
        /// constructor; it seeds the QueryBuilder.
        /// </summary>
        private string sourceText;
        private string operationName;
        /// <summary>
        /// Set by SendText; it is appended to state.Name only when SetAck has to create the
        /// operation.
        /// </summary>
        private string pendingText;
        private MelmeTro.MIRORELOperation operation = null;
        private QueryBuilder queryBuilder = null;
        private MelmeTro.core.SessionBase.QueryState state;

        IEventSink eventSink = null;

        /// <summary>
        /// BuildQuery fills state.Parameters, and its return value becomes both the operation name
        /// and the builder's source text.
        /// </summary>
        public MirorelOperationRunner(string query)
        {
            state = new MelmeTro.core.SessionBase.QueryState();
            state.Name = "";
            pendingText = "";
            state.Parameters = new ConfigNode();
            state.Name = query;
            operationName = ConfigParser.BuildQuery(query, state.Parameters);
            sourceText = operationName;
        }

        public MirorelOperationRunner(MelmeTro.MIRORELOperation operation)
        {
            state = new MelmeTro.core.SessionBase.QueryState();
            state.Name = "";
            pendingText = "";
            state.Parameters = new ConfigNode();

            this.operation = operation;
            operationName = ConfigParser.GetOperationName(operation);
            sourceText = "";
        }

        /// <summary>
        /// Creates the operation and the builder on first use and reuses them afterwards; an Info
        /// result that is not a string is skipped.
        /// </summary>
        public QueryBuilder GetAckState(FeedContext context)
        {
            if (operation == null)
            {
                operation = context.CreateOperation(operationName);
            }
            if (queryBuilder == null)
            {
                queryBuilder = new QueryBuilder(null, sourceText);
                string info = operation.Info() as string;
                if (info != null)
                {
                    queryBuilder.AddArguments(new string[] { info });
                }
            }
            return queryBuilder;
        }

        public void SendText(string text)
        {
            this.pendingText = text;
        }

        public void SetAck(FeedContext context, bool ack)
        {
            // Parameters are replaced on every call, so values from an earlier call do not carry
            // over.
            state.Parameters = new ConfigNode();
            if (operation == null)
            {
                operation = context.CreateOperation(operationName);
                // The return value is discarded; the call only fills state.Parameters from the
                // name plus the pending text.
                ConfigParser.BuildQuery(string.Concat(state.Name, pendingText), state.Parameters);
            }
            PrepareAndExecute(operation, context);
        }

        private void RunOperation(MelmeTro.MIRORELOperation operation, FeedContext2 context)
        {
            int index = ConnectionSession.FindOperationIndex(operation);
            // An index of -1 means the operation is not registered, so it executes directly;
            // otherwise a copy of the input is stored and every stored item is pushed as output.
            if (index == -1)
            {
                operation.Exec(context);
            }
            else
            {
                MelmeTro.MIRORELItem input = new VectorMirorelItem(((VectorMirorelItem)context.GetInputItem()).GetVectorItem().SelectNode("", true));
                ConnectionSession.SetItemAt(input, index);
                MelmeTro.MIRORELItem[] items = (MelmeTro.MIRORELItem[])ConnectionSession.GetItemsAt(index);
                for (int i = 0; i < items.Length; i++)
                {
                    context.GetOutputItem().CopyFrom(items[i]);
                    context.PushItem();
                }
            }
        }

        public void PrepareAndExecute(MelmeTro.MIRORELOperation operation, FeedContext context)
        {
            if (queryBuilder == null)
            {
                queryBuilder = new QueryBuilder(null, sourceText);
                // Unlike GetAckState, this cast throws if Info returns a non-string.
                string info = (string)operation.Info();
                if (info != null)
                {
                    queryBuilder.AddArguments(new string[] { info });
                }
            }
            // An empty, non-null mode only builds the query and skips execution.
            if (context.ResultState.Mode != null && context.ResultState.Mode == "")
            {
                queryBuilder.Build(context);
                return;
            }
            // The pops must stay in this order, since each one takes the next context entry:
            // parameters, operation item, item pool, then output node.
            state.Parameters.AddChild(context.PopEntry());
            ConfigNode result = queryBuilder.Evaluate(state.Parameters, context) as ConfigNode;
            // For a non-distinct builder, the raw parameters are kept as a child of the evaluated
            // result.
            if (!queryBuilder.isDistinct)
            {
                result.AddChild(state.Parameters);
            }
            VectorMirorelItem input = new VectorMirorelItem(result);
            VectorMirorelItem item = new VectorMirorelItem(context.PopOperation());
            VectorMirorelItem pool = new VectorMirorelItem(context.PopPoolEntry());
            ConfigNode output = (ConfigNode)context.PopPoolEntry();
            string name = queryBuilder.GetName();
            // Stored here so that OnEvent, which is called through this sink passed to
            // FeedContext2, can forward events.
            eventSink = context.PopSettings();
            if (!ConfigParser.IsMissingValue(name))
            {
                item.SetName(name);
            }
            try
            {
                // The option value appended here is always followed by the AppendValues call in
                // the finally block, even when execution throws.
                output.AppendValue("", (string)context.Options.GetValue());
                FeedContext2 feed = new FeedContext2(context, input, item, pool, this);
                RunOperation(operation, feed);
            }
            catch (Exception ex)
            {
                // Query and read-only item errors pass through unchanged.
                if (ex is QueryException)
                {
                    throw;
                }
                if (ex is App.Messaging.ReadOnlyItemException)
                {
                    throw;
                }
                MelmeTro.MIRORELException mirorelException = ex as MelmeTro.MIRORELException;
                if (mirorelException != null)
                {
                    // A non-zero code is rethrown as is, while a null or zero code is rewrapped
                    // with the operation name.
                    if (mirorelException.GetCode() != null && Convert.ToInt64(mirorelException.GetCode()) != 0)
                    {
                        throw;
                    }
                    throw new MelmeTro.MIRORELException(ConfigParser.SubstringFromEnd(operationName), mirorelException.GetMessage(), ex);
                }
                throw new MelmeTro.MIRORELException(ConfigParser.SubstringFromEnd(operationName), ex.Message, ex);
            }
            finally
            {
                output.AppendValues("", null);
            }
        }

        public void OnEvent(FeedContext context, ConfigNode node)
        {
            if (eventSink == null)
            {
                return;
            }
            // The pool entry is attached to the first entry unless both are the same object.
            ConfigNode first = context.GetFirstEntry() as ConfigNode;
            ConfigNode pool = (ConfigNode)context.PopPoolEntry();
            if (first != pool)
            {
                first.AddChild(pool);
            }
            eventSink.OnEvent(context, node);
        }
    }
}
