/*
 * Represents an alias keyword in a script. At construction it stores each element attribute as a
 * named format string, and reads the target name from shared state keyed by the element's name.
 * When run, it evaluates every parameter into a fresh item, merges the current input into that
 * item and runs the target with it. The second constructor takes the name, target and alternating
 * key/value strings directly. Code generation is supported only for DefaultCodeBuilder; any other
 * builder is refused through ThrowUnsupported.
 */
using System;
using System.Linq;
using System.Data;

namespace App.Messaging
{
	internal sealed class AliasStatement : IScriptBuilder
	{
		internal static KeywordMatcher AliasDefinition = new KeywordMatcher("alias", null, null);

		private string name;

		private ElementNode node;

		/// <summary>
		/// Maps each parameter name to its unevaluated format string; it is filled once at
		/// construction and evaluated again on every run.
		/// </summary>
		protected internal KeyValueMap<string, FormatString> parameters = new KeyValueMap<string, FormatString>();

		protected internal string targetName = "";

		public AliasStatement(ElementNode element)
		{
			node = element;
			name = AliasDefinition.GetNodeName(element);
			// The cast to string throws InvalidCastException if shared state holds a non-string
			// value under this element's name.
			targetName = (string)ServiceHost.GetSharedState().Lookup(node.GetName());
			try
			{
				IReadable attributes = element.Attributes.Iterator();
				while (attributes.HasValue())
				{
					AttributeNode attribute = (AttributeNode)attributes.GetValueObject();
					string attributeName = attribute.GetName();
					string attributeValue = attribute.GetValue();
					parameters.Add(attributeName, new FormatString(attributeValue, node));
				}
			}
			catch (MirorelException error)
			{
				// Attribute parse failures are rethrown as ScriptException carrying the keyword
				// name and node, so the error points at the script element.
				throw new ScriptException(name, "Unable to parse keyword: " + error.GetMessage(), node);
			}
		}

		public AliasStatement(string keywordName, string target, params string[] pairs)
		{
			name = keywordName;
			targetName = target;
			if (pairs != null && pairs.Length != 0)
			{
				// Pairs are read as key, value, key, value, so callers must pass an even count;
				// with an odd count, pairs[n + 1] throws IndexOutOfRangeException for the last
				// key.
				for (int n = 0; n < pairs.Length; n += 2)
				{
					parameters.Add(pairs[n], new FormatString(pairs[n + 1], node));
				}
			}
		}

		public void Append(RequestContext context)
		{
			// The line number is recorded before running, so failures during evaluation report
			// this statement's position.
			context.NotifyObserver();
			context.SetLineNumber(node.Line);
			ExecuteAlias(this, context);
		}

		/// <summary>
		/// Each parameter is evaluated against the context into a newly created item, the current
		/// input is merged in, and the target is run with that item.
		/// </summary>
		public static void ExecuteAlias(AliasStatement alias, RequestContext context)
		{
			DataRecord input = context.GetCurrentInput();
			DataRecord item = context.CreateItem();
			IReadable keys = StringUtil.GetKeys(alias.parameters);
			while (keys.HasValue())
			{
				string key = (string)keys.GetValueObject();
				FormatString format = alias.parameters.Get(key);
				item.Set(key, format.Evaluate(context));
			}
			// Merge runs after the parameters are set, so whatever Merge does with names already
			// present applies to the alias parameters.
			item.Merge(input);
			context.Run(alias.targetName, item, null, null, null);
		}

		public void AppendClause(CodeBuilder builder)
		{
			if (builder is DefaultCodeBuilder)
			{
				WriteCode((DefaultCodeBuilder)builder);
			}
			else
			{
				builder.ThrowUnsupported(ToText());
			}
		}

		public string ToText()
		{
			return name;
		}

		private void WriteCode(DefaultCodeBuilder builder)
		{
			// Two slots hold the name and target, plus two per parameter; for example, three
			// parameters give 3 * 2 + 2 = 8 slots.
			object[] args = new object[parameters.Count() * 2 + 2];
			int index = 0;
			args[index++] = name;
			args[index++] = targetName;
			IReadable keys = StringUtil.GetKeys(parameters);
			while (keys.HasValue())
			{
				string key = (string)keys.GetValueObject();
				string value = parameters.Get(key).ToString();
				args[index++] = key;
				args[index++] = value;
			}
			// The emitted statement has the form Exec(new ...(args), currentVariable) and is
			// terminated by EndStatement.
			builder.Write("MIRORELAliasKeyWord.Exec(");
			builder.WriteConstructorCall("MIRORELAliasKeyWord", ToText(), args).Write(", ");
			builder.WriteCurrentVariable().Write(")").EndStatement();
		}
	}
}
