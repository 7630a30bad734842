/*
 * Adapts a RequestContext to the script call API by wrapping the context's output, input and meta
 * records as MirorelItemView items and forwarding calls, queries and pushes to the context. The
 * synchronous calls go through CallWithInput, CallWithCallbackAndItem, CallWithOutputAndCallback
 * or CallWithAllItems. Those methods replace missing items with fresh empty ones, require
 * MirorelItemView instances and writable outputs, and then invoke Run for an operation id or
 * RunCommand for a CachedQuery. Asynchronous calls go through CallAsyncCore to Dispatch, and
 * queries go through RunQuery to Execute. PushResults hands the work item to the callback and then
 * clears it, so each push starts from an empty output.
 */
namespace App.Messaging
{
	internal sealed class CallFacade : RequestContext3, MelmeTro.MIRORELContext
	{
		/// <summary>
		/// Takes whichever of output, input, meta and callback the context currently holds. A
		/// missing record leaves its field null, and methods that read that field then throw
		/// NullReferenceException. Output and meta are made writable here, but the input is not.
		/// </summary>
		public CallFacade(RequestContext pcs)
		{
			this.context = pcs;
			DataRecord record = pcs.PeekOutput();
			bool flag = record != null;
			if (flag)
			{
				this.workItem = new MirorelItemView(record);
				this.workItem.SetWritable(true);
			}
			record = pcs.PeekInput();
			bool flag2 = record != null;
			if (flag2)
			{
				this.inputItem = new MirorelItemView(record);
			}
			record = pcs.PeekMeta();
			bool flag3 = record != null;
			if (flag3)
			{
				this.hostItem = new MirorelItemView(record);
				this.hostItem.SetWritable(true);
			}
			this.callback = pcs.PeekCallback();
		}

		/// <summary>
		/// Uses the given items as they are. outputItem and hostCallInfo are dereferenced to make
		/// them writable, so both must be non-null. endItem becomes the read-side input and
		/// progress becomes the push callback.
		/// </summary>
		public CallFacade(RequestContext pcs, MirorelItemView endItem, MirorelItemView outputItem, MirorelItemView hostCallInfo, IEventTarget progress)
		{
			this.context = pcs;
			this.workItem = outputItem;
			this.workItem.SetWritable(true);
			this.inputItem = endItem;
			this.hostItem = hostCallInfo;
			this.hostItem.SetWritable(true);
			this.callback = progress;
		}

		public void SetValue(string doc, string href)
		{
			this.workItem.SetValueWithPrefix(doc, href);
		}

		/// <summary>
		/// Runs the named operation synchronously with no input, callback or output records. A null
		/// id throws a mirorel:call error before the context is touched.
		/// </summary>
		public void CallByName(string opId)
		{
			bool flag = opId == null;
			if (flag)
			{
				throw new MirorelException("mirorel:call", "The operation must be specified.");
			}
			this.context.Run(opId, null, null, null, null);
		}

		public void CallByReference(CachedQuery path)
		{
			bool flag = path == null;
			if (flag)
			{
				throw new MirorelException("mirorel:call", "The operation must be specified.");
			}
			this.context.RunCommand(path, null, null, null, null);
		}

		public void CallAsync(string opId)
		{
			this.CallAsyncCore(opId, null, null, null, null);
		}

		public void CallWithItem(CachedQuery path, DataRow2 inputItem)
		{
			this.CallWithInput(null, path, inputItem);
		}

		public void CallWithItem(string opId, DataRow2 inputItem)
		{
			this.CallWithInput(opId, null, inputItem);
		}

