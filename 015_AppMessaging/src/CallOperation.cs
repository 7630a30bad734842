/*
 * Runs a call keyword: it resolves an operation from the op attribute, runs it, and exposes each
 * produced record to nested script as both the current input and the current output. It can also
 * write formatted header, per-item and footer output, apply paging, and save the items as a cached
 * feed. The first constructor parses and checks the element's attributes; the second takes the
 * same settings as strings plus delegates. RunOperation drives the order: Initialize builds the
 * request options and pushes the callback, input, output and meta scopes; items reaching Handle
 * are counted, paged and passed to RenderItem, which runs the first, children and finally parts
 * for that item; RunOperation's finally section then pops the scopes and republishes the output
 * and meta items. AppendClause emits equivalent source code for the default, ASPX and JSP code
 * builders.
 */
using System;
using System.IO;
using System.Collections.Generic;
namespace App.Messaging
{
	/// <summary>
	/// Per-run state lives in the fields below and is reset by Initialize, so one instance carries
	/// the state of the run in progress.
	/// </summary>
	internal sealed class CallOperation : IScriptBuilder, IExpressionWriter, IEventTarget
	{
		protected internal const int DefaultPageSize = 10;
		private const string SeparatorKey = "_separator";
		private string keywordName;
		protected internal string metaName;
		protected internal string outputName;
		protected internal FormatString authTypeParam;
		/// <summary>
		/// Catch blocks in declaration order, filled by WriteExpression and tried in that order by
		/// HandleError.
		/// </summary>
		protected internal ObjectList3 processErrorHandlers;
		protected internal FinallyBlock finallyNode;
		private bool debug;
		public string saveTarget;
		protected internal bool isSavedFeed;
		protected internal FormatString returnValue;
		protected internal IScriptBuilder elseNode;
		protected internal FormatString pageParam;
		protected internal FormatString pageSizeParam;
		protected internal bool hasEmitted;
		protected internal bool firstItemDone;
		protected internal string feedName;
		protected internal FirstBlock firstNode;
		protected internal FeedFormatter formatter;
		protected internal FormatString formatParam;
		protected internal bool skipOperation;
		protected internal DataRecord inputReference;
		protected internal FormatString inputParam;
		/// <summary>
		/// One-based count of items reaching Handle in the current run, including items that paging
		/// skips.
		/// </summary>
		protected internal int itemCount;
		protected internal LastOperation lastNode;
		protected internal DataRecord metaReference;
		protected internal FormatString metaParam;
		protected internal FormatString httpMethodParam;
		protected internal ElementNode contextNode;
		protected internal DataRecord metaOutputReference;
		protected internal DataRecord outputReference;
		protected internal DataRecord resultContext;
		protected internal FormatString outputParam;
		public IRecordStore currentOperation;
		protected internal string ownerName;
		public FormatString opParam;
		protected internal FormatString httpHeadersParam;
		protected internal bool isPaged;
		protected internal FormatString passwordParam;
		/// <summary>
		/// Error left behind by HandleError; it is rethrown only after cleanup, in RenderItem or in
		/// RunOperation.
		/// </summary>
		protected internal MirorelException pendingException;
		/// <summary>
		/// These flags record which scopes Initialize pushed, so that RunOperation's finally
		/// section pops only those.
		/// </summary>
		protected internal bool ownsScope;
		protected internal bool pushedItemScope;
		protected internal bool pushedMetaScope;
		protected internal bool hasTextScope;
		protected internal ByteStream2 responseWriter;
		/// <summary>
		/// Holds the saved meta record at index 0, followed by a copy of each saved item.
		/// </summary>
		protected internal ObjectList3 savedFeeds;
		/// <summary>
		/// In-memory cache URL of the feed, built in Initialize from the feed name, the op and the
		/// input query.
		/// </summary>
		protected internal string cacheKey;
		protected internal FormatString userParam;
		protected internal FormatString authTokenParam;
		private string savedAuthToken;
		public string metaKey = "_meta";
		private string ignorePrefix;
		private FormatString separatorParam;
		public string outKey = "_out";
		private string workingDirectory;
		private string sourceFile;
		private FormatString proxyHostParam;
		private FormatString proxyPortParam;
		private FormatString proxyUserParam;
		private FormatString proxyPasswordParam;
		private FormatString proxyAuthTypeParam;
		private FormatString proxySslTypeParam;
		private FormatString sslProtocolsParam;
		protected internal int version = 1;
		protected internal int pageNumber = 1;
		/// <summary>
		/// Stays -1 until Initialize sets a page size.
		/// </summary>
		protected internal int itemsPerPage = -1;
		private RequestOptions requestOptions = new RequestOptions();
		private RecordAction firstAction;
		private RecordAction lastAction;
		private RecordAction elseAction;
		private RecordAction childrenAction;
		private RowFilterHandler errorAction;
		/// <summary>
		/// Holds the _op, _index and _separator values and the saveTarget entry; Initialize links
		/// it into resultContext.
		/// </summary>
		protected internal DataRecord callAttributes = new DataRecord("mirorel:call magicattrs", false, false);
		public CallOperation(ElementNode node)
		{
			hasEmitted = false;
			contextNode = node;
			keywordName = CallDescriptor.GetNodeName(node);
			// The element's start line is kept in version and passed to SetStatusCode each time
			// Append runs.
			version = contextNode.StartLine;
			workingDirectory = contextNode.Parser.Directory;
			sourceFile = contextNode.Parser.FileName;
			processErrorHandlers = new ObjectList3();
			// meta defaults to the item name "_meta", so Initialize publishes a meta item even
			// when the attribute is absent; a meta attribute replaces this default.
			metaParam = new FormatString("_meta", contextNode);
			IReadable attributes = node.AttributeList.Iterator();
			while (attributes.HasValue())
			{
				AttributeNode attribute = (AttributeNode)attributes.GetValueObject();
				string attrName = attribute.GetName();
				string attrValue = attribute.GetValue();
				// Attributes with an empty value are skipped entirely, so they neither set a
				// parameter nor reach the unknown-keyword error at the end of the chain.
				if (!MirorelHelpers.IsEmpty(attrValue))
				{
					// Any name starting with "op" in any letter case, such as "operation", is
					// taken as the op parameter, and this test runs before every other name check.
					if (attrName.ToLower().StartsWith("op"))
					{
						opParam = new FormatString(attrValue, contextNode);
					}
					else
					{
						if (StringHelper.EqualsIgnoreCase(attrName, "in") || StringHelper.EqualsIgnoreCase(attrName, "input"))
						{
							inputParam = new FormatString(attrValue, contextNode);
						}
						else
						{
							if (StringHelper.EqualsIgnoreCase(attrName, "out") || StringHelper.EqualsIgnoreCase(attrName, "output"))
							{
								outputParam = new FormatString(attrValue, contextNode);
							}
							else
							{
								if (StringHelper.EqualsIgnoreCase(attrName, "meta"))
								{
									metaParam = new FormatString(attrValue, contextNode);
								}
								else
								{
									if (StringHelper.EqualsIgnoreCase(attrName, "return") || StringHelper.EqualsIgnoreCase(attrName, "diff"))
									{
										returnValue = new FormatString(attrValue, contextNode);
									}
									else
									{
										if (StringHelper.EqualsIgnoreCase(attrName, "format"))
										{
											formatParam = new FormatString(attrValue, contextNode);
										}
										else
										{
											// cache and save both name the feed; the value is
											// rejected when it cannot be parsed or is a realm or
											// persistent name, and only its path is kept in
											// feedName.
											if (StringHelper.EqualsIgnoreCase(attrName, "cache") || StringHelper.EqualsIgnoreCase(attrName, "save"))
											{
												ConnectionOptions options = MirorelHelpers.ParseMirorelName(attrValue);
												if (options == null || options.Realm || options.Persistent)
												{
													throw new ScriptException(ToText(), "Invalid attribute name in feed parameter of " + ToText() + " Name used :" + attrValue, contextNode);
												}
												feedName = options.Path;
											}
											else
											{
												if (StringHelper.EqualsIgnoreCase(attrName, "page"))
												{
													pageParam = new FormatString(attrValue, contextNode);
												}
												else
												{
													if (StringHelper.EqualsIgnoreCase(attrName, "ignoreprefix"))
													{
														ignorePrefix = attrValue;
													}
													else
													{
														if (StringHelper.EqualsIgnoreCase(attrName, "user"))
														{
															userParam = new FormatString(attrValue, contextNode);
														}
														else
														{
															if (StringHelper.EqualsIgnoreCase(attrName, "authtoken"))
															{
																authTokenParam = new FormatString(attrValue, contextNode);
															}
															else
															{
																if (StringHelper.EqualsIgnoreCase(attrName, "httpMethod"))
																{
																	httpMethodParam = new FormatString(attrValue, contextNode);
																}
																else
																{
																	if (StringHelper.EqualsIgnoreCase(attrName, "password"))
																	{
																		passwordParam = new FormatString(attrValue, contextNode);
																	}
																	else
																	{
																		// Unlike the other name checks, this prefix test is
																		// case-sensitive, so lower-case names starting with
																		// "sep" set the separator.
																		if (attrName.StartsWith("sep"))
																		{
																			separatorParam = new FormatString(attrValue, contextNode);
																		}
																		else
																		{
																			if (StringHelper.EqualsIgnoreCase(attrName, "http_headers"))
																			{
																				httpHeadersParam = new FormatString(attrValue, contextNode);
																			}
																			else
																			{
																				if (StringHelper.EqualsIgnoreCase(attrName, "authtype"))
																				{
																					authTypeParam = new FormatString(attrValue, contextNode);
																					// A literal auth type must be basic or digest in any
																					// letter case; a value with formatters is checked
																					// again when Initialize evaluates it.
																					if (!authTypeParam.HasFormatters() && !StringHelper.EqualsIgnoreCase(attrValue, "basic") && !StringHelper.EqualsIgnoreCase(attrValue, "digest"))
																					{
																						throw new ScriptException("http:auth", "Only 'basic' and 'digest' authentication schemes are supported in this version.", contextNode);
																					}
																				}
																				else
																				{
																					if (StringHelper.EqualsIgnoreCase(attrName, "pagesize"))
																					{
																						pageSizeParam = new FormatString(attrValue, contextNode);
																					}
																					else
																					{
																						// item sets in and out to the same value, and it is
																						// rejected when in or out was already parsed earlier
																						// in the attribute list.
																						if (StringHelper.EqualsIgnoreCase(attrName, "item"))
																						{
																							if (inputParam != null || outputParam != null)
																							{
																								throw new ScriptException(ToText(), "Either parameters in & out or parameter item can be specified, not both.", contextNode);
																							}
																							inputParam = new FormatString(attrValue, contextNode);
																							outputParam = new FormatString(attrValue, contextNode);
																						}
																						else
																						{
																							if (StringHelper.EqualsIgnoreCase(attrName, "proxyHost"))
																							{
																								proxyHostParam = new FormatString(attrValue, contextNode);
																							}
																							else
																							{
																								if (StringHelper.EqualsIgnoreCase(attrName, "proxyPort"))
																								{
																									proxyPortParam = new FormatString(attrValue, contextNode);
																								}
																								else
																								{
																									if (StringHelper.EqualsIgnoreCase(attrName, "proxyuser"))
																									{
																										proxyUserParam = new FormatString(attrValue, contextNode);
																									}
																									else
																									{
																										if (StringHelper.EqualsIgnoreCase(attrName, "proxyPassword"))
																										{
																											proxyPasswordParam = new FormatString(attrValue, contextNode);
																										}
																										else
																										{
																											if (StringHelper.EqualsIgnoreCase(attrName, "proxyAuthType"))
																											{
																												proxyAuthTypeParam = new FormatString(attrValue, contextNode);
																												if (!proxyAuthTypeParam.HasFormatters() && !StringHelper.EqualsIgnoreCase(attrValue, "basic") && !StringHelper.EqualsIgnoreCase(attrValue, "digest"))
																												{
																													throw new ScriptException("proxy:auth", "Only 'basic' and 'digest' authentication schemes are supported in this version.", contextNode);
																												}
																											}
																											else
																											{
																												if (StringHelper.EqualsIgnoreCase(attrName, "proxySSLType"))
																												{
																													proxySslTypeParam = new FormatString(attrValue, contextNode);
																													attrValue = attrValue.ToLower();
																													// The value is lower-cased for a prefix test, so
																													// "automatic" passes as auto; the original value has
																													// already gone into proxySslTypeParam.
																													if (!proxySslTypeParam.HasFormatters() && !attrValue.StartsWith("auto") && !attrValue.StartsWith("always") && !attrValue.StartsWith("never") && !attrValue.StartsWith("tunnel"))
																													{
																														throw new ScriptException("proxy:ssl", "Only 'automatic', 'always', 'never' and 'tunnel' proxy types are supported in this version.", contextNode);
																													}
																												}
																												else
																												{
																													if (StringHelper.EqualsIgnoreCase(attrName, "sslEnabledProtocols"))
																													{
																														sslProtocolsParam = new FormatString(attrValue, contextNode);
																													}
																													else
																													{
																														// Names not matched by any branch above are errors,
																														// so a new attribute needs its own branch in this
																														// chain.
																														throw new ScriptException(ToText(), "Unknown keyword parameter " + attrName + ".", contextNode);
																													}
																												}
																											}
																										}
																									}
																								}
																							}
																						}
																					}
																				}
																			}
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// op is mandatory; currentOperation is still unset at this point, so the check rests
			// on opParam alone.
			if (currentOperation == null && opParam == null)
			{
				throw new ScriptException(ToText(), "The parameter op must be specified.", contextNode);
			}
			// An HTTP method needs an input item. The user, password and authtype trio must be
			// given together or not at all, and the proxy trio follows the same rule.
			if (httpMethodParam != null && inputParam == null)
			{
				throw new ScriptException("http:method", "Input item (parameter in) must be specified when HttpMethod parameter is used. ", contextNode);
			}
			if (userParam != null || passwordParam != null || authTypeParam != null)
			{
				if (userParam == null || passwordParam == null || authTypeParam == null)
				{
					throw new ScriptException("http:auth", "All the parameters 'user', 'password' and 'auth' are required for http authentication.", contextNode);
				}
			}
			if (proxyUserParam != null || proxyPasswordParam != null || proxyAuthTypeParam != null)
			{
				if (proxyUserParam == null || proxyPasswordParam == null || proxyAuthTypeParam == null)
				{
					throw new ScriptException("proxy:auth", "All the parameters 'proxyuser', 'password' and 'proxyauth' are required for proxy authentication.", contextNode);
				}
			}
		}
		/// <summary>
		/// By operator precedence the condition reads feedName != null || (isPaged &amp;&amp;
		/// !skipOperation). Before the first item, a copy of the current meta is stored at index 0;
		/// each call then appends a copy of the current output. Failures while copying the item are
		/// discarded, and nothing is stored once isSavedFeed is set.
		/// </summary>
		protected internal void SaveFeed(RequestContext context)
		{
			if (feedName != null || isPaged && !skipOperation)
			{
				if (!isSavedFeed)
				{
					if (savedFeeds.Size() == 0)
					{
						DataRecord meta = new DataRecord(ToText() + " saved feed - meta");
						meta.CopyFrom(context.PeekMeta(), false);
						savedFeeds.InsertAt(0, meta);
					}
					try
					{
						DataRecord item = new DataRecord(ToText() + " saved_feed");
						item.CopyFrom(context.PeekOutput(), false);
						savedFeeds.Add(item);
					}
					catch (System.Exception)
					{
					}
				}
			}
		}
		public void SetDebug(bool value)
		{
			this.debug = value;
		}
		public bool IsDebug()
		{
			return this.debug;
		}
		/// <summary>
		/// Adds the node as a child of the call element, which makes it part of what RunChildren
		/// and AppendDefault walk.
		/// </summary>
		public void SetContext(ElementNode node)
		{
			contextNode.AppendChild(node);
		}
		/// <summary>
		/// Writes the formatter header once per run, before any item. The meta record carries the
		/// current op name under "operation" only while the header is produced, and the finally
		/// block clears it again. Nothing happens without both a formatter and an output stream.
		/// </summary>
		protected internal void WriteFormattedOutput(RequestContext context)
		{
			if (formatter != null && responseWriter != null)
			{
				DataRecord meta = context.PeekMeta();
				meta.SetAttr("operation", this.callAttributes.GetAttr("_op", true));
				try
				{
					string header = formatter.Header(new MirorelItemView(context.PeekMeta()), null);
					if (!MirorelHelpers.IsEmpty(header))
					{
						responseWriter.WriteBytes(StringUtilities.ToBytes(header));
					}
					return;
				}
				catch (System.IO.IOException ex)
				{
					throw new MirorelException(ToText(), "Could not write the formatted output as MIRORELTemplate response. The write failed becasue of the following error. " + MailException.GetMessage(ex));
				}
				finally
				{
					meta.SetAttrValues("operation", (ObjectList3)null);
				}
			}
		}
		/// <summary>
		/// Writes the formatter footer after the operation has finished; an IO failure becomes a
		/// MirorelException.
		/// </summary>
		protected internal void WriteFormattedTemplate()
		{
			if (formatter != null && responseWriter != null)
			{
				try
				{
					string footer = formatter.Footer();
					if (!MirorelHelpers.IsEmpty(footer))
					{
						responseWriter.WriteBytes(StringUtilities.ToBytes(footer));
					}
				}
				catch (System.IO.IOException)
				{
					throw new MirorelException(ToText(), "Unable to write feed formatter output to template stream.");
				}
			}
		}
		/// <summary>
		/// Entry point when the script runs this element: it notifies the observer, reports the
		/// element's line, then hands over to RunOperation.
		/// </summary>
		public void Append(RequestContext context)
		{
			context.NotifyObserver();
			context.SetStatusCode(version);
			CallOperation.RunOperation(this, context);
		}
		/// <summary>
		/// The order matters. Initialize must run before the header and the operation, because it
		/// pushes the scopes and sets the flags the finally block relies on to pop exactly what was
		/// pushed. Operation errors go to HandleError, other exceptions are wrapped with the op
		/// name, and a pending exception is rethrown only after all cleanup.
		/// </summary>
		public static void RunOperation(CallOperation operation, RequestContext context)
		{
			try
			{
				operation.Initialize(context);
				operation.WriteFormattedOutput(context);
				try
				{
					// A return attribute replaces the normal call: items come from RunIterations
					// instead of the resolved operation, and Prepare is not run.
					if (operation.returnValue != null)
					{
						operation.RunIterations(context);
					}
					else
					{
						if (operation.isPaged)
						{
							operation.Prepare(context);
						}
						if (!operation.skipOperation)
						{
							operation.currentOperation.SetActive(context, false);
						}
					}
				}
				catch (BreakMisuseException)
				{
				}
				catch (MirorelException ex)
				{
					if (!(ex is BreakMisuseException))
					{
						operation.HandleError(ex, context);
					}
				}
				catch (System.Exception ex)
				{
					// Example: op "orders" gives the message "Operation orders failed with the
					// error: …"; without an op name the text reads "Operation failed with the
					// error: …".
					string opName = operation.callAttributes.GetAttr("_op", true);
					if (opName == null)
					{
						opName = "";
					}
					else
					{
						opName += " ";
					}
					throw new ScriptException(operation.ToText(), "Operation " + opName + "failed with the error: " + MailException.GetMessage(ex), operation.contextNode);
				}
				operation.WriteFormattedTemplate();
				try
				{
					if (operation.pendingException == null)
					{
						// last runs only when at least one item reached Handle, and else only when
						// none did; both are skipped once an error is pending.
						if (operation.hasEmitted)
						{
							operation.RunLast(context);
						}
						if (!operation.hasEmitted)
						{
							operation.RunElse(context);
						}
					}
				}
				catch (MirorelException ex)
				{
					operation.HandleError(ex, context);
				}
				// Same condition as in SaveFeed; the feed is stored only when the run ended
				// without a pending error.
				if (operation.feedName != null || operation.isPaged && !operation.skipOperation)
				{
					if (operation.pendingException == null)
					{
						operation.StoreFeedRecord(context);
					}
				}
				// Records the cache key under the saveTarget name and marks the feed as saved. It
				// then passes resultContext through Handle, where isSavedFeed now bypasses the
				// saving branch, so resultContext is counted and rendered.
				if (operation.saveTarget != null)
				{
					operation.callAttributes.WriteAttr(operation.saveTarget, operation.cacheKey);
					operation.isSavedFeed = true;
					operation.Handle(context, operation.resultContext);
				}
			}
			finally
			{
				// Cleanup mirrors Initialize. Each pop is guarded by the flag set when its push
				// happened, and the temporary output and meta names are removed. The responseState
				// Timezone value saved in Initialize is restored, and the request options are
				// removed.
				if (operation.ownsScope)
				{
					context.PopCallback();
				}
				if (operation.pushedItemScope)
				{
					context.PopInput();
				}
				if (operation.hasTextScope)
				{
					context.PopOutput();
				}
				if (operation.outputName != null)
				{
					context.GetItems().Remove(operation.outputName);
				}
				if (operation.metaName != null)
				{
					context.GetItems().Remove(operation.metaName);
				}
				if (operation.pushedMetaScope)
				{
					context.PopMeta();
				}
				context.responseState.Timezone = operation.savedAuthToken;
				if (operation.requestOptions.Source != null)
				{
					context.RemoveHeader(operation.requestOptions);
				}
				// During the run, the output and meta names pointed at resultContext and
				// metaReference; here the records found under those names before the run are put
				// back.
				if (operation.outputParam != null && operation.outputReference != null)
				{
					string outputItem = MirorelHelpers.NormalizeItemName(operation.outputParam.Evaluate(context));
					context.GetItems().Put(outputItem, operation.outputReference);
				}
				if (operation.metaParam != null && operation.metaOutputReference != null)
				{
					string metaItem = MirorelHelpers.NormalizeItemName(operation.metaParam.Evaluate(context));
					context.GetItems().Put(metaItem, operation.metaOutputReference);
				}
				// Rethrowing last lets all of the cleanup above complete before an unhandled error
				// propagates.
				if (operation.pendingException != null)
				{
					throw operation.pendingException;
				}
			}
		}
		/// <summary>
		/// first, last and else each prefer the delegate given to the second constructor and fall
		/// back to the block collected by WriteExpression; with neither, nothing runs.
		/// </summary>
		protected internal void RunFirst(RequestContext context)
		{
			if (firstAction != null)
			{
				firstAction(context);
			}
			else
			{
				if (firstNode != null)
				{
					firstNode.Append(context);
				}
			}
		}
		protected internal void RunLast(RequestContext context)
		{
			if (lastAction != null)
			{
				lastAction(context);
			}
			else
			{
				if (lastNode != null)
				{
					lastNode.Append(context);
				}
			}
		}
		protected internal void RunElse(RequestContext context)
		{
			if (elseAction != null)
			{
				elseAction(context);
			}
			else
			{
				if (elseNode != null)
				{
					elseNode.Append(context);
				}
			}
		}
		/// <summary>
		/// With no delegate, runs the ScriptBuilder of each remaining child element and skips
		/// children without one. First, last, else, catch and finally children were detached by
		/// WriteExpression, so they never run here as body.
		/// </summary>
		protected internal void RunChildren(RequestContext context)
		{
			if (childrenAction != null)
			{
				childrenAction(context);
			}
			else
			{
				if (contextNode != null)
				{
					IReadable children = contextNode.GetChildren().Iterator();
					while (children.HasValue())
					{
						IScriptBuilder child = (IScriptBuilder)((ElementNode)children.GetValueObject()).ScriptBuilder;
						if (child != null)
						{
							child.Append(context);
						}
					}
				}
				// In debug mode, the current output record is handed to HandleRoot after the
				// children have run.
				if (this.debug)
				{
					context.HandleRoot(context.PeekOutput());
				}
			}
		}
		/// <summary>
		/// Receives each produced item. itemCount and hasEmitted change before any filter, so null
		/// items and items outside the page still count, and still make last run instead of else.
		/// Example: page 2 with 10 per page renders only counts 11 through 20.
		/// </summary>
		public void Handle(RequestContext context, DataRecord item)
		{
			itemCount++;
			hasEmitted = true;
			if (isPaged)
			{
				if (itemCount <= (pageNumber - 1) * itemsPerPage || itemCount > pageNumber * itemsPerPage)
				{
					return;
				}
			}
			// A null item is counted but produces no output.
			if (item == null)
			{
				return;
			}
			// While a save target is set and the feed is not yet saved, items are only stored, not
			// rendered.
			if (saveTarget != null && !isSavedFeed)
			{
				SaveFeed(context);
				return;
			}
			RenderItem(context, item);
		}
		/// <summary>
		/// Runs the body for one item. The item becomes both the current input and the current
		/// output, so the children read and write it directly.
		/// </summary>
		protected internal void RenderItem(RequestContext context, DataRecord item)
		{
			// _index exposes the one-based item count as text.
			this.callAttributes.WriteAttr("_index", string.Concat(itemCount));
			try
			{
				string separator = ",";
				if (separatorParam != null)
				{
					separator = separatorParam.Evaluate(context);
				}
				context.PushInput(item);
				context.PushOutput(item);
				// The first rendered item runs the first block and gets an empty separator; later
				// items get "," or the evaluated separator. This lets script put the separator
				// before every item after the first.
				if (!firstItemDone)
				{
					RunFirst(context);
					separator = "";
				}
				firstItemDone = true;
				this.callAttributes.SetAttr("_separator", separator);
				RunChildren(context);
				if (formatter != null && responseWriter != null)
				{
					WriteFormattedFeed(item);
				}
				// Each rendered item is also copied into savedFeeds when feed saving is active.
				SaveFeed(context);
				return;
			}
			catch (BreakException)
			{
				return;
			}
			catch (MirorelException ex)
			{
				HandleError(ex, context);
				return;
			}
			finally
			{
				try
				{
					if (finallyNode != null)
					{
						finallyNode.Append(context);
					}
				}
				finally
				{
					// This inner finally runs even if the finally block throws. It clears the
					// item's values and pops the two scopes pushed by PushInput/PushOutput above, keeping the
					// scope stack balanced per item.
					item.ClearAttr("*");
					context.PopInput();
					context.PopOutput();
					if (pendingException != null)
					{
						MirorelException pending = pendingException;
						pendingException = null;
						throw pending;
					}
				}
			}
		}
		/// <summary>
		/// Formats one item as table output and writes it as bytes to the response stream; an empty
		/// result writes nothing.
		/// </summary>
		protected internal void WriteFormattedFeed(DataRecord item)
		{
			if (formatter != null && responseWriter != null)
			{
				try
				{
					string table = formatter.FormatTable(new MirorelItemView(DataRecord.Copy(item, false)));
					if (!MirorelHelpers.IsEmpty(table))
					{
						responseWriter.WriteBytes(StringUtilities.ToBytes(table));
					}
				}
				catch (System.IO.IOException ex)
				{
					throw new MirorelException(ToText(), "Could not write the formatted output as MIRORELTemplate response. The write failed becasue of the following error. " + MailException.GetMessage(ex));
				}
			}
		}
		/// <summary>
		/// Without an error delegate, the collected catch blocks are tried in declaration order,
		/// each given the error, and the loop stops at the first that reports a catch. An exception
		/// thrown by a handler is stored as pending. When no handler reports a catch,
		/// pendingException is set to the original error, replacing any stored handler exception.
		/// This path returns true.
		/// </summary>
		protected internal bool HandleError(MirorelException error, RequestContext context)
		{
			if (errorAction != null)
			{
				return errorAction(error, context);
			}
			bool caught = false;
			try
			{
				for (int index = 0; index < processErrorHandlers.Size(); index++)
				{
					CatchBlock handler = (CatchBlock)processErrorHandlers.Get(index);
					handler.SetPendingException(error);
					handler.Append(context);
					if (caught = handler.HasCaughtException())
					{
						break;
					}
				}
			}
			catch (MirorelException ex)
			{
				pendingException = ex;
			}
			if (!caught)
			{
				pendingException = error;
			}
			return true;
		}
		/// <summary>
		/// Per-run setup, called first by RunOperation. The flags are reset at the start, so if
		/// setup throws before a push, RunOperation's finally pops nothing that was not pushed.
		/// </summary>
		protected internal void Initialize(RequestContext context)
		{
			firstItemDone = false;
			hasEmitted = false;
			pendingException = null;
			itemCount = 0;
			hasTextScope = false;
			pushedItemScope = false;
			pushedMetaScope = false;
			ownsScope = false;
			// The op text is evaluated and resolved against the working directory; a load failure
			// becomes a ScriptException naming the op.
			string op = opParam.Evaluate(context);
			try
			{
				this.callAttributes.SetAttr("_op", op);
				currentOperation = MirorelHelpers.ResolveSource(context, workingDirectory, op);
			}
			catch (MirorelException ex)
			{
				throw new ScriptException(ToText(), "Unable to load the operation " + op + "." + ex.GetMessage(), contextNode);
			}
			// A save target without a feed name uses the feed name "feed".
			if (saveTarget != null && feedName == null)
			{
				feedName = "feed";
			}
			requestOptions.Source = opParam.Evaluate(context);
			// The current responseState Timezone value is kept so RunOperation can restore it
			// after authtoken replaces it below.
			savedAuthToken = context.responseState.Timezone;
			if (userParam != null)
			{
				requestOptions.Filter = userParam.Evaluate(context);
			}
			if (passwordParam != null)
			{
				requestOptions.Description = passwordParam.Evaluate(context);
			}
			if (authTokenParam != null)
			{
				requestOptions.Format = authTokenParam.Evaluate(context);
				context.responseState.Timezone = requestOptions.Format;
			}
			if (httpMethodParam != null)
			{
				requestOptions.Category = httpMethodParam.Evaluate(context);
			}
			// Evaluated auth types map to Limit 0 for basic and 1 for digest, and anything else
			// throws. Proxy auth uses Offset with the same mapping. The proxy SSL type maps the
			// auto, always, never and tunnel prefixes to PageNumber 0 through 3.
			if (authTypeParam != null)
			{
				string authType = authTypeParam.Evaluate(context);
				if (StringHelper.EqualsIgnoreCase(authType, "basic"))
				{
					requestOptions.Limit = 0;
				}
				else
				{
					if (StringHelper.EqualsIgnoreCase(authType, "digest"))
					{
						requestOptions.Limit = 1;
					}
					else
					{
						throw new ScriptException("http:auth", "Only 'basic' and 'digest' authentication schemes are supported in this version.", contextNode);
					}
				}
			}
			if (httpHeadersParam != null)
			{
				requestOptions.Title = httpHeadersParam.Evaluate(context);
			}
			if (proxyHostParam != null)
			{
				requestOptions.Mode = proxyHostParam.Evaluate(context);
			}
			if (proxyPortParam != null)
			{
				requestOptions.Depth = MirorelHelpers.ParseIntOrZero(proxyPortParam.Evaluate(context));
			}
			if (proxyUserParam != null)
			{
				requestOptions.SortKey = proxyUserParam.Evaluate(context);
			}
			if (proxyPasswordParam != null)
			{
				requestOptions.BasePath = proxyPasswordParam.Evaluate(context);
			}
			if (proxyAuthTypeParam != null)
			{
				string proxyAuthType = proxyAuthTypeParam.Evaluate(context);
				if (StringHelper.EqualsIgnoreCase(proxyAuthType, "basic"))
				{
					requestOptions.Offset = 0;
				}
				else
				{
					if (StringHelper.EqualsIgnoreCase(proxyAuthType, "digest"))
					{
						requestOptions.Offset = 1;
					}
					else
					{
						throw new ScriptException("proxy:auth", "Only 'basic' and 'digest' authentication schemes are supported in this version.", contextNode);
					}
				}
			}
			if (proxySslTypeParam != null)
			{
				string sslType = proxySslTypeParam.Evaluate(context).ToLower();
				if (sslType.StartsWith("auto"))
				{
					requestOptions.PageNumber = 0;
				}
				else if (sslType.StartsWith("always"))
				{
					requestOptions.PageNumber = 1;
				}
				else if (sslType.StartsWith("never"))
				{
					requestOptions.PageNumber = 2;
				}
				else if (sslType.StartsWith("tunnel"))
				{
					requestOptions.PageNumber = 3;
				}
				else
				{
					throw new ScriptException("proxy:ssl", "Only 'automatic', 'always', 'never' and 'tunnel' proxy types are supported in this version.", contextNode);
				}
			}
			// RowCount starts from the response state's Retries and is overwritten when
			// sslEnabledProtocols is given.
			if (context.responseState != null)
			{
				requestOptions.RowCount = context.responseState.Retries;
			}
			if (sslProtocolsParam != null)
			{
				requestOptions.RowCount = MirorelHelpers.ParseSslProtocols(sslProtocolsParam.Evaluate(context));
			}
			// The request options are added to the context here and removed in RunOperation's
			// finally when Source is set.
			context.AddHeader(requestOptions);
			// Example: page "3" with pagesize "25" gives pageNumber 3 and 25 items per page;
			// without pagesize it is 10 per page. A non-integer page leaves paging off unless
			// pagesize is set. isPaged is set for any integer page, including zero or negative
			// ones.
			if (pageParam != null)
			{
				string page = pageParam.Evaluate(context);
				if (MirorelHelpers.IsInteger(page))
				{
					pageNumber = MirorelHelpers.ParseIntOrZero(page);
					if (pageNumber > 0)
					{
						itemsPerPage = 10;
						if (pageSizeParam != null)
						{
							int size = MirorelHelpers.ParseIntOrZero(pageSizeParam.Evaluate(context));
							if (size > 0)
							{
								itemsPerPage = size;
							}
						}
					}
					isPaged = true;
				}
			}
			// pagesize alone turns paging on. page defaults to "1", a non-integer page becomes 1,
			// and a size of zero or less falls back to 10. Example: pagesize "5" with no page
			// renders items 1 through 5.
			if (pageSizeParam != null)
			{
				string pageText = pageParam != null ? pageParam.Evaluate(context) : "1";
				if (MirorelHelpers.IsInteger(pageText))
				{
					pageNumber = MirorelHelpers.ParseIntOrZero(pageText);
				}
				else
				{
					pageNumber = 1;
				}
				int pageSize = MirorelHelpers.ParseIntOrZero(pageSizeParam.Evaluate(context));
				if (pageSize > 0)
				{
					itemsPerPage = pageSize;
				}
				else
				{
					itemsPerPage = 10;
				}
				isPaged = true;
			}
			if (formatParam != null)
			{
				formatter = context.GetFeedFormatter(formatParam.Evaluate(context));
			}
			// Pushing this object as the callback is paired with ownsScope, which RunOperation's
			// finally uses to pop it.
			context.PushCallback(this);
			ownsScope = true;
			responseWriter = context.GetOutputStream();
			// UniqueName derives a fresh name from "_out". resultContext is the record created
			// under that name to collect results, and it is linked to callAttributes below.
			outputName = context.UniqueName(outKey);
			resultContext = context.EnsureItem(outputName);
			// ignoreprefix is a comma-separated list, handed to resultContext only when it yields
			// at least one token.
			if (ignorePrefix != null)
			{
				ObjectList3 prefixes = MirorelHelpers.SplitTokens(ignorePrefix, ",");
				if (prefixes.Size() > 0)
				{
					resultContext.SetPrefixes(prefixes);
				}
			}
			resultContext.ClearLinks();
			resultContext.LinkTo(this.callAttributes);
			metaName = context.UniqueName(metaKey);
			metaReference = context.EnsureItem(metaName);
			// The in list is lower-cased and split. Items are merged into one input record from
			// the last name to the first, so an earlier name's attributes are set after a later
			// name's under the same key. A missing item throws, quoting the whole in value.
			if (inputParam != null)
			{
				ObjectList3 inputs = MirorelHelpers.SplitTokens(inputParam.Evaluate(context).ToLower(), null);
				inputReference = new DataRecord(ToText() + " input_reference");
				for (int index = inputs.Size() - 1; index >= 0; index--)
				{
					DataRecord source = context.LookupItem((string)inputs.Get(index));
					if (source == null)
					{
						throw new ScriptException(ToText(), "Item " + inputParam.Evaluate(context) + " used as an input item does not exist.", contextNode);
					}
					ObjectList3 keys = source.ListAttrs("*", true);
					for (int keyIndex = 0; keyIndex < keys.Size(); keyIndex++)
					{
						string key = (string)keys.Get(keyIndex);
						ObjectList3 values = source.GetAttrValues(key, true);
						inputReference.SetAttrValues(key, values);
					}
				}
			}
			// The output name temporarily points at resultContext, which is linked to the record
			// already under that name; RunOperation's finally restores that record. The meta item
			// below is handled the same way.
			if (outputParam != null)
			{
				string outputItem = MirorelHelpers.NormalizeItemName(outputParam.Evaluate(context));
				outputReference = context.EnsureItem(outputItem);
				resultContext.LinkTo(outputReference);
				context.GetItems().Put(outputItem, resultContext);
			}
			if (metaParam != null)
			{
				string metaItem = MirorelHelpers.NormalizeItemName(metaParam.Evaluate(context));
				metaOutputReference = context.EnsureItem(metaItem);
				metaReference.LinkTo(metaOutputReference);
				context.GetItems().Put(metaItem, metaReference);
			}
			// savedFeeds is created fresh for each run that saves or pages.
			if (feedName != null || isPaged)
			{
				savedFeeds = new ObjectList3();
				// Cache key example: feed "feed", op "a.mirorel", query "x=1" gives "feed/a.mirorel?x=1".
				// If the op already has a "?", the query is joined with "&". The whole key is then
				// URL-encoded under the in-memory cache scheme.
				cacheKey = feedName + "/" + opParam.Evaluate(context);
				string query = MirorelHelpers.SerializeQueryString(context.PeekInput());
				if (!query.Equals(""))
				{
					int queryIndex = cacheKey.IndexOf('?');
					cacheKey = cacheKey + (queryIndex == -1 ? "?" : "&") + query;
				}
				cacheKey = "rsbcache://local/mem/" + MirorelHelpers.EncodeUrlSafeText(cacheKey);
			}
			// Each push sets its flag, so cleanup stays balanced even when a later step fails.
			if (inputReference != null)
			{
				context.PushInput(inputReference);
				pushedItemScope = true;
			}
			if (resultContext != null)
			{
				context.PushOutput(resultContext);
				hasTextScope = true;
			}
			if (metaReference != null)
			{
				context.PushMeta(metaReference);
				pushedMetaScope = true;
			}
			// resultContext is also linked to whatever input is on top after the pushes, which is
			// inputReference when in was given.
			resultContext.LinkTo(context.PeekInput());
		}
		/// <summary>
		/// Does no work; RunOperation calls it for paged runs.
		/// </summary>
		protected internal void Prepare(RequestContext context)
		{
		}
		/// <summary>
		/// Alternative item source for the return attribute. A FeedTransform reads the source file
		/// and runs against the evaluated op, with the resolved return path as feed URL. Its items
		/// are replayed one by one through resultContext, starting at index 1, so item 0 is not
		/// replayed; clearing resultContext after each item keeps values from carrying over.
		/// </summary>
		protected internal void RunIterations(RequestContext context)
		{
			FeedTransform transform = new FeedTransform(MirorelHelpers.TryReadFile(sourceFile), opParam.Evaluate(context));
			transform.activeMode = FeedTransform.ModeDedupe;
			transform.operationMode = FeedTransform.ModeSingle;
			transform.FeedUrl = MirorelHelpers.ResolveFilePath(context, returnValue.Evaluate(context));
			transform.skipScope = true;
			transform.Execute(context);
			for (int index = 1; index < transform.GetCount(); index++)
			{
				resultContext.CopyFrom(transform.GetItemAt(index), false);
				context.HandleCurrent(resultContext);
				resultContext.ClearAttr("*");
			}
		}
		/// <summary>
		/// Called for child elements. Catch, else, first, last and finally children are detached
		/// from the call element and kept in their own fields, so RunChildren does not run them as
		/// plain body. Catch blocks accumulate in order, a later else, first or last replaces an
		/// earlier one, and a second finally throws.
		/// </summary>
		public void WriteExpression(ElementNode node)
		{
			if (node.ScriptBuilder is CatchBlock)
			{
				contextNode.RemoveChild(node);
				processErrorHandlers.Append(node.ScriptBuilder);
			}
			else
			{
				if (node.ScriptBuilder is ElseBlock)
				{
					contextNode.RemoveChild(node);
					elseNode = (ElseBlock)node.ScriptBuilder;
				}
				else
				{
					if (node.ScriptBuilder is FirstBlock)
					{
						contextNode.RemoveChild(node);
						firstNode = (FirstBlock)node.ScriptBuilder;
					}
					else
					{
						if (node.ScriptBuilder is LastOperation)
						{
							contextNode.RemoveChild(node);
							lastNode = (LastOperation)node.ScriptBuilder;
						}
						else
						{
							if (node.ScriptBuilder is FinallyBlock)
							{
								if (finallyNode == null)
								{
									finallyNode = (FinallyBlock)node.ScriptBuilder;
								}
								else
								{
									throw new ScriptException(KeywordMatcher.Qualify(ToText(), "script"), KeywordMatcher.Qualify(ToText(), "finally") + " can not be repeated within a " + KeywordMatcher.Qualify(ToText(), "script") + " section.", contextNode);
								}
								// Removal comes after the duplicate check, so on that error the
								// node stays attached.
								contextNode.RemoveChild(node);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Appends the cache key under the feed name's scheme in the _feeds item and stores the
		/// savedFeeds list in context.Values under that key.
		/// </summary>
		protected internal void StoreFeedRecord(RequestContext context)
		{
			if (feedName != null)
			{
				ConnectionOptions options = MirorelHelpers.ParseMirorelName(feedName);
				context.EnsureItem("_feeds").AppendAttr(options.Scheme, cacheKey);
				context.Values.Put(cacheKey, savedFeeds);
			}
		}
		public string ToText()
		{
			return keywordName;
		}
		/// <summary>
		/// Builds the call from plain strings and delegates, without an element, so no attribute
		/// checks run and each FormatString gets a null context; null arguments leave parameters
		/// unset. Its parameter order matches the arguments AppendDefault writes, followed by
		/// delegates for first, children, last, else and error handling.
		/// </summary>
		public CallOperation(string name, string op, string input, string output, string meta, string returnItem, string format, string feed, string page, string ignorePrefixValue, string user, string authToken, string httpMethod, string password, string separator, string httpHeaders, string authType, string pageSize, string workingDir, string fileName, string proxyHost, string proxyPort, string proxyUser, string proxyPassword, string proxyAuthType, string proxySslType, bool debugMode, string sslProtocols, RecordAction first, RecordAction children, RecordAction last, RecordAction otherwise, RowFilterHandler onError)
		{
			keywordName = name;
			firstAction = first;
			childrenAction = children;
			lastAction = last;
			elseAction = otherwise;
			errorAction = onError;
			hasEmitted = false;
			processErrorHandlers = new ObjectList3();
			// contextNode is null here, so the default meta name is built without an element.
			metaParam = new FormatString("_meta", contextNode);
			workingDirectory = workingDir;
			sourceFile = fileName;
			feedName = feed;
			debug = debugMode;
			if (op != null)
			{
				opParam = new FormatString(op, null);
			}
			if (input != null)
			{
				inputParam = new FormatString(input, null);
			}
			if (output != null)
			{
				outputParam = new FormatString(output, null);
			}
			if (meta != null)
			{
				metaParam = new FormatString(meta, null);
			}
			if (returnItem != null)
			{
				returnValue = new FormatString(returnItem, null);
			}
			if (format != null)
			{
				formatParam = new FormatString(format, null);
			}
			if (page != null)
			{
				pageParam = new FormatString(page, null);
			}
			if (ignorePrefixValue != null)
			{
				ignorePrefix = ignorePrefixValue;
			}
			if (user != null)
			{
				userParam = new FormatString(user, null);
			}
			if (authToken != null)
			{
				authTokenParam = new FormatString(authToken, null);
			}
			if (httpMethod != null)
			{
				httpMethodParam = new FormatString(httpMethod, null);
			}
			if (password != null)
			{
				passwordParam = new FormatString(password, null);
			}
			if (separator != null)
			{
				separatorParam = new FormatString(separator, null);
			}
			if (httpHeaders != null)
			{
				httpHeadersParam = new FormatString(httpHeaders, null);
			}
			if (pageSize != null)
			{
				pageSizeParam = new FormatString(pageSize, null);
			}
			if (authType != null)
			{
				authTypeParam = new FormatString(authType, null);
			}
			if (proxyHost != null)
			{
				proxyHostParam = new FormatString(proxyHost, null);
			}
			if (proxyPort != null)
			{
				proxyPortParam = new FormatString(proxyPort, null);
			}
			if (proxyUser != null)
			{
				proxyUserParam = new FormatString(proxyUser, null);
			}
			if (proxyPassword != null)
			{
				proxyPasswordParam = new FormatString(proxyPassword, null);
			}
			if (proxyAuthType != null)
			{
				proxyAuthTypeParam = new FormatString(proxyAuthType, null);
			}
			if (proxySslType != null)
			{
				proxySslTypeParam = new FormatString(proxySslType, null);
			}
			if (sslProtocols != null)
			{
				sslProtocolsParam = new FormatString(sslProtocols, null);
			}
		}
		/// <summary>
		/// Dispatches code generation by builder type; any other builder is reported as
		/// unsupported.
		/// </summary>
		public void AppendClause(CodeBuilder writer)
		{
			if (writer is DefaultCodeBuilder)
			{
				AppendDefault((DefaultCodeBuilder)writer);
				return;
			}
			if (writer is AspxCodeBuilder)
			{
				AppendAspx((AspxCodeBuilder)writer);
				return;
			}
			if (writer is JspCodeBuilder)
			{
				AppendJsp((JspCodeBuilder)writer);
				return;
			}
			writer.ThrowUnsupported(ToText());
		}
		private void AppendDefault(DefaultCodeBuilder writer)
		{
			if (contextNode != null)
			{
				writer.CommentFormatted(contextNode).NewLine();
			}
			writer.Write("MIRORELCallKeyWord.Exec(");
			// The argument list follows the second constructor's parameters, up to sslProtocols.
			writer.WriteConstructorCall("MIRORELCallKeyWord", new object[] { ToText(), opParam, inputParam, outputParam, metaParam, returnValue, formatParam, feedName, pageParam, ignorePrefix, userParam, authTokenParam, httpMethodParam, passwordParam, separatorParam, httpHeadersParam, authTypeParam, pageSizeParam, "getWorkingDirectory()", "getFileBeingParsed()", proxyHostParam, proxyPortParam, proxyUserParam, proxyPasswordParam, proxyAuthTypeParam, proxySslTypeParam, debug, sslProtocolsParam });
			ObjectList3 children = contextNode.GetChildren();
			// When the call has a body, the last written character is removed and an anonymous
			// body is opened with execFirst, execChildren, execLast, execElse and processException
			// methods. Each missing part writes a null placeholder, so the positional arguments
			// stay aligned.
			if (firstNode != null || children.Size() > 0 || lastNode != null || elseNode != null || processErrorHandlers.Size() > 0)
			{
				writer.Truncate(1).Write("/*@*/) {/*@*/").NewLine().IndentIn();
				if (firstNode != null)
				{
					// Each generated method takes a fresh context variable that is released after
					// its body, so nested blocks use their own names.
					writer.Write("/*@*/protected void execFirst/*@*//*#, delegate#*/(MIRORELIntContext ").Write(writer.NextContextVariable()).Write(") throws MIRORELException {").NewLine().IndentIn();
					firstNode.AppendClause(writer);
					writer.IndentOut().Write("}").NewLine();
					writer.ReleaseContextVariable();
				}
				else
				{
					writer.Write("/*#, null#*/");
				}
				if (children.Size() > 0)
				{
					writer.Write("/*@*/protected void execChildren/*@*//*#, delegate#*/(MIRORELIntContext ").Write(writer.NextContextVariable()).Write(") throws MIRORELException {").NewLine().IndentIn();
					IReadable childNodes = children.Iterator();
					while (childNodes.HasValue())
					{
						IScriptBuilder child = (IScriptBuilder)((ElementNode)childNodes.GetValueObject()).ScriptBuilder;
						if (child != null)
						{
							child.AppendClause(writer);
						}
					}
					writer.IndentOut().Write("}").NewLine();
					writer.ReleaseContextVariable();
				}
				else
				{
					writer.Write("/*#, null#*/");
				}
				if (lastNode != null)
				{
					writer.Write("/*@*/protected void execLast/*@*//*#, delegate#*/(MIRORELIntContext ").Write(writer.NextContextVariable()).Write(") throws MIRORELException {").NewLine().IndentIn();
					lastNode.AppendClause(writer);
					writer.IndentOut().Write("}").NewLine();
					writer.ReleaseContextVariable();
				}
				else
				{
					writer.Write("/*#, null#*/");
				}
				if (elseNode != null)
				{
					writer.Write("/*@*/protected void execElse/*@*//*#, delegate#*/(MIRORELIntContext ").Write(writer.NextContextVariable()).Write(") throws MIRORELException {").NewLine().IndentIn();
					elseNode.AppendClause(writer);
					writer.IndentOut().Write("}").NewLine();
					writer.ReleaseContextVariable();
				}
				else
				{
					writer.Write("/*#, null#*/");
				}
				if (processErrorHandlers.Size() > 0)
				{
					// The generated error method starts with caughtEx false and runs each catch
					// block's generated code. It rethrows exr when nothing caught it and otherwise
					// returns true, matching HandleError.
					writer.Write("/*@*/protected boolean processException/*@*//*#, delegate#*/(MIRORELException " + writer.NewVariableName("exr") + ", MIRORELIntContext ").Write(writer.NextContextVariable()).Write(") throws MIRORELException {").NewLine().IndentIn();
					writer.Write("boolean ").Write(writer.NewVariableName("caughtEx")).Write(" = false").EndStatement();
					writer.Write("/*##if !OFFICE365#*/").NewLine();
					for (int index = 0; index < processErrorHandlers.Size(); index++)
					{
						((CatchBlock)processErrorHandlers.Get(index)).AppendClause(writer);
					}
					writer.Write("/*##endif#*/").NewLine();
					writer.Write("if(!").Write(writer.ResolveVariable("caughtEx")).Write(") throw ").Write(writer.ResolveVariable("exr")).EndStatement();
					writer.Write("return true").EndStatement();
					writer.IndentOut().Write("}").NewLine().NewLine();
					writer.ReleaseVariable("caughtEx");
					writer.ReleaseVariable("exr");
					writer.ReleaseContextVariable();
				}
				else
				{
					writer.Write("/*#, null#*/");
				}
				writer.IndentOut().Write("/*@*/}/*@*//*#)#*/");
			}
			else
			{
				// With no body, five null placeholders stand for the first, children, last, else
				// and error methods.
				writer.Truncate(1).Write("/*#, null, null, null, null, null#*/)");
			}
			// The current context variable is the final argument to Exec.
			writer.Write(", ").Write(writer.CurrentContextVariable()).Write(")").EndStatement();
		}
		/// <summary>
		/// A literal op is written as a quoted string, while an op with formatters is evaluated at
		/// run time through the context's Eval. debug is lower-cased, so True becomes true.
		/// Example: op "a" with debug off writes &lt;context&gt;.Call("a", false).
		/// </summary>
		private void AppendAspx(AspxCodeBuilder writer)
		{
			if (!opParam.HasFormatters())
			{
				writer.Write(writer.CurrentContextVariable()).Write(".Call(\"").Write(opParam.Evaluate(null)).Write(("\", " + debug.ToString()).ToLower()).Write(")").EndStatement();
				return;
			}
			writer.Write(writer.CurrentContextVariable()).Write(".Call(").Write(writer.CurrentContextVariable()).Write(".Eval(").Write(opParam.ToString()).Write(("), " + debug.ToString()).ToLower()).Write(")").EndStatement();
		}
		/// <summary>
		/// Same as the ASPX form, using the lower-case call and eval names.
		/// </summary>
		private void AppendJsp(JspCodeBuilder writer)
		{
			if (!opParam.HasFormatters())
			{
				writer.Write(writer.CurrentContextVariable()).Write(".call(\"").Write(opParam.Evaluate(null)).Write(("\", " + debug.ToString()).ToLower()).Write(")").EndStatement();
				return;
			}
			writer.Write(writer.CurrentContextVariable()).Write(".call(").Write(writer.CurrentContextVariable()).Write(".eval(").Write(opParam.ToString()).Write(("), " + debug.ToString()).ToLower()).Write(")").EndStatement();
		}
		/// <summary>
		/// Keyword descriptor shared by both constructors; GetNodeName resolves the element's tag
		/// through it, and it accepts the plain, "mirorel:" and "api:" prefixed forms.
		/// </summary>
		internal static KeywordMatcher CallDescriptor = new KeywordMatcher("call", "mirorel:call", "api:call", new string[] {  });
	}
}
