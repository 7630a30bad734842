/*
 * Evaluates one formatter expression from a script. It holds an optional formatter class name and
 * a list of FormatString arguments, evaluates the arguments against the request context, and hands
 * values to an attribute, item or feed formatter, falling back to static defaults when no class
 * name is set. FormatAttr chooses the path by mode: 2 handles one attribute or a filtered child
 * item, 3 a whole item, and 4 a list of feed items. ValueOf, Apply and the static-call methods
 * reuse the same argument list. Failures are rethrown as ScriptExceptions that list the formatter,
 * each argument's value or its failure, and the source text.
 */
using System;               // Exception
using System.Collections;   // Queue

namespace App.Messaging
{
	internal sealed class ValueFormatter
	{
		/// <summary>
		/// Defaults used when className is null. Being static, these instances are shared by every
		/// ValueFormatter.
		/// </summary>
		private static ElementFormatterBase DefaultAttributeFormatter = new AttributeValueFormatter();
		private static FeedFormatter DefaultFeedFormatter = new HtmlTableFormatter();
		private static ItemFormatter DefaultItemFormatter = new ChildrenTableFormatter();

		private ObjectList3 formatters = null;          // the set of formatters
		/// <summary>
		/// Rebuilt on each evaluation, with one string per entry in formatters.
		/// </summary>
		private string[] arguments = null;    // the raw arguments

		private string paramText = "";          // the param string we used to get here
		private string className = null;        // the fully qualified class name
		private ElementNode node = null;          // the definition node
		/// <summary>
		/// This constructor leaves className and formatters null, so FormatAttr uses the defaults
		/// with no arguments and Apply returns at once.
		/// </summary>
		public ValueFormatter(ElementNode element, string text)
		{
			this.node = element;
			this.paramText = text;
		}
		public ValueFormatter(string formatterName, ObjectList3 formatterArgs, string text, ElementNode element)
		{
			// Unlike the first constructor, this one requires a class name.
			if (formatterName == null || formatterName.Length <= 0)
			{
				throw new ScriptException("mirorel:format", "Malformed formatter, null formatter.", element);
			}

			this.node = element;
			this.className = formatterName;
			this.formatters = formatterArgs;
			this.paramText = text;
		}

		/// <summary>
		/// Each argument is evaluated again on every call, so the values follow the current
		/// context.
		/// </summary>
		private void EvaluateArguments(RequestContext context)
		{
			if (formatters == null)
			{
				return;
			}

			this.arguments = new string[formatters.Size()];
			for (int i = 0; i < formatters.Size(); i++)
			{
				this.arguments[i] = ((FormatString)(formatters.Get(i))).Evaluate(context);
			}
		}
		// populate ivar values w/ args

		private void ValidateArguments(RequestContext context)
		{
			if (formatters == null)
			{
				return;
			}

			// The array is allocated but left holding nulls, because each expression is only
			// validated, not evaluated.
			this.arguments = new string[formatters.Size()];
			for (int i = 0; i < formatters.Size(); i++)
			{
				((FormatString)(formatters.Get(i))).Validate(context);
			}
		}
		// return the result of an evaluation