		/// <summary>
		/// When both opId and path are given, opId is used and path is ignored. A null inputItem is
		/// replaced by an empty record, so the operation always receives an input.
		/// </summary>
		public void CallWithInput(string opId, CachedQuery path, DataRow2 inputItem)
		{
			MirorelItemView item = null;
			bool flag = opId == null && path == null;
			if (flag)
			{
				throw new MirorelException("mirorel:call", "The operation must be specified.");
			}
			bool flag2 = inputItem == null;
			if (flag2)
			{
				inputItem = new MirorelItemView(new DataRecord());
			}
			bool flag3 = inputItem is MirorelItemView;
			if (flag3)
			{
				item = (MirorelItemView)inputItem;
			}
			else
			{
				// item is still null on this branch, so any DataRow2 that is not a MirorelItemView
				// is rejected here.
				bool flag4 = item == null;
				if (flag4)
				{
					throw new MirorelException("mirorel:call", "The input item used with the call is not a valid MelmeTro item.");
				}
			}
			bool flag5 = opId != null;
			if (flag5)
			{
				this.context.Run(opId, item.GetData(), null, null, null);
			}
			else
			{
				this.context.RunCommand(path, item.GetData(), null, null, null);
			}
		}

		public void CallAsyncWithItem(string opId, DataRow2 inputItem)
		{
			this.CallAsyncCore(opId, inputItem, null, null, null);
		}

		public void CallWithCallback(string opId, DataRow2 inputItem, EventSource pocb)
		{
			this.CallWithCallbackAndItem(opId, null, inputItem, pocb);
		}

		public void CallWithCallback(CachedQuery path, DataRow2 inputItem, EventSource pocb)
		{
			this.CallWithCallbackAndItem(null, path, inputItem, pocb);
		}

		/// <summary>
		/// Applies the same checks as CallWithInput, then wraps the callback in a CacheFlushTag,
		/// which the context receives as its third argument.
		/// </summary>
		public void CallWithCallbackAndItem(string opId, CachedQuery path, DataRow2 inputItem, EventSource pocb)
		{
			MirorelItemView item = null;
			CacheFlushTag flushTag = null;
			bool flag = opId == null && path == null;
			if (flag)
			{
				throw new MirorelException("mirorel:call", "The operation must be specified.");
			}
			bool flag2 = inputItem == null;
			if (flag2)
			{
				inputItem = new MirorelItemView(new DataRecord());
			}
			bool flag3 = inputItem is MirorelItemView;
			if (flag3)
			{
				item = (MirorelItemView)inputItem;
			}
			else
			{
				bool flag4 = item == null;
				if (flag4)
				{
					throw new MirorelException("mirorel:call", "The input item used with the call is not a valid MelmeTro item.");
				}
			}
			flushTag = new CacheFlushTag(pocb);
			bool flag5 = opId != null;
			if (flag5)
			{
				this.context.Run(opId, item.GetData(), flushTag, null, null);
			}
			else
			{
				this.context.RunCommand(path, item.GetData(), flushTag, null, null);
			}
		}

		public void CallAsyncWithCallback(string opId, DataRow2 inputItem, EventSource progress)
		{
			this.CallAsyncCore(opId, inputItem, progress, null, null);
		}

		public void CallWithOutput(string opId, DataRow2 inputItem, EventSource pocb, DataRow2 outputItem)
		{
			this.CallWithOutputAndCallback(opId, null, inputItem, pocb, outputItem);
		}

		public void CallWithOutput(CachedQuery path, DataRow2 inputItem, EventSource pocb, DataRow2 outputItem)
		{
			this.CallWithOutputAndCallback(null, path, inputItem, pocb, outputItem);
		}

		/// <summary>
		/// A null outputItem becomes a new writable empty item. The output must report IsWritable,
		/// so an item that was never made writable cannot receive another operation's results.
		/// </summary>
		public void CallWithOutputAndCallback(string opId, CachedQuery path, DataRow2 inputItem, EventSource pocb, DataRow2 outputItem)
		{
			MirorelItemView item = null;
			MirorelItemView outItem = null;
			bool flag = opId == null && path == null;
			if (flag)
			{
				throw new MirorelException("mirorel:call", "The operation must be specified.");
			}
			bool flag2 = inputItem == null;
			if (flag2)
			{
				inputItem = new MirorelItemView(new DataRecord());
			}
			bool flag3 = outputItem == null;
			if (flag3)
			{
				outputItem = new MirorelItemView(new DataRecord());
				((MirorelItemView)outputItem).SetWritable(true);
			}
			bool flag4 = inputItem is MirorelItemView;
			if (flag4)
			{
				item = (MirorelItemView)inputItem;
			}
			else
			{
				bool flag5 = item == null;
				if (flag5)
				{
					throw new MirorelException("mirorel:call", "The input item used with the call is not a valid MelmeTro item.");
				}
			}
			bool flag6 = outputItem is MirorelItemView;
			if (flag6)
			{
				outItem = (MirorelItemView)outputItem;
			}
			else
			{
				bool flag7 = outItem == null;
				if (flag7)
				{
					throw new MirorelException("mirorel:call", "The input item used with the call is not a valid MelmeTro item.");
				}
			}
			bool flag8 = !outItem.IsWritable();
			if (flag8)
			{
				throw new MirorelException("mirorel:call", "Input item cannot be used as an output item for another operation.");
			}
			CacheFlushTag flushTag = null;
			flushTag = new CacheFlushTag(pocb);
			bool flag9 = opId != null;
			if (flag9)
			{
				this.context.Run(opId, item.GetData(), flushTag, outItem.GetData(), null);
			}
			else
			{
				this.context.RunCommand(path, item.GetData(), flushTag, outItem.GetData(), null);
			}
		}

