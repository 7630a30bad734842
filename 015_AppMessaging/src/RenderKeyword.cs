/*
 * Implements the push and render script keywords, plus the pieces that write response output and
 * fill request records from query parameters. PushKeyword temporarily sets rss title and
 * description attributes on a target record, optionally taken from captured child output, then
 * passes the record to the context's root handler and restores the old values. RenderKeyword loads
 * or compiles another template and runs it in a child RequestContext that shares the parent's
 * response state. That output goes to the current stream, a file or a record attribute, with catch
 * and finally blocks applied around it. Both keywords either run directly through Append or emit
 * generated-code calls through AppendClause. ChainedResultHandler drives an output writer such as
 * XmlResponseWriter: End once before the first row, Handle per row, Begin on completion.
 */
using System;
using System.IO;

namespace App.Messaging
{
	/// <summary>
	/// Formats each piece through the FeedFormatter and writes it to the response as soon as it is
	/// produced, so the buffer holds at most one piece between calls.
	/// </summary>
	internal sealed class XmlResponseWriter : IExtendedEventTarget, IEventTarget
	{
		private const string ContentType= "application/xml";
		private FeedFormatter formatter;

		/// <summary>
		/// Collects formatted text for Flush and is replaced after each successful write; if the
		/// write throws, the text stays in the buffer.
		/// </summary>
		private TextBuilder buffer= new TextBuilder();

		public XmlResponseWriter(FeedFormatter mfile)
		{
			this.formatter=mfile;
		}

		public void Handle(RequestContext mctx, DataRecord mitem)
		{
			// The record is wrapped in a view with lookup case turned off before formatting, so
			// the formatter reads it through that view rather than the raw record.
			MirorelItemView mresult_context= new MirorelItemView(mitem);
			mresult_context.SetLookupCase(false);
			string moutput= this.formatter.FormatTable(mresult_context);

			// A null or empty result skips both the append and the flush, so no zero-length writes
			// reach the stream.
			if (moutput!=null && !moutput.Equals(""))
			{
				this.buffer.Append(moutput);
				Flush(mctx);
			}
		}

		public void Begin(RequestContext mctx)
		{
			// Begin emits the formatter's footer; ChainedResultHandler calls it from Complete,
			// after every row has been handled.
			string moutput= this.formatter.Footer();

			if (moutput!=null && !moutput.Equals(""))
			{
				this.buffer.Append(moutput);
				Flush(mctx);
			}
		}

		private void Flush(RequestContext mctx)
		{
			try
			{
				// The whole buffer is encoded as UTF-8 at once; when the context has no output
				// stream the bytes are dropped, but the buffer is still reset below.
				byte[] mdata= StringUtilities.GetUtf8Bytes(this.buffer.ToString());

				if (mctx.OutputStream!=null)
				{
					mctx.OutputStream.WriteBytes(mdata);
					mctx.OutputStream.Flush();
				}

				this.buffer= new TextBuilder();
			}
			catch (System.Exception mt)
			{
				// Any failure, including one from encoding, is turned into a MirorelException
				// whose text ends with the inner exception's message.
				throw new MirorelException("mirorel:repsonse","Unable to write to the response."+ "The write failed because of the following error."+ MailException.GetMessage(mt));
			}
		}

		/// <summary>
		/// The reported exception is rethrown unchanged, so errors passed to this writer through
		/// ChainedResultHandler.Fail propagate to its caller.
		/// </summary>
		public void Apply(RequestContext mctx, MirorelException e)
		{
			throw e;
		}

		public void End(RequestContext mctx)
		{
			// End emits the header, built from a view of the current top meta record;
			// ChainedResultHandler calls it once, before the first row.
			string moutput= this.formatter.Header(new MirorelItemView(mctx.PeekMeta()), null);

			if (moutput!=null && !moutput.Equals(""))
			{
				this.buffer.Append(moutput);
				Flush(mctx);
			}
		}
	}

	/// <summary>
	/// Script keyword that hands one record to the context's root handler with title and
	/// description overridden for the duration of that call only.
	/// </summary>
	internal sealed class PushKeyword : IScriptBuilder
	{
		/// The keyword to push output to the output stream.
		internal static KeywordMatcher Definition= new KeywordMatcher("push","mirorel:push","api:push");

		private string name;

		private FormatString encoding;

		/// <summary>
		/// When absent, the text written by the keyword's children becomes the description.
		/// </summary>
		private FormatString description;

		/// <summary>
		/// Expression naming the record to update; when absent, the context's current output record
		/// is used instead.
		/// </summary>
		private FormatString item;

		private FormatString meta;

		private FormatString title;

		/// <summary>
		/// Set again on every run, so it reflects the record used by the most recent push.
		/// </summary>
		private DataRecord targetItem;

		private ElementNode node;

		/// <summary>
		/// Set only by the generated-code constructor; when present it replaces walking the node's
		/// children.
		/// </summary>
		private RecordAction childrenHandler;

		/// <summary>
		/// Attribute names item and title must match exactly, ignoring case, while desc, meta and
		/// encod are prefixes of the lowercased name, so "description", "metadata" and "encoding"
		/// all match. Any other attribute throws a ScriptException while the script is parsed.
		/// </summary>
		public PushKeyword(ElementNode mparentNode)
		{
			this.node= mparentNode;
			this.name= Definition.GetNodeName(mparentNode);

			IReadable me= this.node.AttributeList.Iterator();

			while (me.HasValue())
			{
				AttributeNode mago= (AttributeNode)me.GetValueObject();
				string mlabel;

				string mvalue;


				mlabel= mago.GetName();
				mvalue= mago.GetValue();

				if (StringHelper.EqualsIgnoreCase(mlabel,"item"))
				{
					this.item= new FormatString(mvalue,this.node);
				}
				else if (StringHelper.EqualsIgnoreCase(mlabel,"title"))
				{
					this.title= new FormatString(mvalue,this.node);
				}
				else if (mlabel.ToLower().StartsWith("desc"))
				{
					this.description= new FormatString(mvalue,this.node);
				}
				else if (mlabel.ToLower().StartsWith("meta"))
				{
					this.meta= new FormatString(mvalue,this.node);
				}
				else if (mlabel.ToLower().StartsWith("encod"))
				{
					this.encoding= new FormatString(mvalue,this.node);
				}
				else{
					throw new ScriptException(this.ToText(),"Unknown attribute "+ mlabel+ ".",this.node);
				}
			}
		}