		public string FormatAttr(RequestContext context, DataRecord record, bool flag, string attrName, int mode)
		{
			try
			{
				string result = "";

				this.EvaluateArguments(context);

				if (mode == 2)
				{
					// Parses the name into parts. Token is an optional prefix and Scheme the
					// field. Persistent selects item formatting, and Realm with Port gives a
					// 1-based index.
					ConnectionOptions options = MirorelHelpers.ParseMirorelName(attrName);
					if (options != null)
					{
						if (options.Persistent == true)
						{
							ItemFormatter itemFormatter = this.className == null ? DefaultItemFormatter : context.GetItemFormatter(this.className);
							DataRecord item = null;

							// When flag is set and the prefix is absent or *, a * field uses the
							// record itself. Every other case passes the full name to WithFilter.
							if (flag == true)
							{
								if (options.Token == null || options.Token.Equals("*"))
								{
									if (options.Scheme.Equals("*"))
									{
										item = record;
									}
									else
									{
										item = record.WithFilter(attrName, flag);
									}
								}
								else
								{
									item = record.WithFilter(attrName, flag);
								}
							}
							else
							{
								item = record.WithFilter(attrName, flag);
							}

							result = itemFormatter.FormatChildren(new MirorelItemView(item), this.arguments);
						}
						else
						{
							ElementFormatterBase valueFormatter = this.className == null ? DefaultAttributeFormatter : context.GetFormatter(this.className);
							// Rebuilds the lookup name from its parts, so token form and scheme
							// color give form:color.
							string fullName = options.Token == null ? options.Scheme : options.Token + ":" + options.Scheme;
							ObjectList3 values = record.GetAttrValues(fullName, flag);
							string[] valueArray = null;
							// With an index, the formatter receives exactly one value.
							if (options.Realm == true)
							{
								valueArray = new string[1];

								// A missing list, or one shorter than the index, gives a single
								// null; for example, index 3 on two values yields null.
								if (values == null || values.Size() < options.Port)
								{
									valueArray[0] = null;
								}
								else
								{
									// Port -1 asks for the number of values, so two values give
									// "2". A Host suffix in that case is an error.
									if (options.Port == -1)
									{
										if (options.Host != null)
										{
											throw new ScriptException("mirorel:format", "Invalid array suffix " + options.Host, node);
										}
										else
										{
											valueArray[0] = "" + values.Size();
										}
									}
									else
									{
										valueArray[0] = (string)values.Get(options.Port - 1);
									}
								}
							}
							else
							{
								// Without an index, every value is passed, or a single null when
								// the attribute is missing.
								if (values == null)
								{
									valueArray = new string[1];
									valueArray[0] = null;
								}
								else
								{
									valueArray = new string[values.Size()];
									for (int i = 0; i < values.Size(); i++)
									{
										valueArray[i] = (string)values.Get(i);
									}
								}
							}
							result = valueFormatter.GetValue(valueArray, this.arguments);
						}

					}
					else
					{
						throw new ScriptException("mirorel:format", "Attempt to reference the value of an attribute using an invalid name " + attrName, node);
					}

				}
				else
				{
					// Mode 3 formats the record's children directly, with no filtering. Modes
					// other than 2, 3 and 4 return an empty string.
					if (mode == 3)
					{
						result = (this.className == null ? DefaultItemFormatter : context.GetItemFormatter(this.className)).FormatChildren(new MirorelItemView(record), this.arguments);
					}
					else
					{
						if (mode == 4)
						{
							FeedFormatter feedFormatter = (this.className == null ? DefaultFeedFormatter : context.GetFeedFormatter(this.className));
							// The attribute's value is a key into the context's Values map, and
							// that entry must be a non-empty list of items. The first item
							// supplies the header, each later item a table, and then the footer is
							// appended.
							ObjectList3 feeds = (ObjectList3)(context.Values.Get(record.Get(attrName)));
							if (feeds == null || feeds.Size() == 0)
							{
								throw new ScriptException("mirorel:format", "No feed url found in :" + attrName, node);
							}

							result = feedFormatter.Header(new MirorelItemView((DataRecord)(feeds.Get(0))), arguments);
							for (int i = 1; i < feeds.Size(); i++)
							{
								result = result + (feedFormatter.FormatTable(new MirorelItemView((DataRecord)(feeds.Get(i)))));
							}
							result = result + (feedFormatter.Footer());
						}
					}
				}
				
				return result;
			}
			catch (Exception ex)
			{
				// closed records whether the bracket is already shut. With a class name the
				// arguments sit inside the brackets, as in [ price | Money("2") ]; without one
				// they follow, as in [ price ]("2").
				bool closed = false;
				string description = "[ " + attrName;
				if (this.className == null)
				{
					description = description + " ]";
					closed = true;
				}
				else
				{
					description = description + " | " + this.className;
				}

				string argumentText = "";

				if (formatters != null)
				{
					argumentText = argumentText + "(";
					for (int i = 0; i < formatters.Size(); i++)
					{
						if (i == 0)
						{
							argumentText = argumentText + "\"";
						}
						else
						{
							argumentText = argumentText + ", \"";
						}

						// Arguments are evaluated again for the message. One that fails is shown
						// between FAILED markers instead of replacing the original error.
						try
						{
							argumentText = argumentText + (((FormatString)(formatters.Get(i))).Evaluate(context));
						}
						catch (Exception)
						{
							argumentText = argumentText + (" FAILED -> " + ((FormatString)(formatters.Get(i))).ToString() + " <- FAILED ");
						}
						argumentText = argumentText + "\"";
					}
					argumentText = argumentText + ")";
				}
				description = description + argumentText;
				if (!closed)
				{
					description = description + " ]";
				}
				// The original exception's message is appended, so the cause survives the rethrow.
				throw new ScriptException("mirorel:format", "Formatter " + description + " failed in the evaluation of " + this.paramText.Trim() + ". The error was:\n" + MailException.GetMessage(ex), node);
			}
		}
		// set a given value