		public void CallAsyncWithOutput(string opId, DataRow2 inputItem, EventSource pocb, DataRow2 outputItem)
		{
			this.CallAsyncCore(opId, inputItem, pocb, outputItem, null);
		}

		public void CallWithTwoOutputs(string opId, DataRow2 inputItem, EventSource progress, DataRow2 outputItem, DataRow2 remainingItem)
		{
			this.CallWithAllItems(opId, null, inputItem, progress, outputItem, remainingItem);
		}

		public void CallWithTwoOutputs(CachedQuery path, DataRow2 inputItem, EventSource progress, DataRow2 outputItem, DataRow2 remainingItem)
		{
			this.CallWithAllItems(null, path, inputItem, progress, outputItem, remainingItem);
		}

		/// <summary>
		/// Adds a second output, remainingItem, which is defaulted and checked exactly like
		/// outputItem. Both records are passed to Run or RunCommand, output first.
		/// </summary>
		public void CallWithAllItems(string opId, CachedQuery path, DataRow2 inputItem, EventSource progress, DataRow2 outputItem, DataRow2 remainingItem)
		{
			MirorelItemView item = null;
			MirorelItemView outItem = null;
			MirorelItemView restItem = null;
			bool flag = opId == null && path == null;
			if (flag)
			{
				throw new MirorelException("mirorel:call", "The operation must be specified.");
			}
			bool flag2 = inputItem == null;
			if (flag2)
			{
				inputItem = new MirorelItemView(new DataRecord());
			}
			bool flag3 = outputItem == null;
			if (flag3)
			{
				outputItem = new MirorelItemView(new DataRecord());
				((MirorelItemView)outputItem).SetWritable(true);
			}
			bool flag4 = remainingItem == null;
			if (flag4)
			{
				remainingItem = new MirorelItemView(new DataRecord());
				((MirorelItemView)remainingItem).SetWritable(true);
			}
			bool flag5 = inputItem is MirorelItemView;
			if (flag5)
			{
				item = (MirorelItemView)inputItem;
			}
			else
			{
				bool flag6 = item == null;
				if (flag6)
				{
					throw new MirorelException("mirorel:call", "The input item used with the call is not a valid MelmeTro item.");
				}
			}
			bool flag7 = outputItem is MirorelItemView;
			if (flag7)
			{
				outItem = (MirorelItemView)outputItem;
			}
			else
			{
				bool flag8 = outItem == null;
				if (flag8)
				{
					throw new MirorelException("mirorel:call", "The input item used with the call is not a valid MelmeTro item.");
				}
			}
			bool flag9 = remainingItem is MirorelItemView;
			if (flag9)
			{
				restItem = (MirorelItemView)remainingItem;
			}
			else
			{
				bool flag10 = restItem == null;
				if (flag10)
				{
					throw new MirorelException("mirorel:call", "The input item used with the call is not a valid MelmeTro item.");
				}
			}
			bool flag11 = !outItem.IsWritable();
			if (flag11)
			{
				throw new MirorelException("mirorel:call", "Input item cannot be used as an output item for another operation.");
			}
			bool flag12 = !restItem.IsWritable();
			if (flag12)
			{
				throw new MirorelException("mirorel:call", "Input item cannot be used as an output item for another operation.");
			}
			CacheFlushTag flushTag = null;
			flushTag = new CacheFlushTag(progress);
			bool flag13 = opId != null;
			if (flag13)
			{
				this.context.Run(opId, item.GetData(), flushTag, outItem.GetData(), restItem.GetData());
			}
			else
			{
				this.context.RunCommand(path, item.GetData(), flushTag, outItem.GetData(), restItem.GetData());
			}
		}