		public void Append(RequestContext mctx)
		{
			// The observer is notified and the node's start line is passed to SetStatusCode before
			// the push runs.
			mctx.NotifyObserver();
			mctx.SetStatusCode(this.node.StartLine);
			PushKeyword.ApplyPush(this,mctx);
		}

		public static void ApplyPush(PushKeyword thisObj, RequestContext mctx)
		{
			bool useCharacterData= false;
			if (thisObj.encoding!=null)
			{
				// The encoding expression is evaluated at run time and compared, lowercased, with
				// a fixed literal; only a match sets the flag that later writes the
				// _evdefen_description attribute.
				if (thisObj.encoding.Evaluate(mctx).ToLower().Equals("evdefen"))
				{
					useCharacterData= true;
				}
			}

			string mdescr= null;
			string mtitle= null;
			ObjectList3 oldDescription= null;
			ObjectList3 oldTitle= null;

			if (thisObj.item!=null)
			{
				// The item expression must name an existing record; a missing one is an error, and
				// the expression is evaluated again to build the message.
				thisObj.targetItem= mctx.LookupItem(thisObj.item.Evaluate(mctx));
				if (thisObj.targetItem==null)
				{
					throw new ScriptException(thisObj.ToText(),"No such item "+ thisObj.item.Evaluate(mctx),thisObj.node);
				}
			}
			else{
				thisObj.targetItem= mctx.PeekOutput();
			}
			if (thisObj.title!=null)
			{
				mtitle= thisObj.title.Evaluate(mctx);
			}
			// Without a description attribute, the children run with the context's stream swapped
			// for a memory buffer. The captured bytes are copied on to the original stream, when
			// there is one, and also become the description text. The finally block puts the
			// original stream back even if a child throws.
			if (thisObj.description==null)
			{
				ByteStream2 keys= null;

				try
				{
					MemoryStreamBuffer mdest= new MemoryStreamBuffer();

					keys= mctx.GetOutputStream();
					mctx.SetOutputStream(mdest);

					thisObj.RunChildren(mctx);

					byte[] mbindata= mdest.GetBytes();

					// An empty capture leaves mdescr null, so the record's description is left as
					// it was.
					if (mbindata.Length>0)
					{
						if (keys!=null)
						{
							keys.WriteBytes(mbindata);
						}

						mdescr= StringUtilities.ToText(mbindata);
					}
				}
				catch (System.IO.IOException)
				{
					throw new ScriptException(thisObj.ToText(),"Unable to write to the template stream.",thisObj.node);
				}
				finally{
					mctx.SetOutputStream(keys);
				}
				// Captured output that converts to an empty string is treated the same as no
				// output.
				if (mdescr!=null && mdescr.Equals(""))
				{
					mdescr= null;
				}
			}
			else{
				mdescr= thisObj.description.Evaluate(mctx);
			}
			// The previous values are saved before overwriting so that the finally block below can
			// put them back after HandleRoot.
			if (mdescr!=null)
			{
				oldDescription= thisObj.targetItem.GetAttrValues("rss:description",false);
				thisObj.targetItem.SetAttr("rss:description",mdescr);
			}
			if (mtitle!=null)
			{
				oldTitle= thisObj.targetItem.GetAttrValues("rss:title",false);
				thisObj.targetItem.SetAttr("rss:title",mtitle);
			}
			if (useCharacterData)
			{
				thisObj.targetItem.SetAttr("_evdefen_description","true");
			}
			DataRecord encoder= null;

			// A meta name that resolves to no record is ignored silently; only a found record is
			// pushed, and only then is it popped again.
			if (thisObj.meta!=null)
			{
				encoder= mctx.LookupItem(thisObj.meta.Evaluate(mctx));
			}
			if (encoder!=null)
			{
				mctx.PushMeta(encoder);
			}

			try
			{
				// HandleRoot sees the overridden title and description; the finally block restores
				// the saved lists and pops the meta record whether HandleRoot returns or throws.
				mctx.HandleRoot(thisObj.targetItem);
			}
			finally{
				if (mdescr!=null)
				{
					thisObj.targetItem.SetAttrValues("rss:description",oldDescription);
				}
				if (mtitle!=null)
				{
					thisObj.targetItem.SetAttrValues("rss:title",oldTitle);
				}
				if (encoder!=null)
				{
					mctx.PopMeta();
				}
			}
		}

		/// <summary>
		/// The delegate takes precedence over the node's children. Otherwise each child's script
		/// builder is appended in document order, and children without a builder are skipped.
		/// </summary>
		protected internal void RunChildren(RequestContext mctx)
		{
			if (this.childrenHandler!=null)
			{
				this.childrenHandler(mctx);

				return;
			}
			if (this.node==null)
			{
				return;
			}
			IReadable me= this.node.GetChildren().Iterator();

			while (me.HasValue())
			{
				IScriptBuilder mtoken= (IScriptBuilder)((ElementNode)me.GetValueObject()).ScriptBuilder;
				if (mtoken!=null)
				{
					mtoken.Append(mctx);
				}
			}
		}
		public string ToText()
		{
			return this.name;
		}