		public void Apply(RequestContext context, string value)
		{
			// With no class name there is nothing to check. Otherwise the arguments are validated
			// and the formatter is looked up; its result is discarded, so only a failing lookup
			// has an effect.
			if (this.className == null || this.className.Length <= 0)
			{
				return;
			}

			try
			{
				this.ValidateArguments(context);

				context.GetFormatter(this.className);
			}
			catch (Exception ex)
			{
				throw CreateFormatError(context, value, ex);
			}
		}

		// return the result of an evaluation

		public string ValueOf(RequestContext context, string value)
		{
			try
			{
				this.EvaluateArguments(context);

				// The single value is wrapped in a one-element array, the same shape FormatAttr
				// passes for an indexed value.
				ElementFormatterBase formatter = context.GetFormatter(this.className);
				string result = formatter.GetValue(new String[] { value }, this.arguments);
				return result;
			}
			catch (Exception ex)
			{
				throw CreateFormatError(context, value, ex);
			}
		}
		private ScriptException CreateFormatError(RequestContext context, string value, Exception error)
		{
			// This sets the field itself, not a local, so the label stays on this instance
			// afterwards.
			if (this.className == null)
			{
				this.className = "[] - ValueOf";
			}

			string parameters = "";

			// Each argument goes on its own line. One that fails is reported as unable to evaluate
			// rather than masking the original error.
			if (formatters != null)
			{
				for (int i = 0; i < formatters.Size(); i++)
				{
					try
					{
						parameters = parameters + "\n";
						parameters = parameters + (((FormatString)(formatters.Get(i))).Evaluate(context));
					}
					catch (Exception)
					{
						parameters = parameters + ("Unable to evaluate: " + ((FormatString)(formatters.Get(i))).ToString());
					}
				}
			}
			return new ScriptException("mirorel:format", "Formatter " + this.className + " failed in the evaluation of " + this.paramText.Trim() + ". The error was:\n" + MailException.GetMessage(error) + "\nValue: " + value + "\nParameters: " + parameters, node);
		}

		public void CallStatic(RequestContext context, string typeName, string functionName)
		{
			try
			{
				this.ValidateArguments(context);

				// A given type name is joined to itself with a dot, so Math becomes Math.Math.
				// Without one, a fixed default class is used.
				if (typeName != null)
				{
					typeName = typeName + "." + typeName;
				}
				else
				{
					typeName = "MelmeTro.MirorelOps.MIRORELFunctions"; // default class for static function calls
				}

				context.Trace(typeName, functionName, this.arguments);
			}
			catch (Exception ex)
			{
				// If validation throws, typeName still holds the caller's value, possibly null;
				// after that point it holds the expanded name.
				throw CreateStaticCallError(context, typeName, functionName, ex);
			}
		}

		// return the result of an evaluation

		public string CallStaticValue(RequestContext context, string typeName, string functionName)
		{
			try
			{
				this.EvaluateArguments(context);
				if (typeName != null)
				{
					typeName = typeName + "." + typeName;
				}
				else
				{
					typeName = "MelmeTro.MirorelOps.MIRORELFunctions"; // default class for static function calls
				}

				object value = context.Evaluate(typeName, functionName, this.arguments);
				// A null result stays null, and anything else is converted with ToString.
				return ((value == null) ? null : (value.ToString()));
			}
			catch (Exception ex)
			{
				throw CreateStaticCallError(context, typeName, functionName, ex);
			}
		}
		private ScriptException CreateStaticCallError(RequestContext context, string typeName, string functionName, Exception error)
		{
			// Same layout as the FormatAttr message, for example [ Math.Math.abs("-2") ].
			string description = "[ " + typeName + "." + functionName;
			string argumentText = "";
			if (formatters != null)
			{
				argumentText = argumentText + "(";
				for (int i = 0; i < formatters.Size(); i++)
				{
					if (i == 0)
					{
						argumentText = argumentText + "\"";
					}
					else
					{
						argumentText = argumentText + ", \"";
					}

					try
					{
						argumentText = argumentText + (((FormatString)(formatters.Get(i))).Evaluate(context));
					}
					catch (Exception)
					{
						argumentText = argumentText + (" FAILED -> " + ((FormatString)(formatters.Get(i))).ToString() + " <- FAILED ");
					}
					argumentText = argumentText + "\"";
				}
				argumentText = argumentText + ")";
			}

			description = description + argumentText;
			description = description + " ]";
			return new ScriptException("mirorel:format", "Static function " + description + " failed in the evaluation of " + this.paramText.Trim() + ". The error was:\n" + MailException.GetMessage(error), node);
		}
	}
}