		/// <summary>
		/// Only operation ids are accepted here, and a null id throws with code mirorel:callasync.
		/// Unlike the synchronous paths, null items are passed on as null records rather than
		/// replaced by empty ones. Each non-null item is cast straight to MirorelItemView, and
		/// progress goes to Dispatch without a CacheFlushTag.
		/// </summary>
		public void CallAsyncCore(string opId, DataRow2 inputItem, EventSource progress, DataRow2 outputItem, DataRow2 remainingItem)
		{
			bool flag = opId == null;
			if (flag)
			{
				throw new MirorelException("mirorel:callasync", "The operation must be specified.");
			}
			DataRecord inputRecord = null;
			DataRecord outputPcl = null;
			DataRecord remainingPcl = null;
			bool flag2 = inputItem != null;
			if (flag2)
			{
				inputRecord = ((MirorelItemView)inputItem).GetData();
			}
			bool flag3 = outputItem != null;
			if (flag3)
			{
				outputPcl = ((MirorelItemView)outputItem).GetData();
			}
			bool flag4 = remainingItem != null;
			if (flag4)
			{
				remainingPcl = ((MirorelItemView)remainingItem).GetData();
			}
			// Writability is checked before Dispatch, so a refused output never starts the
			// operation.
			bool flag5 = outputItem != null && !((MirorelItemView)outputItem).IsWritable();
			if (flag5)
			{
				throw new MirorelException("mirorel:call", "Input item cannot be used as an output item for another operation.");
			}
			bool flag6 = remainingItem != null && !((MirorelItemView)remainingItem).IsWritable();
			if (flag6)
			{
				throw new MirorelException("mirorel:call", "Input item cannot be used as an output item for another operation.");
			}
			this.context.Dispatch(opId, inputRecord, progress, outputPcl, remainingPcl);
		}

		/// <summary>
		/// Clears the named attribute on the work item. PushResults passes "*" here after every
		/// push.
		/// </summary>
		public void RemoveValue(string name)
		{
			this.workItem.ClearAttribute(name);
		}

		public DataRow2 CreateItem()
		{
			MirorelItemView item = new MirorelItemView(new DataRecord());
			item.SetWritable(true);
			return item;
		}

		/// <summary>
		/// Merges the records of the non-null items into one new record, in array order. A null or
		/// empty array yields an empty item, and the result is always writable whatever the sources
		/// were.
		/// </summary>
		public DataRow2 CreateItemFrom(DataRow2[] items)
		{
			DataRecord record = new DataRecord();
			bool flag = items != null;
			if (flag)
			{
				for (int i = 0; i < items.Length; i++)
				{
					bool flag2 = items[i] != null;
					if (flag2)
					{
						record.Merge(((MirorelItemView)items[i]).GetData());
					}
				}
			}
			MirorelItemView item = new MirorelItemView(record);
			item.SetWritable(true);
			return item;
		}

		public RequestContext GetContext()
		{
			return this.context;
		}

		public DataRow2[] QueryItems(string opId, DataRow2 inputItem)
		{
			// The FeedTransform takes the value on top of the context's Scope stack, cast to
			// string. That stack must therefore be non-empty with a string on top.
			FeedTransform loc = new FeedTransform(this.context, (string)this.context.Scope.Peek(), opId);
			return this.RunQuery(loc, inputItem, null);
		}

		public DataRow2[] QueryItemsWithOutput(string opid, DataRow2 inputitem, DataRow2 outputitem)
		{
			FeedTransform loc = new FeedTransform(this.context, (string)this.context.Scope.Peek(), opid);
			return this.RunQuery(loc, inputitem, outputitem);
		}