		/// <summary>
		/// Used by generated code. A null argument leaves the field null, which behaves like an
		/// absent attribute, and the FormatStrings are built without a node.
		/// </summary>
		public PushKeyword(string mname, string mitem, string mtitle, string mdescription, string mmeta, string menc, RecordAction fn)
		{
			this.name= mname;
			this.childrenHandler= fn;

			if (mitem!=null)
			{
				this.item= new FormatString(mitem,null);
			}
			if (mtitle!=null)
			{
				this.title= new FormatString(mtitle,null);
			}
			if (mdescription!=null)
			{
				this.description= new FormatString(mdescription,null);
			}
			if (mmeta!=null)
			{
				this.meta= new FormatString(mmeta,null);
			}
			if (menc!=null)
			{
				this.encoding= new FormatString(menc,null);
			}
		}

		/// <summary>
		/// Only DefaultCodeBuilder can emit this keyword; any other builder reports it as
		/// unsupported through ThrowUnsupported.
		/// </summary>
		public void AppendClause(CodeBuilder mcompiler)
		{
			if (mcompiler is DefaultCodeBuilder)
			{
				this.WriteExecCall((DefaultCodeBuilder)mcompiler);

				return;
			}
			mcompiler.ThrowUnsupported(this.ToText());
		}

		/// <summary>
		/// Emits a statement that calls Exec with a constructor call carrying the keyword's name
		/// and expressions, followed by the current context variable.
		/// </summary>
		private void WriteExecCall(DefaultCodeBuilder mcompiler)
		{
			if (this.node!=null)
			{
				mcompiler.CommentFormatted(node).NewLine();
			}
			mcompiler.Write("MIRORELPushKeyWord.Exec(");
			// Truncate(1) below removes one trailing character from this constructor call, so that
			// a class body with execChildren, or a null delegate argument, can be written before
			// the call is closed.
			mcompiler.WriteConstructorCall("MIRORELPushKeyWord",new object[]{this.ToText(),this.item,this.title,this.description,this.meta,this.encoding});

			ObjectList3 mch= this.node.GetChildren();

			if (mch.Size()>0)
			{
				mcompiler.Truncate(1).Write("/*@*/) {/*@*/").NewLine().IndentIn();
				// Children are compiled into the body of execChildren using a fresh context
				// variable, which is released once the body is closed.
				mcompiler.Write("/*@*/protected void execChildren/*@*//*#, delegate#*/(MIRORELIntContext ").Write(mcompiler.NextContextVariable()).Write(") throws MIRORELException {").NewLine().IndentIn();

				IReadable me= mch.Iterator();

				while (me.HasValue())
				{
					IScriptBuilder mtoken= (IScriptBuilder)((ElementNode)me.GetValueObject()).ScriptBuilder;
					if (mtoken!=null)
					{
						mtoken.AppendClause(mcompiler);
					}
				}

				mcompiler.IndentOut().Write("}").NewLine();
				mcompiler.ReleaseContextVariable();
				mcompiler.IndentOut().Write("/*@*/}/*@*//*#)#*/");
			}
			else{
				mcompiler.Truncate(1).Write("/*#, null#*/)");
			}
			mcompiler.Write(", ");
			mcompiler.WriteCurrentVariable().Write(")").EndStatement();
		}
	}

	/// <summary>
	/// Script keyword that runs another template, or inline template text, inside a child context,
	/// with its own catch and finally handling.
	/// </summary>
	internal sealed class RenderKeyword : IScriptBuilder, IExpressionWriter, IEventTarget
	{
		private string name;
		/// The keyword to process templates.
		internal static KeywordMatcher Definition= new KeywordMatcher("render","mirorel:render","api:render");

		private ElementNode node;

		private FormatString template;

		private FormatString templateData;

		private FormatString input;

		private FormatString output;

		private FormatString renderTo;

		private FormatString saveAs;

		/// The finally block of the keyword, run and emitted after the catch blocks.
		internal FinallyBlock finallyClause;

		/// <summary>
		/// Set by WriteExpression when a child other than catch or finally is found; the node
		/// constructor throws it as a ScriptException.
		/// </summary>
		private string errorMessage;

		/// <summary>
		/// Holds the exception to rethrow after the finally block has run; it is cleared before the
		/// throw so that the next render starts empty.
		/// </summary>
		private MirorelException pendingException;

		private string onError;

		/// <summary>
		/// For parsed scripts this is the parser's directory; for the generated-code constructor it
		/// comes from the minput argument.
		/// </summary>
		private string workingDirectory;

		private RecordAction finallyHandler;

		private RowFilterHandler catchHandler;

		/// <summary>
		/// CatchBlock builders moved here from the node's children by WriteExpression; RunCatches
		/// tries them in order.
		/// </summary>
		private ObjectList3 catches= new ObjectList3();

		/// <summary>
		/// Linked into the child context's _input record on every render, and passed to
		/// SplitUrlParts when the template name is resolved.
		/// </summary>
		private DataRecord inputItem= new DataRecord("mirorel:render input item");

		/// <summary>
		/// With the default of true, templates are resolved and run against the keyword's own
		/// working directory; false switches to the template file's parent directory.
		/// </summary>
		private bool runLocal= true;

