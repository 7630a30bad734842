/*
 * Runs the script named by feed through the engine context, and the worker holder carries the
 * resulting BatchWorker from Invoke to EndInvoke. If the script is not found or no BatchWorker is
 * created, EndInvoke returns an empty list.
 */
using System.Collections;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed class ScriptInvoker : MIRORELCaller
	{
		private IEventSink eventSink;
		private MelmeTro.Formatters.date.Holder worker = new MelmeTro.Formatters.date.Holder();

		// Constructor
		public ScriptInvoker(CoreEngineContext engineContext, MIRORELContext context, object feed,
				JavaHashtable inputs, IEventSink eventSink)
			: base(engineContext, context, feed, inputs)
		{
			this.eventSink = eventSink;
		}

		public override void Invoke()
		{
			bool error;
			object script;
			Hashtable arguments;

			script = engineContext.FindScript((string)feed);
			error = !(script is MIRORELScript);
			if (error)
			{
				return;
			}

			arguments = inputs;
			// Inputs that are not a JavaHashtable are replaced with an empty table.
			error = !(arguments is JavaHashtable);
			if (error)
			{
				arguments = new JavaHashtable();
			}

			object created = engineContext.Ⴃ(context, script as MIRORELScript, arguments as JavaHashtable, eventSink);
			worker.Wrapped = created as BatchWorker;
			if (worker.Wrapped == null)
			{
				return;
			}

			worker.Wrapped.SetConcurrency(1);
			worker.Wrapped.SetTimeoutSeconds(-1);

			// The sink becomes the worker's observer only if it also implements IPositionSetter.
			error = !(eventSink is IPositionSetter);
			if (!error)
			{
				worker.Wrapped.SetObserver((IPositionSetter)eventSink);
			}
		}

		// Returns the output collected by the worker.
		public override JavaArrayList<MIRORELItem> EndInvoke()
		{
			JavaArrayList<MIRORELItem> output;

			output = new JavaArrayList<MIRORELItem>();
			if (worker.Wrapped != null)
			{
				// Adds one wrapper per pass, and stops as soon as the queue is empty or
				// HasPending(-1) is false.
				while (!worker.Wrapped.IsQueueEmpty() && worker.Wrapped.HasPending(-1))
				{
					output.Add(worker.Wrapped.CreateWrapper());
				}
			}
			return output;
		}
	}
}