		/// <summary>
		/// Reads come from inputItem, not from the work item. inputItem is null when the context
		/// had no input record at construction.
		/// </summary>
		public string GetValue(string field)
		{
			return this.inputItem.GetValue(field);
		}

		public string GetValueAt(string field, int index)
		{
			return this.inputItem.GetValueAt(field, index);
		}

		public int GetValueCount(string field)
		{
			return this.inputItem.GetCount(field);
		}

		public DataRow2 GetInputItem()
		{
			return this.inputItem;
		}

		/// <summary>
		/// Returns the meta item, while GetWorkItem returns the output record being built. The
		/// MIRORELContext members below map GetOutputItem to workItem instead.
		/// </summary>
		public DataRow2 GetOutputItem()
		{
			return this.hostItem;
		}

		public DataRow2 GetWorkItem()
		{
			return this.workItem;
		}

		/// <summary>
		/// A null field maps to null without consulting the context.
		/// </summary>
		public string ResolvePath(string field)
		{
			bool flag = field == null;
			string result;
			if (flag)
			{
				result = null;
			}
			else
			{
				result = MirorelHelpers.ResolveFilePath(this.context, field);
			}
			return result;
		}

		/// <summary>
		/// The callback comes from construction and must be set. In quiet mode the handler receives
		/// a copy made by DataRecord.Copy instead of the live record. The finally block clears the
		/// work item even when the handler throws, so values never carry over into the next push.
		/// </summary>
		public void PushResults()
		{
			bool flag = this.callback == null;
			if (flag)
			{
				throw new MirorelException("mirorel:push", "Callback can't be null.");
			}
			try
			{
				DataRecord record = this.workItem.GetData();
				bool q = this.context.responseState.Quiet;
				if (q)
				{
					record = DataRecord.Copy(record, true);
				}
				this.callback.Handle(this.context, record);
			}
			finally
			{
				this.RemoveValue("*");
			}
		}

		/// <summary>
		/// The title and description are set on the work item just before the push, and they are
		/// cleared with everything else afterwards.
		/// </summary>
		public void PushWithTitle(string title, string description)
		{
			this.workItem.SetAttributeValue("rss:title", title);
			this.workItem.SetAttributeValue("rss:description", description);
			this.PushResults();
		}

		public void SetField(string key, string value)
		{
			this.workItem.SetAttributeValue(key, value);
		}

		/// <summary>
		/// Stores value at position order of the named field on the work item.
		/// </summary>
		public void SetIndexedField(string name, string value, int order)
		{
			this.workItem.SetValueAtName(name, value, order);
		}

		/// <summary>
		/// Looks up a service on the context. The two methods below read and write the context's
		/// object store instead.
		/// </summary>
		public object GetContextValue(string key)
		{
			return this.context.GetService(key);
		}

		public object GetContextAttribute(string key)
		{
			return this.context.GetObject(key);
		}

		public void SetContextAttribute(string key, object value)
		{
			this.context.SetObject(key, value);
		}

		public DataRow2[] QueryItems(CachedQuery path, DataRow2 inputItem)
		{
			FeedTransform loc = new FeedTransform(this.context, (string)this.context.Scope.Peek(), path);
			return this.RunQuery(loc, inputItem, null);
		}

		public DataRow2[] QueryItemsWithOutput(CachedQuery path, DataRow2 inputitem, DataRow2 outputitem)
		{
			FeedTransform loc = new FeedTransform(this.context, (string)this.context.Scope.Peek(), path);
			return this.RunQuery(loc, inputitem, outputitem);
		}

		/// <summary>
		/// Unwraps the input and output items to records, leaving null as null, and passes the meta
		/// record as host info. Each record returned by Execute is wrapped in a new MirorelItemView
		/// without calling SetWritable. For example, three result records give a three-element
		/// array in Execute's order.
		/// </summary>
		private DataRow2[] RunQuery(FeedTransform loc, DataRow2 inputitem, DataRow2 outputitem)
		{
			DataRecord inputRecord = null;
			bool flag = inputitem != null;
			if (flag)
			{
				inputRecord = ((MirorelItemView)inputitem).GetData();
			}
			DataRecord outputPcl = null;
			bool flag2 = outputitem != null;
			if (flag2)
			{
				outputPcl = ((MirorelItemView)outputitem).GetData();
			}
			DataRecord hostInfo = null;
			bool flag3 = this.hostItem != null;
			if (flag3)
			{
				hostInfo = this.hostItem.GetData();
			}
			ObjectList3 results = this.context.Execute(loc, inputRecord, outputPcl, hostInfo);
			DataRow2[] array = new DataRow2[results.Size()];
			for (int i = 0; i < results.Size(); i++)
			{
				array[i] = new MirorelItemView((DataRecord)results.Get(i));
			}
			return array;
		}

