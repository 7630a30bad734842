/*
 * Runs an element's children once per value of an enumeration, exposing each value through one
 * shared enumeration record. The values come from an item's attributes, a namespace, a delimited
 * list or a range. EnumerateItems picks the source record, links the enumeration record to it,
 * pushes that record as scope and current item, and dispatches to the attribute, list or range
 * loop. Each loop sets some of the keys _value, _index, _attr and _count and calls ExecuteItem,
 * which runs the first block before the first item and then the children. The last block runs
 * after the scopes are popped, only if an item ran. AppendDefault writes the same settings out as
 * code.
 */
using System;

namespace App.Messaging {
	internal sealed class ItemEnumerator : IScriptBuilder, IExpressionWriter {
		/// <summary>
		/// Keys written on the enumeration record for the children to read. Several places use the
		/// literal strings directly.
		/// </summary>
		private const string SuffixKey = "_suffix";
		private const string AttrKey = "_attr";
		private const string ValueKey = "_value";
		private const string EnumKey = "_enum";
		private const string IndexKey = "_index";
		private const string SuffixKeyAlias = "_suffix";
		private const string CountKey = "_count";
		private const string SeparatorKey = "_separator";
		private string keyword;
		private FormatString listSeparator;
		private FormatString attr;
		private FormatString recurse;
		private FormatString list;
		private FormatString range;
		private FormatString separator;
		/// <summary>
		/// When true, an attribute with several values gives one pass per value instead of one
		/// joined value.
		/// </summary>
		private bool expand;
		private FormatString item;
		private FormatString ns;
		private ElementNode node;
		private FirstBlock first;
		private LastOperation last;
		/// <summary>
		/// Created on the first run under a unique name and reused by later runs, which Reset it
		/// first.
		/// </summary>
		private DataRecord enumItem;
		/// <summary>
		/// Becomes true once the first item ran. It keeps the first block to a single run and
		/// allows ExecuteLast.
		/// </summary>
		private bool started;
		/// <summary>
		/// Delegates set only by the second constructor. When present, they replace the first
		/// block, the children and the last block.
		/// </summary>
		private RecordAction childrenHandler;
		private RecordAction firstHandler;
		private RecordAction lastHandler;
		internal static KeywordMatcher Meta = new KeywordMatcher("enum", "mirorel:enum", "api:enum");
		public ItemEnumerator(ElementNode element) {
			this.node = element;
			keyword = Meta.GetNodeName(element);
			// Attribute names are matched ignoring case, except sep and listseparator. Those two
			// are matched by case-sensitive prefix, so sep, separator and sepx all set the
			// separator.
			IReadable attributes = this.node.Attributes.Iterator();
			while (attributes.HasValue()) {
				AttributeNode attribute = (AttributeNode)attributes.GetValueObject();
				string name = attribute.GetName();
				string value = attribute.GetValue();
				if (StringHelper.EqualsIgnoreCase(name, "item")) {
					item = new FormatString(value, this.node);
				} else if (StringHelper.EqualsIgnoreCase(name, "attr") || StringHelper.EqualsIgnoreCase(name, "prefix")) {
					attr = new FormatString(value, this.node);
				} else if (StringHelper.EqualsIgnoreCase(name, "ns")) {
					ns = new FormatString(value, this.node);
				} else if (name.StartsWith("sep")) {
					separator = new FormatString(value, this.node);
				} else if (name.StartsWith("listseparator")) {
					listSeparator = new FormatString(value, this.node);
				} else if (StringHelper.EqualsIgnoreCase(name, "range")) {
					range = new FormatString(value, this.node);
				} else if (StringHelper.EqualsIgnoreCase(name, "list")) {
					list = new FormatString(value, this.node);
				} else if (StringHelper.EqualsIgnoreCase(name, "recurse")) {
					recurse = new FormatString(value, this.node);
				} else if (StringHelper.EqualsIgnoreCase(name, "expand")) {
					expand = StringHelper.EqualsIgnoreCase(value, "true");
				} else {
					throw new ScriptException(ToText(), "Unknown attribute " + name + ".", this.node);
				}
			}
			
			// Combination rules: ns and attr exclude each other, list allows only separators, and
			// range excludes item, attr and ns.
			if (ns != null && attr != null) {
				throw new ScriptException(ToText(), "An item can be enumerated based on a prefix OR a namespace, not both.", this.node);
			}
			
			if (list != null) {
				if (item != null || attr != null || ns != null || range != null) {
					throw new ScriptException(ToText(), "Only list and separator may be specified when enumerating through a list.", this.node);
				}
			} 
			
			if (range != null) {
				if (item != null || attr != null || ns != null) {
					throw new ScriptException(ToText(), "Item, prefix or separator should not be specified while enumerating through a range", this.node);
				}
			}
		}
		/// <summary>
		/// _separator is empty for the first item and holds the separator for the rest, so children
		/// that write it before each value produce a,b,c. The default is a comma, and listseparator
		/// takes precedence over sep. A BreakException from the first block or the children is
		/// caught here and ends only the current item's pass; the callers' loops go on.
		/// </summary>
		private static void ExecuteItem(ItemEnumerator enumerator, RequestContext context) {
			try {
				string sep = ",";
				if (enumerator.separator != null) {
					sep = enumerator.separator.Evaluate(context);
				}
				
				if (enumerator.listSeparator != null) {
					sep = enumerator.listSeparator.Evaluate(context);
				}
				
				if (!enumerator.started) {
					enumerator.ExecuteFirst(context);
					sep = "";
				}
				
				enumerator.started = true;
				enumerator.enumItem.SetValue("_separator", sep);
				enumerator.ExecuteChildren(context);
			} catch (BreakException) {
			}
		}
		/// <summary>
		/// Splits on each character of the separator (default newline), so \r\n splits on both
		/// characters, and an empty separator makes string.Split use whitespace. _count is the raw
		/// count including empty entries, and _index keeps the raw position, so a,,b with separator
		/// , gives count 3 and indices 1 and 3.
		/// </summary>
		private static void EnumerateList(ItemEnumerator enumerator, RequestContext context) {
			string listText = enumerator.list.Evaluate(context);
			string sep = "\n";
			if (enumerator.separator != null) {
				sep = enumerator.separator.Evaluate(context);
			}
			
			string[] entries = listText.Split(sep.ToCharArray());
			enumerator.enumItem.SetValue(CountKey, entries.Length + "");
			for (int u = 0; u < entries.Length; u++) {
				string entry = entries[u].Trim();
				if (!entry.Equals("")) {
					enumerator.enumItem.SetValue("_index", (u + 1) + "");
					enumerator.enumItem.SetValue(ValueKey, entry);
					ExecuteItem(enumerator, context);
				}
				
			}
		}
		/// <summary>
		/// With .. the text is split into two bounds. A single bound counts from 1 for a number or
		/// from a otherwise, so 3 gives 1,2,3 and e gives a to e. Only _value is set here.
		/// </summary>
		private static void EnumerateRange(ItemEnumerator enumerator, RequestContext context) {
			string rangeText = enumerator.range.Evaluate(context);
			int o = - 1;
			string from = null;
			string to = null;
			if ((o = rangeText.IndexOf("..")) != - 1) {
				from = StringHelper.Substring(rangeText, 0, o);
				to = StringHelper.Substring(rangeText, o + 2);
			} else {
				to = rangeText;
				if (MirorelHelpers.IsInteger(to)) {
					from = "1";
				} else {
					from = "a";
				}
				
			}
			
			if (MirorelHelpers.IsInteger(to)) {
				int step = 1;
				int start = 0;
				int end = MirorelHelpers.ParseIntOrZero(to);
				if (MirorelHelpers.IsInteger(from)) {
					start = MirorelHelpers.ParseIntOrZero(from);
				} else {
					throw new ScriptException(enumerator.ToText(), "Invalid range, e.g of valid ranges are 1..20, a..z, A..z, z..a etc :", enumerator.node);
				}
				
				if (end < start) {
					step = - 1;
				}
				
				// The loop stops one step past end, so both bounds are included, and 5..3 gives
				// 5,4,3.
				for (int ak = start; ak != end + step; ak += step) {
					enumerator.enumItem.SetValue(ValueKey, ak + "");
					ExecuteItem(enumerator, context);
				}
				
			} else if (to.Length == 1 && from.Length == 1) {
				char first = from[0];
				char last = to[0];
				int step = 1;
				if (last < first) {
					step = - 1;
				}
				
				for (int ap = first; ap != last + step; ap += step) {
					enumerator.enumItem.SetValue(ValueKey, (((char)ap)).ToString());
					ExecuteItem(enumerator, context);
				}
				
			}  else {
				throw new ScriptException(enumerator.ToText(), "Invalid range, e.g of valid ranges are 1..20, a..z, A..z, z..a etc :", enumerator.node);
			}
		}
		public void Append(RequestContext context) {
			context.NotifyObserver();
			context.SetLine(this.node.Line);
			EnumerateItems(this, context);
		}
		public static void EnumerateItems(ItemEnumerator enumerator, RequestContext context) {
			enumerator.started = false;
			string attrName = "*";
			string nsName = null;
			string enumName = null;
			DataRecord source = null;
			// The record is created once under a name from UniqueName and kept for later runs of
			// this enumerator.
			if (enumerator.enumItem == null) {
				enumName = context.UniqueName(ItemEnumerator.EnumKey);
				enumerator.enumItem = context.GetItem(enumName);
			}
			
			if (enumerator.attr != null) {
				attrName = enumerator.attr.Evaluate(context);
				int dot = attrName.IndexOf('.');
				if (enumerator.item != null && dot != - 1) {
					throw new ScriptException(enumerator.ToText(), "You can either specify an item name using the item parameter or as part of the attr parameter but not both. Item parameter specified is " + enumerator.item.Evaluate(context) + " and attr parameter specified is " + attrName + ".", enumerator.node);
				}
				
				// In the item.attr form, the part before the first dot names the source item and
				// the rest, lowercased, names the attribute. If that item is not found and no item
				// attribute is given, source stays null and the current item is used below.
				if (dot != - 1) {
					if (dot == attrName.Length - 1) {
						throw new ScriptException(enumerator.ToText(), "The attr parameter should not end in '.'", enumerator.node);
					}
					
					source = context.FindItem(StringHelper.Substring(attrName, 0, dot));
					attrName = StringHelper.Substring(attrName, dot + 1).ToLower();
				}
				
			}
			
			if (enumerator.item != null) {
				string itemName = enumerator.item.Evaluate(context);
				// The name _ stands for the current item.
				if (itemName.Equals("_")) {
					source = context.GetCurrentItem();
				} else {
					source = context.FindItem(itemName);
				}
				
				if (source == null) {
					throw new ScriptException(enumerator.ToText(), "The item " + enumerator.item.Evaluate(context) + " does not exist.", enumerator.node);
				}
			} else if (source == null) {
				source = context.GetCurrentItem();
			}
			
			if (enumerator.ns != null) {
				nsName = enumerator.ns.Evaluate(context);
			}
			
			// Reset and LinkTo tie the record to the source before it is pushed. The finally block
			// clears and resets it and pops in reverse order, whether the loops end, throw, or are
			// stopped by a BreakMisuseException, which ends the whole enumeration quietly.
			enumerator.enumItem.Reset();
			enumerator.enumItem.LinkTo(source);
			try {
				ObjectList3 names = null;
				bool recursive = true;
				context.PushScope(enumerator.enumItem);
				context.PushCurrent(enumerator.enumItem);
				if (enumerator.range != null) {
					EnumerateRange(enumerator, context);
				} else if (enumerator.list != null) {
					EnumerateList(enumerator, context);
				} else {
					// recurse stays true unless it evaluates to false, ignoring case; it only
					// affects FindNames.
					if (enumerator.recurse != null && enumerator.recurse.Evaluate(context).ToLower().Equals("false")) {
						recursive = false;
					}
					
					// A name that does not end in *, or that ends in #, is one attribute: each of
					// its values is a pass, with _attr set to name#n and _index to n. For example,
					// color with values red and blue gives color#1=red, then color#2=blue. The
					// default * goes to the name search instead.
					if (attrName.EndsWith("#") || ! attrName.EndsWith("*")) {
						if (attrName.EndsWith("#")) {
							attrName = StringHelper.Substring(attrName, 0, attrName.Length - 1);
						}
						
						ConnectionOptions parsed = MirorelHelpers.ParseMirorelNameWithCase(attrName, source.IsCaseSensitive());
						if (parsed != null) {
							ObjectList3 values = source.GetValues(parsed.Path, true);
							if (values != null) {
								for (int ao = 0; ao < values.Size(); ao++) {
									enumerator.enumItem.SetValue("_attr", attrName + "#" + (ao + 1));
									enumerator.enumItem.SetValue(ValueKey, (string)values.Get(ao));
									enumerator.enumItem.SetValue("_index", (ao + 1) + "");
									ExecuteItem(enumerator, context);
								}
								
							}
							
						}
						
					} else {
						// Otherwise the names matching the pattern, or the @-prefixed namespace,
						// are sorted and visited in that order.
						if (nsName != null) {
							names = source.FindNames("@" + nsName, recursive);
						} else {
							names = source.FindNames(attrName, recursive);
						}
						
						names.Sort();
						string valueSeparator = "\n";
						if (enumerator.separator != null) {
							valueSeparator = enumerator.separator.Evaluate(context);
						}
						
						int index = 0;
						for (int aw = 0; aw < names.Size(); aw++) {
							string name = (string)names.Get(aw);
							string joined = "";
							// Names starting with _ are skipped and do not advance _index. A name
							// whose parse or lookup yields nothing still advances it.
							if (! name.StartsWith("_")) {
								index++;
								ConnectionOptions parsedName = MirorelHelpers.ParseMirorelNameWithCase(name, source.IsCaseSensitive());
								if (parsedName != null) {
									ObjectList3 nameValues = source.GetValues(parsedName.Path, true);
									if (nameValues != null) {
										// With expand, each value of a multi-valued name is its
										// own pass sharing that name's _index. Otherwise the
										// values are joined with the separator (default newline)
										// into one _value. In both cases _count holds the number
										// of values.
										if (enumerator.expand && nameValues.Size() > 1) {
											for (int bl = 0; bl < nameValues.Size(); bl++) {
												enumerator.enumItem.SetValueStrict(CountKey, nameValues.Size() + "");
												enumerator.enumItem.SetValue("_attr", name + "#" + (bl + 1));
												enumerator.enumItem.SetValue(ValueKey, (string)nameValues.Get(bl));
												enumerator.enumItem.SetValue("_index", index + "");
												ExecuteItem(enumerator, context);
											}
											
										} else {
											for (int bn = 0; bn < nameValues.Size(); bn++) {
												if (bn != 0) {
													joined += valueSeparator;
												}
												
												joined += (string)nameValues.Get(bn);
											}
											
											enumerator.enumItem.SetValueStrict(CountKey, nameValues.Size() + "");
											enumerator.enumItem.SetValueStrict("_attr", name);
											enumerator.enumItem.SetValueStrict(ValueKey, joined);
											enumerator.enumItem.SetValueStrict("_index", index + "");
											ExecuteItem(enumerator, context);
										}
										
									}
									
								}
								
							}
							
						}
						
					}
					
				}
			} catch (BreakMisuseException) {
			} finally {
				enumerator.enumItem.ClearAttribute(null);
				enumerator.enumItem.Reset();
				context.PopCurrent();
				context.PopScope();
			}
			// The last block runs outside the pushed scope and only after at least one item ran,
			// matching the first block.
			if (enumerator.started) {
				enumerator.ExecuteLast(context);
			}
			
		}
		/// <summary>
		/// A children delegate takes precedence. Otherwise each child element with a handler runs
		/// in order; node is null for the delegate-based constructor, which is why it is checked.
		/// </summary>
		protected internal void ExecuteChildren(RequestContext context) {
			if (childrenHandler != null) {
				childrenHandler.Invoke(context);
				return;
			}
			
			if (this.node == null) {
				return;
			}
			
			IReadable children = this.node.GetChildren().Iterator();
			while (children.HasValue()) {
				IScriptBuilder builder = (IScriptBuilder)((ElementNode)children.GetValueObject()).Handler;
				if (builder != null) {
					builder.Append(context);
				}
				
			}
		}
		/// <summary>
		/// A delegate takes precedence here as well, otherwise the FirstBlock detached by
		/// WriteExpression runs. ExecuteLast follows the same order for the last block.
		/// </summary>
		protected internal void ExecuteFirst(RequestContext context) {
			if (firstHandler != null) {
				firstHandler.Invoke(context);
				return;
			}
			
			if (this.first != null) {
				this.first.Append(context);
			}
			
		}
		protected internal void ExecuteLast(RequestContext context) {
			if (this.lastHandler != null) {
				this.lastHandler.Invoke(context);
				return;
			}
			
			if (last != null) {
				last.Append(context);
			}
			
		}
		/// <summary>
		/// Detaches FirstBlock and LastOperation children from the element and keeps them, so they
		/// run only through ExecuteFirst and ExecuteLast and not as ordinary children. A later
		/// block of the same kind replaces an earlier one.
		/// </summary>
		public void WriteExpression(ElementNode element) {
			if (element.Handler is FirstBlock) {
				this.node.RemoveChild(element);
				this.first = (FirstBlock)element.Handler;
				return;
			}
			
			if (element.Handler is LastOperation) {
				this.node.RemoveChild(element);
				last = (LastOperation)element.Handler;
			}
			
		}
		public string ToText() {
			return keyword;
		}
		/// <summary>
		/// Builds an enumerator from plain strings and delegates, with no element. Templates get a
		/// null element, and the combination checks of the element constructor are not applied.
		/// </summary>
		public ItemEnumerator(string keyword, string item, string attr, string ns, string separator, string listSeparator, string range, string list, string recurse, bool expand, RecordAction firstHandler, RecordAction childrenHandler, RecordAction lastHandler) {
			this.keyword = keyword;
			this.firstHandler = firstHandler;
			this.childrenHandler = childrenHandler;
			this.lastHandler = lastHandler;
			if (item != null) {
				this.item = new FormatString(item, null);
			}
			
			if (attr != null) {
				this.attr = new FormatString(attr, null);
			}
			
			if (ns != null) {
				this.ns = new FormatString(ns, null);
			}
			
			if (separator != null) {
				this.separator = new FormatString(separator, null);
			}
			
			if (listSeparator != null) {
				this.listSeparator = new FormatString(listSeparator, null);
			}
			
			if (range != null) {
				this.range = new FormatString(range, null);
			}
			
			if (list != null) {
				this.list = new FormatString(list, null);
			}
			
			if (recurse != null) {
				this.recurse = new FormatString(recurse, null);
			}
			
			this.expand = expand;
		}
		/// <summary>
		/// Only DefaultCodeBuilder output is handled. Any other builder is asked to report the
		/// keyword as unsupported.
		/// </summary>
		public void AppendClause(CodeBuilder builder) {
			if (builder is DefaultCodeBuilder) {
				this.AppendDefault((DefaultCodeBuilder)builder);
				return;
			}
			
			builder.ThrowUnsupported(ToText());
		}
		/// <summary>
		/// Writes a call to MIRORELEnumKeyWord.Exec holding a constructor call with the same
		/// settings, followed by the current context variable. When a first block, children or a
		/// last block exist, Truncate(1) is applied and a body with one method per block follows.
		/// Each method gets its own context variable from NextContextVariable, released after its
		/// body.
		/// </summary>
		private void AppendDefault(DefaultCodeBuilder builder) {
			if (this.node != null) {
				builder.CommentFormatted(this.node).NewLine();
			}
			
			builder.Write("MIRORELEnumKeyWord.Exec(");
			builder.WriteConstructorCall("MIRORELEnumKeyWord", new object[] { ToText(), item, attr, ns, separator, listSeparator, range, list, recurse, expand });
			ObjectList3 children = this.node.GetChildren();
			if (this.first != null || children.Size() > 0 || last != null) {
				builder.Truncate(1).Write("/*@*/) {/*@*/").NewLine().IndentIn();
				if (this.first != null) {
					builder.Write("/*@*/protected void execFirst/*@*//*#, delegate#*/(MIRORELIntContext ").Write(builder.NextContextVariable()).Write(") throws MIRORELException {").NewLine().IndentIn();
					this.first.AppendClause(builder);
					builder.IndentOut().Write("}").NewLine();
					builder.ReleaseContextVariable();
				} else {
					builder.Write("/*#, null#*/");
				}
				
				if (children.Size() > 0) {
					builder.Write("/*@*/protected void execChildren/*@*//*#, delegate#*/(MIRORELIntContext ").Write(builder.NextContextVariable()).Write(") throws MIRORELException {").NewLine().IndentIn();
					IReadable childIterator = children.Iterator();
					while (childIterator.HasValue()) {
						IScriptBuilder child = (IScriptBuilder)((ElementNode)childIterator.GetValueObject()).Handler;
						if (child != null) {
							child.AppendClause(builder);
						}
						
					}
					
					builder.IndentOut().Write("}").NewLine();
					builder.ReleaseContextVariable();
				} else {
					builder.Write("/*#, null#*/");
				}
				
				if (last != null) {
					builder.Write("/*@*/protected void execLast/*@*//*#, delegate#*/(MIRORELIntContext ").Write(builder.NextContextVariable()).Write(") throws MIRORELException {").NewLine().IndentIn();
					last.AppendClause(builder);
					builder.IndentOut().Write("}").NewLine();
					builder.ReleaseContextVariable();
				} else {
					builder.Write("/*#, null#*/");
				}
				
				builder.IndentOut().Write("/*@*/}/*@*//*#)#*/");
			} else {
				// With no blocks at all, three null placeholders fill the slots.
				builder.Truncate(1).Write("/*#, null, null, null#*/)");
			}
			
			builder.Write(", ");
			builder.WriteCurrentVariable().Write(")").EndStatement();
		}
	}
}