		/// <summary>
		/// The exact match for templatedata is tested before the "template" prefix, so templatedata
		/// is not taken as the template name. The runlocal prefix test is case-sensitive, and only
		/// the values true or 1, in any case, enable it; runlocal="yes" gives false.
		/// </summary>
		public RenderKeyword(ElementNode mparentNode)
		{
			this.node= mparentNode;
			this.name= Definition.GetNodeName(mparentNode);
			this.workingDirectory= this.node.Parser.Directory;

			this.catches= new ObjectList3();

			IReadable me= mparentNode.AttributeList.Iterator();

			while (me.HasValue())
			{
				AttributeNode mago= (AttributeNode)me.GetValueObject();
				string mlabel;

				string mvalue;


				mlabel= mago.GetName();
				mvalue= mago.GetValue();

				if (StringHelper.EqualsIgnoreCase(mlabel,"templatedata"))
				{
					this.templateData= new FormatString(mvalue,this.node);
				}
				else if (StringHelper.EqualsIgnoreCase(mlabel,"in")||StringHelper.EqualsIgnoreCase(mlabel,"input"))
				{
					this.input= new FormatString(mvalue,this.node);
				}
				else if (StringHelper.EqualsIgnoreCase(mlabel,"out")||StringHelper.EqualsIgnoreCase(mlabel,"output"))
				{
					this.output= new FormatString(mvalue,this.node);
				}
				else if (StringHelper.EqualsIgnoreCase(mlabel,"to"))
				{
					this.renderTo= new FormatString(mvalue,this.node);
				}
				else if (StringHelper.EqualsIgnoreCase(mlabel,"saveas"))
				{
					this.saveAs= new FormatString(mvalue,this.node);
				}
				else if (mlabel.StartsWith("runlocal"))
				{
					this.runLocal=mvalue.ToLower().Equals("true")||mvalue.ToLower().Equals("1");
				}
				else if (StringHelper.EqualsIgnoreCase(mlabel,"onerror"))
				{
					this.onError=mvalue;
				}
				else if (mlabel.ToLower().StartsWith("template"))
				{
					this.template= new FormatString(mvalue,this.node);
				}
				else{
					throw new ScriptException(this.ToText(),"Unknown keyword parameter "+ mlabel+ ".",this.node);
				}
			}

			// At least one of template and templatedata is required; when both are given,
			// LoadTargetScript uses templatedata.
			if (this.template==null && this.templateData==null)
			{
				throw new ScriptException(this.ToText(),"The parameter template must be specified.",this.node);
			}
			if (this.errorMessage!=null)
			{
				throw new ScriptException(this.ToText(),this.errorMessage,this.node);
			}
		}

		public void Append(RequestContext mctx)
		{
			mctx.NotifyObserver();
			mctx.SetStatusCode(this.node.StartLine);
			RenderKeyword.RenderTemplate(this,mctx);
		}