		/// <summary>
		/// The enumerator is handed this facade together with the path or id and the input item.
		/// </summary>
		public IScriptEnumerator CreateEnumerator(CachedQuery path, DataRow2 inputItem)
		{
			return new MirorelIterable(this, path, inputItem);
		}

		public IScriptEnumerator CreateEnumerator(string opId, DataRow2 inputItem)
		{
			return new MirorelIterable(this, opId, inputItem);
		}

		// The script API's context (017's MIRORELContext) is this context under other names: an
		// operation loaded by name runs through it.
		void MelmeTro.MIRORELContext.Call(string path)
		{
			this.CallByName(path);
		}

		/// <summary>
		/// The script operation is wrapped in FormatterLoader.ScriptApiOperation so that it goes
		/// through the path overload of CallWithItem.
		/// </summary>
		void MelmeTro.MIRORELContext.Call(MelmeTro.MIRORELOperation operation, MelmeTro.MIRORELItem input)
		{
			this.CallWithItem(new FormatterLoader.ScriptApiOperation(operation), (DataRow2)input);
		}

		MelmeTro.MIRORELItem MelmeTro.MIRORELContext.CreateItem()
		{
			return (MelmeTro.MIRORELItem)this.CreateItem();
		}

		string MelmeTro.MIRORELContext.GetInput(string name)
		{
			return this.GetValue(name);
		}

		int MelmeTro.MIRORELContext.GetInputCount(string name)
		{
			return this.GetValueCount(name);
		}

		MelmeTro.MIRORELItem MelmeTro.MIRORELContext.GetInputItem()
		{
			return this.inputItem;
		}

		MelmeTro.MIRORELItem MelmeTro.MIRORELContext.GetMetaItem()
		{
			return this.hostItem;
		}

		MelmeTro.MIRORELItem MelmeTro.MIRORELContext.GetOutputItem()
		{
			return this.workItem;
		}

		string MelmeTro.MIRORELContext.MapPath(string path)
		{
			return this.ResolvePath(path);
		}

		void MelmeTro.MIRORELContext.PushItem()
		{
			this.PushResults();
		}

		void MelmeTro.MIRORELContext.PushItem(string first, string second)
		{
			this.PushWithTitle(first, second);
		}

		void MelmeTro.MIRORELContext.SetOutput(string name, string value)
		{
			this.SetField(name, value);
		}

		object MelmeTro.MIRORELContext.GetService(string name)
		{
			// 017's file operations ask for their file service by 017's names (FeedContext.ResolveTypeFor):
			// a RoutingFileService with no 017 request behind it, as their paths come mapped by MapPath.
			if (name == "file" || name == "MIRORELFileService")
			{
				return new DataAccess.RoutingFileService(null);
			}
			return this.GetContextValue(name);
		}

		object MelmeTro.MIRORELContext.GetObject(string name)
		{
			return this.GetContextAttribute(name);
		}

		void MelmeTro.MIRORELContext.SetObject(string name, object value)
		{
			this.SetContextAttribute(name, value);
		}

		/// <summary>
		/// Push target. It is null when the context had no callback, and PushResults then throws.
		/// </summary>
		private IEventTarget callback;

		private RequestContext context;

		/// <summary>
		/// Read-side item, which is never made writable here.
		/// </summary>
		private MirorelItemView inputItem;

		/// <summary>
		/// Meta item, which is also sent as host info to every query.
		/// </summary>
		private MirorelItemView hostItem;

		/// <summary>
		/// Output item filled by SetField, SetValue and SetIndexedField, and cleared after each
		/// push.
		/// </summary>
		private MirorelItemView workItem;
	}
}
