using System.Collections;
using System.Collections.Generic;
using MelmeTro;
using MelmeTro.core.j2cs;

namespace DataAccess
{
/// <summary>
/// Script-facing context over a FeedContext: state.Head is the input item, state.Tail the meta
/// item, output the row being built, state.Source the consumer that receives pushed rows and
/// state.Sink the connection that runs operations.
/// </summary>
internal sealed class FeedContext2
	: MelmeTro.MIRORELContext
{
	private VectorMirorelItem output;
	private DualPipelineEncoder.StageContext state;

	/// <summary>
	/// Runs once before the first instance, so the resource resolver is registered before any
	/// operation can be dispatched through this context.
	/// </summary>
	static FeedContext2 ()
	{
		QueryNormalizer2.RegisterResourceResolver();
	}
	
	/// <summary>
	/// Each Pop call takes one slot from the connection, so a second context built from the same
	/// connection would not see the same items.
	/// </summary>
	public FeedContext2 (FeedContext context)
	{
		this.state = new DualPipelineEncoder.StageContext();
		this.state.Source = null;
		this.state.Sink = null;
		this.state.Head = null;
		this.state.Tail = null;
		this.output = null;
		this.state.Sink = context;
		// The popped value is cast before the null test; a non-null value of another type throws
		// InvalidCastException instead of being skipped.
		object node = context.PopOperation();
		if ((ConfigNode)node != null)
		{
			this.output = new VectorMirorelItem((ConfigNode)node);
			// Output and meta items are marked dirty; the dispatch methods reject a meta item that
			// is not dirty, so an item built here can be passed straight back as meta.
			this.output.SetDirty(true);
		}
		node = context.PopEntry();
		if ((ConfigNode)node != null)
		{
			this.state.Head = new VectorMirorelItem((ConfigNode)node);
		}
		node = context.PopPoolEntry();
		if ((ConfigNode)node != null)
		{
			this.state.Tail = new VectorMirorelItem((ConfigNode)node);
			this.state.Tail.SetDirty(true);
		}
		// A non-IEventSink value leaves Source null, and PushItem then throws.
		this.state.Source = context.PopSettings() as IEventSink;
	}
	
	/// <summary>
	/// None of the items are null-checked: a null outputItem or meta throws at SetDirty, while a
	/// null input only fails later in GetInput or GetInputCount.
	/// </summary>
	public FeedContext2 (FeedContext context, VectorMirorelItem input, VectorMirorelItem outputItem, VectorMirorelItem meta, IEventSink sink)
	{
		this.state = new DualPipelineEncoder.StageContext();
		this.state.Source = null;
		this.state.Sink = null;
		this.state.Head = null;
		this.state.Tail = null;
		this.output = null;
		this.state.Sink = context;
		this.output = outputItem;
		this.output.SetDirty(true);
		this.state.Head = input;
		this.state.Tail = meta;
		this.state.Tail.SetDirty(true);
		this.state.Source = sink;
	}
	
	public void Call (string path)
	{
		if (path == null)
		{
			throw new MelmeTro.MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(12, 1116040004, 7), MelmeTro.Formatters.toitalic.Ⴃ(991532480, '\u0006', 8));
		}
		this.state.Sink.RunCommand(path, null, null, null, null);
	}
	