		/// <summary>
		/// Loads the target, prepares a child context, links its input and output records, runs the
		/// template, then applies catch handling, the finally block and stream cleanup in that
		/// order.
		/// </summary>
		public static void RenderTemplate(RenderKeyword thisObj, RequestContext mctx)
		{

			RequestContext old_ctx= mctx;
			RequestContext new_ctx= null;
			ByteStream2 keys= null;

			try
			{

			IRowSource target_script= thisObj.LoadTargetScript(mctx);

			// ScriptStack lives on the shared response state, so nested renders add to it; more
			// than 200 entries is reported as a circular reference.
			if (mctx.responseState.ScriptStack.Count()>200)
			{
				throw new ScriptException(thisObj.ToText(),"Unable to render template because scripts circular references.",thisObj.node);
			}
			DataRecord newrenderItem;

			// Output target: saveAs writes to a file whose path is combined with the working
			// directory. renderTo, or onError equal to "clear" in any case, writes to a memory
			// buffer. Otherwise the child writes straight to the current stream. Buffered output
			// reaches the parent only after Filter returns normally, so with onError="clear" a
			// failing template leaves nothing in the response.
			if (thisObj.saveAs!=null)
			{
				string mwd= thisObj.workingDirectory;
				string mname= MirorelHelpers.CombinePath(mctx,mwd,thisObj.saveAs.Evaluate(mctx));

				try
				{
					keys= new FileWriter(mname);
				}
				catch (System.IO.FileNotFoundException excp)
				{
					throw new ScriptException(thisObj.ToText(),"Unable to render template because: "+ excp.Message+ ".",thisObj.node);
				}
				new_ctx= mctx.NewChildContext(thisObj,null,keys);
			}
			else if (thisObj.renderTo!=null || (thisObj.onError!=null && StringUtil.EqualsIgnoreCase(thisObj.onError,"clear")))
			{
				keys= new MemoryStreamBuffer();
				new_ctx= mctx.NewChildContext(thisObj,null,keys);
			}
			else {
				new_ctx= mctx.NewChildContext(thisObj,null,mctx.GetOutputStream());
			}
			// Response state and Values are shared with the parent, while items start separate;
			// only the names listed in Trailers that exist in the parent are copied across.
			new_ctx.responseState= mctx.responseState;
			new_ctx.Values= mctx.Values;

			for (int i= 0; i<new_ctx.responseState.Trailers.Size(); i++)
			{
				string key= (string)mctx.responseState.Trailers.Get(i);
				if (mctx.items.Get(key)!=null)
				{
					new_ctx.items.Put(key,mctx.items.Get(key));
				}
			}
			newrenderItem= new_ctx.EnsureItem("_input");
			newrenderItem.LinkTo(thisObj.inputItem);
			if (thisObj.input!=null)
			{
				// The input value is lowercased and split by SplitTokens, and every resulting name
				// must exist in the parent, or the render fails before the template runs.
				ObjectList3 queryFor= MirorelHelpers.SplitTokens(StringUtil.ToLower(thisObj.input.Evaluate(mctx)),null);

				for (int i= 0; i<queryFor.Size(); i++)
				{
					DataRecord ri= mctx.LookupItem((string)queryFor.Get(i));
					if (ri==null)
					{
						throw new ScriptException(thisObj.ToText(),"Item "+ (string)queryFor.Get(i)+ " used as an input item does not exist.",thisObj.node);
					}
					newrenderItem.LinkTo(ri);
				}
			}
			if (thisObj.output!=null)
			{
				// Each output name is created in the parent through CreateNamedItem, and the same
				// record is placed in the child's items, so what the template writes there is
				// visible to the parent afterwards.
				ObjectList3 queryFor= MirorelHelpers.SplitTokens(StringUtil.ToLower(thisObj.output.Evaluate(mctx)),null);

				for (int i= 0; i<queryFor.Size(); i++)
				{
					DataRecord ni= mctx.CreateNamedItem((string)queryFor.Get(i));
					new_ctx.items.Put(ni.itemName,ni);
				}
			}
			// Pushed just before the template runs; the outer finally pops it whether the template
			// succeeds, breaks or throws.
			mctx.responseState.ScriptStack.Push(target_script.GetRows());
			// A BreakMisuseException thrown by the template ends the render without error, and any
			// buffered output is then not copied.
			try
			{
				target_script.Filter(new_ctx);
				if (keys is MemoryStreamBuffer)
				{
					byte[] outputData= ((MemoryStreamBuffer)keys).GetBytes();

					try
					{
						if (outputData!=null && outputData.Length>0)
						{
							if (thisObj.renderTo==null)
							{
								old_ctx.GetOutputStream().WriteBytes(outputData);
							}
							else
							{
								// A renderTo of "page.body" writes the output to attribute body of
								// the record named page. With no dot, or a dot at position 0 such
								// as ".body", the whole string is used as the attribute name on
								// the current output record.
								string mcs= thisObj.renderTo.Evaluate(mctx);
								int mpe= mcs.IndexOf('.');
								DataRecord mtmpl= null;

								if (mpe>0)
								{
									mtmpl= mctx.CreateNamedItem(StringHelper.Substring(mcs,0,mpe));
									mcs= StringHelper.Substring(mcs,mpe+1);
								}
								else {
									mtmpl= mctx.PeekOutput();
								}
								mtmpl.WriteAttr(mcs,StringUtilities.ToText(outputData));
							}
						}
					}
					catch (System.Exception outex)
					{
						// Any failure while copying the buffered result is reported as a
						// ScriptException carrying the inner message.
						throw new ScriptException(thisObj.ToText(),MailException.GetMessage(outex),thisObj.node);
					}
				}
			}
			catch (BreakMisuseException)
			{
			}
			catch (MirorelException mex)
			{
				// When a catch handles the exception, nothing is pending and the render completes.
				// When none does, the original exception is kept. If a catch block itself throws,
				// success stays false, so the original exception is again what ends up pending.
				bool success= false;
				try
				{
					success= thisObj.RunCatches(mex,mctx);
				}
				catch(MirorelException uncaughtE)
				{
					thisObj.pendingException= uncaughtE;
				}
				if (!success)
				{
					thisObj.pendingException= mex;
				}
			}
			finally{
			// The stack is popped before the finally block runs. A pending exception is thrown
			// after RunFinally even when RunFinally throws, and in that case it replaces the
			// finally block's exception.
			mctx.responseState.ScriptStack.Pop();
			try
			{
				thisObj.RunFinally(mctx);
			}
			finally{
				if (thisObj.pendingException!=null)
				{
					MirorelException es= thisObj.pendingException;
					thisObj.pendingException= null;
					throw es;
				}
			}
			}
			}
			finally{
				// Closes the file or memory buffer created for this render. In the direct-output
				// case keys stays null, so the parent's stream is not closed. Errors on close are
				// ignored.
				if (keys!=null)
				{
					try
					{
						keys.Close();
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
		}

		/// <summary>
		/// The generated-code delegate takes precedence over the parsed finally block; with neither
		/// present, nothing runs.
		/// </summary>
		protected internal void RunFinally(RequestContext mctx)
		{
			if (finallyHandler!=null)
			{
				finallyHandler(mctx);

				return;
			}
			if (finallyClause!=null)
			{
				finallyClause.Append(mctx);
			}
		}
		/// <summary>
		/// Returns the delegate's answer when there is one. Otherwise each CatchBlock is handed the
		/// exception and run in order, stopping at the first that reports it caught; an empty list
		/// gives false.
		/// </summary>
		protected internal bool RunCatches(MirorelException e, RequestContext mctx)
		{
			if (catchHandler!=null)
			{
				return catchHandler(e,mctx);
			}

			for (int k= 0; k<this.catches.Size(); k++)
			{
				CatchBlock mes= (CatchBlock)this.catches.Get(k);

				mes.SetPendingException(e);
				mes.Append(mctx);
				if (mes.HasCaughtException())
				{
					return true;
				}
			}
			return false;
		}
		private IRowSource LoadTargetScript(RequestContext mctx)
		{
			IRowSource target_script= null;

			if (this.templateData!=null)
			{
				string mtdata= this.templateData.Evaluate(mctx);

				target_script= new ScriptCompiler((string)null);

				((ScriptCompiler)target_script).ParseScript(this.workingDirectory,null,mtdata,null,null);
			}
			else{
				string mwd= this.workingDirectory;
				string templatename= this.template.Evaluate(mctx);

				bool alwaysRecompile= false;
				if (templatename.StartsWith("template://"))
				{
					alwaysRecompile= true;
					templatename= StringHelper.Substring(templatename,"template://".Length);
				}
				if (templatename.StartsWith("compiled://"))
				{
					templatename= StringHelper.Substring(templatename,"compiled://".Length);
				}
				string[] mopart= new string[2];
				// SplitUrlParts leaves the name to load in mopart[0] and is given inputItem, the
				// record the child's _input is linked to.
				MirorelHelpers.SplitUrlParts(templatename,this.inputItem,mopart);
				templatename= mopart[0];

				// Names ending in .xlsx are always loaded fresh rather than looked up as compiled
				// classes.
				if (!alwaysRecompile && templatename!=null && templatename.EndsWith(".xlsx"))
				{
					alwaysRecompile= true;
				}
				// A name containing ~ goes through ResolveFilePath; any other name is combined
				// with the working directory when one is set.
				if (templatename.IndexOf('~')!=-1)
				{
					templatename= MirorelHelpers.ResolveFilePath(mctx,templatename);
				}
				else if (mwd!=null)
				{
					templatename= MirorelHelpers.CombinePath(mctx,mwd,templatename);
				}
				if (!this.runLocal)
				{
					mwd= MirorelHelpers.GetParentDirectory(templatename);
				}
				if (alwaysRecompile)
				{
					target_script= new TemplateResource(templatename,mwd);
					((TemplateResource)target_script).Load();
				}
				else {
					// Derives a class name from the namespace and class of the normalized path and
					// uses the compiled script when the schema lookup finds it; lookup errors fall
					// through to loading and compiling the file.
					try {
						string cname= MirorelHelpers.NormalizeRootPath(templatename);
						if (MirorelHelpers.IsEmpty(cname))
						{
							cname= templatename;
						}
						string bcname= CodeBuilder.GetDefaultNamespace(cname)+"."+CodeBuilder.GetClassName(cname);
						if (mctx.GetSchemaLookup().FindColumn(bcname,5)!=null)
						{
							target_script= mctx.GetCompiledScript(bcname);
							ClassResource.SetLocation(mctx,target_script,mwd,templatename);
						}
					}
					catch (MirorelException)
					{
						// Pass through because pipeline execution trying to reload
						// the file will report error.
					}
					if (target_script==null)
					{
						target_script= new ScriptCompiler(templatename,mwd);
						((ScriptCompiler)target_script).LoadFile();
					}
				}
			}
			return target_script;
		}
		/// <summary>
		/// Catch blocks are moved from the node's children into catches, and at most one finally
		/// block is taken, a second throwing at once. Any other child only records errorMessage
		/// instead of throwing.
		/// </summary>
		public void WriteExpression(ElementNode mnode)
		{
			if (mnode.ScriptBuilder is CatchBlock)
			{
				this.node.RemoveChild(mnode);
				this.catches.Append(mnode.ScriptBuilder);

				return;
			}
			else if (mnode.ScriptBuilder is FinallyBlock)
			{
				if (this.finallyClause==null)
				{
					this.finallyClause= (FinallyBlock)mnode.ScriptBuilder;
				}
				else {
					throw new ScriptException(KeywordMatcher.Qualify(this.ToText(),"script"),KeywordMatcher.Qualify(this.ToText(),"finally")+" can not be repeated within a "+KeywordMatcher.Qualify(this.ToText(),"script")+" section.",this.node);
				}
				this.node.RemoveChild(mnode);
			}
			else {
				this.errorMessage= "Only "+KeywordMatcher.Qualify(this.ToText(),"catch")+" or "+KeywordMatcher.Qualify(this.ToText(),"finally")+" may be used within "+this.ToText()+".";
			}
		}

		/// <summary>
		/// Rows delivered to this keyword as an event target are ignored.
		/// </summary>
		public void Handle(RequestContext mctx, DataRecord mitem)
		{}

		public string ToText()
		{
			return this.name;
		}

		/// <summary>
		/// Argument mapping differs from the names: mitem sets input, mencoder sets output, and
		/// minput sets the working directory; fn and fn2 replace the catch and finally blocks.
		/// </summary>
		public RenderKeyword(string mname, string mtemplate, string mtemplatedata, string mitem, string mencoder, string mrenderto, string msaveAs, string mOnError, bool mrunLocal, string minput, RowFilterHandler fn, RecordAction fn2)
		{
			this.name= mname;
			this.catchHandler= fn;
			this.finallyHandler= fn2;

			if (mtemplate!=null)
			{
				this.template= new FormatString(mtemplate,null);
			}
			if (mtemplatedata!=null)
			{
				this.templateData= new FormatString(mtemplatedata,null);
			}
			if (mitem!=null)
			{
				this.input= new FormatString(mitem,null);
			}
			if (mencoder!=null)
			{
				this.output= new FormatString(mencoder,null);
			}
			if (mrenderto!=null)
			{
				this.renderTo= new FormatString(mrenderto,null);
			}
			if (msaveAs!=null)
			{
				this.saveAs= new FormatString(msaveAs,null);
			}
			this.onError= mOnError;
			this.runLocal= mrunLocal;
			this.workingDirectory= minput;
		}

		public void AppendClause(CodeBuilder mcompiler)
		{
			if (mcompiler is DefaultCodeBuilder)
			{
				this.WriteExecCall((DefaultCodeBuilder)mcompiler);

				return;
			}
			mcompiler.ThrowUnsupported(this.ToText());
		}

		/// <summary>
		/// Emits the Exec call with a constructor that receives the keyword's settings and the text
		/// getWorkingDirectory() as its working-directory argument. When catch or finally blocks
		/// exist, a class body follows with execCatches returning caughtEx and execFinally, and a
		/// null placeholder stands in for whichever one is missing.
		/// </summary>
		private void WriteExecCall(DefaultCodeBuilder mcompiler)
		{
			if (this.node!=null)
			{
				mcompiler.CommentFormatted(node).NewLine();
			}
			mcompiler.Write("MIRORELRenderKeyWord.Exec(");
			mcompiler.WriteConstructorCall("MIRORELRenderKeyWord",new object[]{this.ToText(),this.template,this.templateData,this.input,this.output,this.renderTo,this.saveAs,this.onError,this.runLocal,"getWorkingDirectory()"});
			if (finallyClause!=null || catches.Size()>0)
			{
				mcompiler.Truncate(1).Write("/*@*/) {/*@*/").NewLine().IndentIn();

				if (catches.Size()>0)
				{
					mcompiler.Write("/*@*/protected boolean execCatches/*@*//*#, delegate#*/(MIRORELException "+ mcompiler.NewVariableName("exr")+ ", MIRORELIntContext ").Write(mcompiler.NextContextVariable()).Write(") throws MIRORELException {").NewLine().IndentIn();
					mcompiler.Write("boolean ").Write(mcompiler.NewVariableName("caughtEx")).Write(" = false").EndStatement();

					for (int k= 0; k<this.catches.Size(); k++)
					{
						((CatchBlock)this.catches.Get(k)).AppendClause(mcompiler);
					}
					mcompiler.Write("return ").Write(mcompiler.ResolveVariable("caughtEx")).EndStatement();
					mcompiler.IndentOut().Write("}").NewLine();
					mcompiler.ReleaseVariable("caughtEx");
					mcompiler.ReleaseVariable("exr");
					mcompiler.ReleaseContextVariable();
				}
				else {
					mcompiler.Write("/*#, null#*/");
				}

				if (finallyClause!=null)
				{
					mcompiler.Write("/*@*/protected void execFinally/*@*//*#, delegate#*/(MIRORELIntContext ").Write(mcompiler.NextContextVariable()).Write(") throws MIRORELException {").NewLine().IndentIn();
					finallyClause.AppendClause(mcompiler);
					mcompiler.IndentOut().Write("}").NewLine();
					mcompiler.ReleaseContextVariable();
				}
				else {
					mcompiler.Write("/*#, null#*/");
				}
				mcompiler.IndentOut().Write("/*@*/}/*@*//*#)#*/");
			}
			else{
				mcompiler.Truncate(1).Write("/*#, null, null#*/)");
			}
			mcompiler.Write(", ");
			mcompiler.WriteCurrentVariable().Write(")").EndStatement();
		}
	}

	/// <summary>
	/// Rebuilds the _input record from the request parameters, first clearing all of its
	/// attributes.
	/// </summary>
	internal sealed class QueryInputBuilder : IColumnResolver
	{

		public DataRecord Resolve(RequestContext mctx, IStringAccessor accessor)
		{
			DataRecord item= mctx.EnsureItem("_input");
			item.ClearAttr("*");

			string[] mkeys= accessor.GetSegments();
			foreach (string mname in mkeys)
			{
				if (mname!=null)
				{
					// For values 1 and 2 of parameter a, this loop stores a=1 and a#=2; a
					// parameter with no values is stored with an empty string. Null segment names
					// are skipped.
					string[] mvals= accessor.SplitKeys(mname);  //Get all the values for the parameter.
					if (mvals.Length==0)
					{
						item.AppendAttr(mname,"");  //Make sure there is an element for an empty parameter.
					}
					else{
						for (int i= 0; i<mvals.Length; i++)
						{
							if (i==0)
							{
								item.AppendAttr(mname,mvals[i]);
							}
							else{
								item.AppendAttr(mname+"#",mvals[i]);  //Add multiple values as name#=value.
							}
						}
					}
				}
			}
			return item;
		}
	}

	/// <summary>
	/// Writes OData request details into the current meta record; the method's return value carries
	/// none of them.
	/// </summary>
	internal sealed class ODataRequestBuilder
	{
		private static readonly string AtomContentType= "application/atom+xml";
		private static readonly string JsonContentType= "application/json";

		public DataRecord BuildODataRequest(RequestContext mctx, IStringAccessor accessor, bool mODataWSDL)
		{
			string path_info= accessor.GetLabel();
			string q_string= accessor.GetDescription();
			DataRecord record= mctx.PeekMeta();

			// When the flag is set and the input record has a value for the empty key, @wsdl is
			// cleared on _input, odata:wsdl is set to true, and the response's Accept is emptied.
			if (mODataWSDL && mctx.PeekInput().Get("")!=null)
			{
				mctx.GetItemByKey("_input").WriteAttr("@wsdl",(string)null);
				record.WriteAttr("odata:wsdl","true");
				mctx.responseState.Accept= "";
			}
			record.WriteAttr("odata:path",MirorelHelpers.DecodeQueryValue(path_info));
			record.WriteAttr("odata:query",MirorelHelpers.DecodeQueryValue(q_string));

			IRecordView view= ContextProvider.GetDefaultContext();
			if (view!=null)
			{
				if (view.GetSource()!=null)
				{
					// The Content-Type is tested for the Atom type before JSON, so a value
					// containing both is stored under the odata and atom keys only.
					string cType= view.GetSource().F("Content-Type");

					try
					{
						if (cType!=null)
						{
							if (cType.Contains(AtomContentType))
							{
								string pd= view.GetSource().j();
								if (!MirorelHelpers.IsEmpty(pd))
								{
									record.SetAttr("odata:postdata",pd);
									record.SetAttr("atom:postdata",pd);
								}
							}
							else if (cType.Contains(JsonContentType))
							{
								string pd= view.GetSource().j();
								if (!MirorelHelpers.IsEmpty(pd))
								{
									record.SetAttr("json:postdata",pd);
								}
							}
						}
						string protocol= "http";
						// The protocol becomes https only when the value read under HTTPS equals
						// "on", ignoring case. An IOException anywhere in this block skips the
						// rest of it, including odata:link.
						if (view.GetSource().u("HTTPS").ToLower().Equals("on"))
						{
							protocol= "https";
						}
						string link= protocol+"://"+view.GetSource().u("HTTP_HOST")+view.GetSource().N();
						string mquery= view.GetSource().D();
						if (!MirorelHelpers.IsEmpty(mquery))
						{
							link= link+"?"+mquery;
						}
						record.SetAttr("odata:link",link);
					}
					catch (System.IO.IOException)
					{
					}
				}
			}

			string[] keys= accessor.GetSegments();
			foreach (string mname in keys)
			{
				// Only parameters starting with $ are copied, without the $: $top=10 becomes
				// odata:top=10, and further values become odata:top#.
				if (!MirorelHelpers.IsEmpty(mname) && mname[0]=='$')
				{
					string[] vals= accessor.SplitKeys(mname);  //Get all the values for the parameter.
					string label= "odata:"+StringHelper.Substring(mname,1);
					if (vals.Length==0)
					{
						record.AppendAttr(label,"");  //Make sure there is an element for an empty parameter.
					}
					else{
						for (int i= 0; i<vals.Length; i++)
						{
							if (i==0)
							{
								record.AppendAttr(label,vals[i]);
							}
							else{
								record.AppendAttr(label+"#",vals[i]);  //Add multiple values as name#=value.
							}
						}
					}
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Passes result rows either to an event source or to an output writer, making sure the
	/// writer's header is emitted once before the first row, the error or the completion.
	/// </summary>
	internal sealed class ChainedResultHandler : IEventTarget
	{
		private EventSource eventSource;

		/// <summary>
		/// Set only when a writer exists, so End is called at most once across Handle, Complete and
		/// Fail.
		/// </summary>
		private bool headerWritten;

		private MirorelException pendingError;

		private IExtendedEventTarget writer;

		/// <summary>
		/// Null unless SetCapture(true) has been called; SetCapture(false) leaves an existing list
		/// in place.
		/// </summary>
		private ObjectList3 results;

		private OperationInfo operation;

		public ChainedResultHandler(EventSource mapi)
		{
			this.eventSource= mapi;
		}

		public void SetCapture(bool b)
		{
			if (b)
			{
				this.results= new ObjectList3();
			}
		}

		public ObjectList3 GetResults()
		{
			return this.results;
		}

		/// <summary>
		/// On the first row the operation named by _opname on the meta record writes its properties
		/// into that record before the header is emitted, so the header sees them.
		/// </summary>
		public void Handle(RequestContext mctx, DataRecord mitem)
		{
			if (!headerWritten)
			{
				if (this.eventSource==null)
				{
					Prepare(mctx);
				}

				DataRecord xitem= mctx.PeekMeta();

				string mopName= xitem.GetAttr("_opname",false);
				if (mopName!=null)
				{
					this.operation= (OperationInfo)mctx.responseState.Operations.Get(mopName);
				}
				if (this.operation!=null)
				{
					this.operation.WriteInfoProperties(xitem);
				}
				if (this.writer!=null)
				{
					this.headerWritten= true;
					this.writer.End(mctx);
				}
			}
			DataRecord oitem= null;

			// In quiet mode the row is copied and the original is cleared, so the copy feeds the
			// results and the event source, while the writer receives the cleared record.
			if (mctx.responseState.Quiet)
			{
				oitem= DataRecord.Copy(mitem,false);
				mitem.ClearAttr("*");
			}
			if (results!=null)
			{
				if (oitem==null)
				{
					DataRecord copy= new DataRecord();
					// For a non-quiet row, a new record is made case-sensitive when the source is
					// indexed, filled through CopyFrom, and stored wrapped in a view.
					if (mitem.IsIndexed())
					{
						copy.SetCaseSensitive(true);
					}

					copy.CopyFrom(mitem,false);

					MirorelItemView mc= new MirorelItemView(copy);

					results.Add(mc);
				}
				else{
					results.Add(oitem);
				}
			}
			// An event source takes precedence, and the writer receives rows only when there is
			// none.
			if (this.eventSource!=null)
			{
				MirorelItemView mrc= null;

				if (oitem==null)
				{
					mrc= new MirorelItemView(mitem);
				}
				else {
					mrc= new MirorelItemView(oitem);
				}
				this.eventSource.AddRow(mrc);
			}
			else if (writer!=null)
			{
				writer.Handle(mctx,mitem);
			}
		}

		/// <summary>
		/// Order on completion: the header if not yet written, then any pending error through Fail,
		/// then the footer through Begin. With XmlResponseWriter, Fail rethrows, so Begin is not
		/// reached after an error.
		/// </summary>
		public void Complete(RequestContext mctx)
		{
			if (!headerWritten)
			{
				if (this.eventSource==null)
				{
					Prepare(mctx);
				}
				if (this.writer!=null)
				{
					this.headerWritten= true;
					this.writer.End(mctx);
				}
			}
			if (this.pendingError!=null && this.writer!=null)
			{
				this.Fail(mctx,this.pendingError);
			}
			if (this.writer!=null)
			{
				this.writer.Begin(mctx);
			}
		}

		private void Prepare(RequestContext mctx)
		{

		}

		/// <summary>
		/// The header is written first, then the writer decides how to report the error; without a
		/// writer the exception is rethrown directly.
		/// </summary>
		public void Fail(RequestContext mctx, MirorelException me)
		{
			if (!headerWritten)
			{
				if (this.eventSource==null)
				{
					Prepare(mctx);
				}
				if (this.writer!=null)
				{
					this.headerWritten= true;
					this.writer.End(mctx);
				}
			}
			if (this.writer!=null)
			{
				this.writer.Apply(mctx,me);
			}
			else {
				throw me;
			}
		}
	}
}
