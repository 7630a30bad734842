/*
 * Runs the command that the context registers under the string request key and gathers its records
 * through a collector attached to the request's handlers. If no command matches, Execute does
 * nothing and Fetch returns an empty list; Fetch never returns null.
 */
using System;
using EvdeFen.Sql;
namespace App.ConnectionSettings
{
    internal sealed class SyncOperation : OperationBase {
        private RecordCollector collector;
        public SyncOperation(RequestContext context, IRequestMessage request, object requestKey, NodeSelectorOptions parameters) : base(context, request, requestKey, parameters) {
        }
        public override void Execute() {
            CommandInfo command = context.FindCommand((String)requestKey);
            if (command != null) {
                collector = new RecordCollector();
                ((RequestMessage)request).GetHandlers().Add(new RecordHandler(collector));
                context.Execute(request, command, parameters);
            }
        }
        public override ItemList<IRecord> Fetch() {
            ItemList<IRecord> records = null;
            if (collector != null) {
                records = collector.GetRecords();
            }
            if (records == null) {
                return new ItemList<IRecord>();
            } else {
                return records;
            }
        }
    }
}