	public void Call (MelmeTro.MIRORELOperation operation)
	{
		if (operation == null)
		{
			throw new MelmeTro.MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(4, 1116040002, 1), MelmeTro.Formatters.toitalic.Ⴃ(991532489, 'î', 1));
		}
		this.state.Sink.RunOperation(operation, null, null, null, null);
	}
	
	public void CallAsync (string path)
	{
		this.CallAsync(path, (MelmeTro.MIRORELItem)null, (MelmeTro.MIRORELCallback)null, (MelmeTro.MIRORELItem)null, (MelmeTro.MIRORELItem)null);
	}
	
	public void Call (MelmeTro.MIRORELOperation operation, MelmeTro.MIRORELItem input)
	{
		this.DispatchCall(null, operation, input);
	}
	
	public void Call (string path, MelmeTro.MIRORELItem input)
	{
		this.DispatchCall(path, null, input);
	}
	
	/// <summary>
	/// Path wins over operation when both are given. A null input becomes an empty item, so callers
	/// may omit it; any other MIRORELItem implementation is rejected, because only VectorMirorelItem
	/// exposes the underlying node.
	/// </summary>
	public void DispatchCall (string path, MelmeTro.MIRORELOperation operation, MelmeTro.MIRORELItem input)
	{
		if (path == null && operation == null)
		{
			throw new MelmeTro.MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(2, 1116040003, 0), MelmeTro.Formatters.toitalic.Ⴃ(991532494, '\u0005', 6));
		}
		if (input == null)
		{
			input = new VectorMirorelItem(new ConfigNode());
		}
		if (!((object)input is VectorMirorelItem))
		{
			throw new MelmeTro.MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(5, 1116040011, 8), ReturnValueCommand.DecodeTableEntry(1079499369, 5, 5, 12L));
		}
		VectorMirorelItem inputItem = (VectorMirorelItem)input;
		if (path != null)
		{
			this.state.Sink.RunCommand(path, inputItem.GetVectorItem(), null, null, null);
		}
		else
		{
			this.state.Sink.RunOperation(operation, inputItem.GetVectorItem(), null, null, null);
		}
	}
	
	public void CallAsync (string path, MelmeTro.MIRORELItem input)
	{
		this.CallAsync(path, input, (MelmeTro.MIRORELCallback)null, (MelmeTro.MIRORELItem)null, (MelmeTro.MIRORELItem)null);
	}
	
	public void Call (string path, MelmeTro.MIRORELItem input, MelmeTro.MIRORELCallback callback)
	{
		this.DispatchCallback(path, null, input, callback);
	}
	
	public void Call (MelmeTro.MIRORELOperation operation, MelmeTro.MIRORELItem input, MelmeTro.MIRORELCallback callback)
	{
		this.DispatchCallback(null, operation, input, callback);
	}
	
	/// <summary>
	/// Same rules as DispatchCall, but results go through a publisher that wraps the callback. A
	/// null callback is passed to the publisher unchecked.
	/// </summary>
	public void DispatchCallback (string path, MelmeTro.MIRORELOperation operation, MelmeTro.MIRORELItem input, MelmeTro.MIRORELCallback callback)
	{
		if (path == null && operation == null)
		{
			throw new MelmeTro.MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(7, 1116040000, 3), MelmeTro.Formatters.toitalic.Ⴃ(991532489, '\u000E', 1));
		}
		if (input == null)
		{
			input = new VectorMirorelItem(new ConfigNode());
		}
		if (!((object)input is VectorMirorelItem))
		{
			throw new MelmeTro.MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(7, 1116040000, 3), ReturnValueCommand.DecodeTableEntry(1079499373, 21, 1, 2L));
		}
		VectorMirorelItem inputItem = (VectorMirorelItem)input;
		FeedItemPublisher publisher = new FeedItemPublisher(callback);
		if (path != null)
		{
			this.state.Sink.RunCommand(path, inputItem.GetVectorItem(), publisher, null, null);
		}
		else
		{
			this.state.Sink.RunOperation(operation, inputItem.GetVectorItem(), publisher, null, null);
		}
	}
	
	public void CallAsync (string path, MelmeTro.MIRORELItem input, MelmeTro.MIRORELCallback callback)
	{
		this.CallAsync(path, input, callback, (MelmeTro.MIRORELItem)null, (MelmeTro.MIRORELItem)null);
	}
	
	public void Call (string path, MelmeTro.MIRORELItem input, MelmeTro.MIRORELCallback callback, MelmeTro.MIRORELItem meta)
	{
		this.DispatchCallbackMeta(path, null, input, callback, meta);
	}
	
	public void Call (MelmeTro.MIRORELOperation operation, MelmeTro.MIRORELItem input, MelmeTro.MIRORELCallback callback, MelmeTro.MIRORELItem meta)
	{
		this.DispatchCallbackMeta(null, operation, input, callback, meta);
	}
	
	/// <summary>
	/// A caller-supplied meta item must be dirty, which holds for items from CreateItem. A
	/// defaulted empty meta is marked dirty first so it passes the same check.
	/// </summary>
	public void DispatchCallbackMeta (string path, MelmeTro.MIRORELOperation operation, MelmeTro.MIRORELItem input, MelmeTro.MIRORELCallback callback, MelmeTro.MIRORELItem meta)
	{
		if (path == null && operation == null)
		{
			throw new MelmeTro.MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(7, 1116040006, 5), MelmeTro.Formatters.toitalic.Ⴃ(991532491, '\u0088', 3));
		}
		if (input == null)
		{
			input = new VectorMirorelItem(new ConfigNode());
		}
		if (meta == null)
		{
			meta = new VectorMirorelItem(new ConfigNode());
			((VectorMirorelItem)meta).SetDirty(true);
		}
		if (!((object)input is VectorMirorelItem))
		{
			throw new MelmeTro.MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(10, 1116040006, 5), ReturnValueCommand.DecodeTableEntry(1079499370, 15, 6, 2L));
		}
		VectorMirorelItem inputItem = (VectorMirorelItem)input;
		if (!((object)meta is VectorMirorelItem))
		{
			throw new MelmeTro.MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(9, 1116040006, 5), ReturnValueCommand.DecodeTableEntry(1079499373, 10, 1, 0L));
		}
		VectorMirorelItem metaItem = (VectorMirorelItem)meta;
		if (!metaItem.IsDirty())
		{
			throw new MelmeTro.MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(14, 1116040004, 7), StringResolver.DecodeString(5L, null, 994166633, 5));
		}
		FeedItemPublisher publisher = new FeedItemPublisher(callback);
		if (path != null)
		{
			this.state.Sink.RunCommand(path, inputItem.GetVectorItem(), publisher, metaItem.GetVectorItem(), null);
		}
		else
		{
			this.state.Sink.RunOperation(operation, inputItem.GetVectorItem(), publisher, metaItem.GetVectorItem(), null);
		}
	}
	
	public void CallAsync (string path, MelmeTro.MIRORELItem input, MelmeTro.MIRORELCallback callback, MelmeTro.MIRORELItem meta)
	{
		this.CallAsync(path, input, callback, meta, (MelmeTro.MIRORELItem)null);
	}
	
	public void Call (string path, MelmeTro.MIRORELItem input, MelmeTro.MIRORELCallback callback, MelmeTro.MIRORELItem meta, MelmeTro.MIRORELItem extra)
	{
		this.DispatchCallbackMetaPair(path, null, input, callback, meta, extra);
	}
	
	/// <summary>
	/// Only a path is accepted here; a call with a null path throws even when an operation is
	/// given, so the RunOperation branch is never reached.
	/// </summary>
	public void DispatchCallbackMetaPair (string path, MelmeTro.MIRORELOperation operation, MelmeTro.MIRORELItem input, MelmeTro.MIRORELCallback callback, MelmeTro.MIRORELItem meta, MelmeTro.MIRORELItem extra)
	{
		if (path == null)
		{
			throw new MelmeTro.MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(9, 1116040005, 6), MelmeTro.Formatters.toitalic.Ⴃ(991532495, 'q', 7));
		}
		if (input == null)
		{
			input = new VectorMirorelItem(new ConfigNode());
		}
		if (meta == null)
		{
			meta = new VectorMirorelItem(new ConfigNode());
			((VectorMirorelItem)meta).SetDirty(true);
		}
		if (extra == null)
		{
			extra = new VectorMirorelItem(new ConfigNode());
			((VectorMirorelItem)extra).SetDirty(true);
		}
		if (!((object)input is VectorMirorelItem))
		{
			throw new MelmeTro.MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(3, 1116040000, 3), ReturnValueCommand.DecodeTableEntry(1079499375, 28, 3, 7L));
		}
		VectorMirorelItem inputItem = (VectorMirorelItem)input;
		if (!((object)meta is VectorMirorelItem))
		{
			throw new MelmeTro.MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(11, 1116040000, 3), ReturnValueCommand.DecodeTableEntry(1079499368, 10, 4, 12L));
		}
		VectorMirorelItem metaItem = (VectorMirorelItem)meta;
		if (!((object)extra is VectorMirorelItem))
		{
			throw new MelmeTro.MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(15, 1116040000, 3), ReturnValueCommand.DecodeTableEntry(1079499370, 23, 6, 9L));
		}
		VectorMirorelItem extraItem = (VectorMirorelItem)extra;
		// Meta and extra must both be dirty. The null defaults are made dirty so they pass.
		if (!metaItem.IsDirty())
		{
			throw new MelmeTro.MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(9, 1116040007, 4), StringResolver.DecodeString(4L, null, 994166636, 0));
		}
		if (!extraItem.IsDirty())
		{
			throw new MelmeTro.MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(2, 1116040007, 4), StringResolver.DecodeString(9L, null, 994166636, 0));
		}
		FeedItemPublisher publisher = new FeedItemPublisher(callback);
		if (path != null)
		{
			this.state.Sink.RunCommand(path, inputItem.GetVectorItem(), publisher, metaItem.GetVectorItem(), extraItem.GetVectorItem());
		}
		else
		{
			this.state.Sink.RunOperation(operation, inputItem.GetVectorItem(), publisher, metaItem.GetVectorItem(), extraItem.GetVectorItem());
		}
	}
	
	/// <summary>
	/// Unlike the synchronous overloads, a null input stays null rather than becoming an empty
	/// item. A non-VectorMirorelItem argument throws InvalidCastException, not MIRORELException. The
	/// callback is handed to the connection as is, without a publisher.
	/// </summary>
	public void CallAsync (string path, MelmeTro.MIRORELItem input, MelmeTro.MIRORELCallback callback, MelmeTro.MIRORELItem meta, MelmeTro.MIRORELItem extra)
	{
		if (path == null)
		{
			throw new MelmeTro.MIRORELException(nsoftware.IPWorks.ECertMgr.Ⴍ(1, 5, 675279445), MelmeTro.Formatters.toitalic.Ⴃ(991532491, 'R', 3));
		}
		object inputNode = null;
		object metaNode = null;
		object extraNode = null;
		if (input != null)
		{
			inputNode = ((VectorMirorelItem)(object)input).GetVectorItem();
		}
		if (meta != null)
		{
			metaNode = ((VectorMirorelItem)(object)meta).GetVectorItem();
		}
		if (extra != null)
		{
			extraNode = ((VectorMirorelItem)(object)extra).GetVectorItem();
		}
		// The dirty checks run after the nodes are read, so a rejected call has already read its
		// nodes but has not started any work.
		if (meta != null && !((VectorMirorelItem)(object)meta).IsDirty())
		{
			throw new MelmeTro.MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(10, 1116040002, 1), StringResolver.DecodeString(6L, null, 994166636, 0));
		}
		if (extra != null && !((VectorMirorelItem)(object)extra).IsDirty())
		{
			throw new MelmeTro.MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(4, 1116040003, 0), StringResolver.DecodeString(1L, null, 994166637, 1));
		}
		this.state.Sink.ExecuteOperation(path, inputNode as ConfigNode, callback, (ConfigNode)metaNode, (ConfigNode)extraNode);
	}
	
	/// <summary>
	/// Throws NullReferenceException when the context was built from a connection with no pending
	/// operation, because output is then null.
	/// </summary>
	public void Clear (string name)
	{
		this.output.ClearAttrs(name);
	}
	
	/// <summary>
	/// Items from here are dirty, so they are valid as meta or extra arguments.
	/// </summary>
	public MelmeTro.MIRORELItem CreateItem ()
	{
		ConfigNode node = new ConfigNode();
		VectorMirorelItem item = new VectorMirorelItem(node);
		item.SetDirty(true);
		return item;
	}
	
	public FeedContext GetConnection ()
	{
		return this.state.Sink;
	}
	
	public MelmeTro.MIRORELItem[] GetFeed (string path, MelmeTro.MIRORELItem input)
	{
		// Each call builds a new page from the connection's current options, so option changes
		// between calls take effect.
		CachedPage page = new CachedPage(this.state.Sink, (string)this.state.Sink.Options.Peek(), path);
		return this.FetchItems(page, input, null);
	}
	
	public MelmeTro.MIRORELItem[] GetFeed (string path, MelmeTro.MIRORELItem input, MelmeTro.MIRORELItem meta)
	{
		CachedPage page = new CachedPage(this.state.Sink, (string)this.state.Sink.Options.Peek(), path);
		return this.FetchItems(page, input, meta);
	}
	
	/// <summary>
	/// Returns null when the attribute value is not a string.
	/// </summary>
	public string GetInput (string name)
	{
		IEnumerable value = this.state.Head.GetAttr(name);
		return value as string;
	}
	
	public string GetInput (string name, int index)
	{
		IEnumerable<char> value = this.state.Head.GetAttr(name, index);
		return value as string;
	}
	
	public int GetInputCount (string name)
	{
		return this.state.Head.GetAttrCount(name);
	}
	
	public MelmeTro.MIRORELItem GetInputItem ()
	{
		return this.state.Head;
	}
	
	public MelmeTro.MIRORELItem GetMetaItem ()
	{
		return this.state.Tail;
	}
	
	public MelmeTro.MIRORELItem GetOutputItem ()
	{
		return this.output;
	}
	
	/// <summary>
	/// Null maps to null without consulting the connection.
	/// </summary>
	public string MapPath (string path)
	{
		if (path == null)
		{
			return null;
		}
		return ConfigParser.ResolveFilePath(this.state.Sink, path);
	}
	
	/// <summary>
	/// The row goes to the consumer and is then cleared in the finally block, so a failing consumer
	/// never leaves stale values for the next push. With no consumer it throws before anything is
	/// cleared.
	/// </summary>
	public void PushItem ()
	{
		if (this.state.Source == null)
		{
			throw new MelmeTro.MIRORELException(StringResolver.DecodeString(2L, null, 994166767, 1), nsoftware.IPWorks.ECertMgr.Ⴍ(3, 6, 675279469));
		}
		try
		{
			ConfigNode node = this.output.GetVectorItem();
			// When this connection flag is set, the consumer gets a shallow copy, so the clear
			// that follows does not change the row it holds.
			if (this.state.Sink.ResultState.CopyRows)
			{
				node = ConfigNode.ShallowCopy(node, true);
			}
			this.state.Source.OnEvent(this.state.Sink, node);
		}
		finally
		{
			this.Clear(ResponseParser.DecodeStringFromTable(3, 851956683, 'Ã'));
		}
	}
	
	/// <summary>
	/// Sets the two fixed attributes and pushes in one step. The pushed row also carries any
	/// earlier SetOutput values.
	/// </summary>
	public void PushItem (string first, string second)
	{
		this.output.SetAttr(ResponseParser.DecodeStringAlternate(6, 333518778, 'A'), first);
		this.output.SetAttr(MelmeTro.Formatters.toitalic.Ⴃ(991548582, 'Å', 7), second);
		this.PushItem();
	}
	
	public void SetOutput (string name, string value)
	{
		this.output.SetAttr(name, value);
	}
	
	public void SetOutput (string name, string value, int index)
	{
		this.output.SetAttr(name, value, index);
	}
	
	public object GetService (string name)
	{
		object result = this.state.Sink.ResolveTypeFor(name);
		return result;
	}
	
	public object GetObject (string name)
	{
		object result = this.state.Sink.GetVariable(name);
		return result;
	}
	
	public void SetObject (string name, object value)
	{
		this.state.Sink.SetVariable(name, value);
	}
	
	public MelmeTro.MIRORELItem[] GetFeed (MelmeTro.MIRORELOperation operation, MelmeTro.MIRORELItem input)
	{
		CachedPage page = new CachedPage(this.state.Sink, (string)this.state.Sink.Options.Peek(), operation);
		return this.FetchItems(page, input, null);
	}
	
	public MelmeTro.MIRORELItem[] GetFeed (MelmeTro.MIRORELOperation operation, MelmeTro.MIRORELItem input, MelmeTro.MIRORELItem meta)
	{
		CachedPage page = new CachedPage(this.state.Sink, (string)this.state.Sink.Options.Peek(), operation);
		return this.FetchItems(page, input, meta);
	}
	
	/// <summary>
	/// Null input or meta is passed on as a null node. The context's own meta node always goes
	/// along as the last argument. Each result node is wrapped in a new item in the order returned;
	/// an empty result gives an empty array.
	/// </summary>
	private MelmeTro.MIRORELItem[] FetchItems (CachedPage page, MelmeTro.MIRORELItem input, MelmeTro.MIRORELItem meta)
	{
		ConfigNode inputNode;
		ConfigNode metaNode;
		ConfigNode tailNode;
		if (input == null)
		{
			inputNode = null;
		}
		else
		{
			inputNode = ((VectorMirorelItem)(object)input).GetVectorItem();
		}
		if (meta == null)
		{
			metaNode = null;
		}
		else
		{
			metaNode = ((VectorMirorelItem)(object)meta).GetVectorItem();
		}
		if (this.state.Tail == null)
		{
			tailNode = null;
		}
		else
		{
			tailNode = this.state.Tail.GetVectorItem();
		}
		object results = this.state.Sink.CollectResults(page, inputNode, metaNode, tailNode);
		JavaVector list = (JavaVector)results;
		MelmeTro.MIRORELItem[] items = new MelmeTro.MIRORELItem[list.Size()];
		for (int i = 0; i < list.Size(); i++)
		{
			items[i] = new VectorMirorelItem((ConfigNode)list.Get(i));
		}
		return items;
	}
	
	/// <summary>
	/// The queue keeps this context, so it runs against the same connection.
	/// </summary>
	public MelmeTro.MIRORELIterator Iterate (MelmeTro.MIRORELOperation operation, MelmeTro.MIRORELItem input)
	{
		return new ItemQueue(this, operation, input);
	}
	
	public MelmeTro.MIRORELIterator Iterate (string path, MelmeTro.MIRORELItem input)
	{
		return new ItemQueue(this, path, input);
	}
}
}
