/*
 * Converts between a text form of column references, such as "*count(t.id)", and ColumnReference
 * objects. Parse splits the text on "|" and turns each usable piece into a reference with a
 * function name, table, column and kind. ToExpression renders one reference, and FormatList
 * renders a list joined by " | ". A leading star maps to kind 0 (Starred) and its absence to kind
 * 1 (Plain), and both renderers write the star back only for kind 0.
 */
using System;


namespace App.Messaging
{
	internal sealed class ColumnReference
	{
		public const int Starred = 0;
		public const int Plain = 1;
		public ColumnReference() {}
		public string FunctionName = "";
		public string TableName = "";
		public string ColumnName = "";
		/// <summary>
		/// Defaults to 0, so a reference built without Parse renders as Starred.
		/// </summary>
		public int kind;
		public DataRow2 Context;
		public string ToExpression()
		{
			TextBuilder builder = new TextBuilder();
			// Kind 0, function "count", table "t" and column "id" render as "*count(t.id)".
			if (this.kind == 0)
			{
				builder.Append("*");
			}
			builder.Append(this.FunctionName).Append("(");
			builder.Append(this.TableName).Append(".").Append(this.ColumnName);
			builder.Append(")");
			return builder.ToString();
		}
		public static ItemList2<ColumnReference> Parse(string text)
		{
			if (StringUtil.IsNullOrEmpty(text))
			{
				throw new MirorelException("Parse", "The relationship can not be empty");
			}
			string[] parts = StringUtil.Split(text, true, "|");
			// Returns null rather than an empty list when the split yields no pieces.
			if (parts == null || parts.Length == 0)
			{
				return null;
			}
			ItemList2<ColumnReference> result = new ItemList2<ColumnReference>();
			string[] items = parts;
			for (int index = 0; index < items.Length; index++)
			{
				string part = items[index];
				string item = part;
				int open = item.IndexOf("(");
				int close = item.IndexOf(")");
				// A piece is skipped without error unless at least one character comes before "("
				// and a ")" comes after it.
				if (open > 0 && close > open)
				{
					ColumnReference reference = new ColumnReference();
					int referenceKind = 0;
					string functionName = "";
					if (item.StartsWith("*"))
					{
						referenceKind = 0;
						functionName = StringHelper.Substring(item, 1, open);
					}
					else
					{
						referenceKind = 1;
						functionName = StringHelper.Substring(item, 0, open);
					}
					reference.FunctionName = functionName;
					reference.kind = referenceKind;
					item = StringHelper.Substring(item, open + 1, close);
					if (!StringUtil.IsNullOrEmpty(item))
					{
						string[] names = StringUtil.Split(item, true, ".");
						// Table and column stay empty unless the inner text splits into exactly
						// two dot-separated names.
						if (names.Length == 2)
						{
							reference.TableName = names[0];
							reference.ColumnName = names[1];
						}
					}
					result.Add(reference);
				}
			}
			return result;
		}
		public static string FormatList(ItemList2<ColumnReference> references)
		{
			TextBuilder builder = new TextBuilder();
			for (int index = 0; references != null && references.Count() > index; index++)
			{
				if (index > 0)
				{
					builder.Append(" | ");
				}
				ColumnReference reference = references.Get(index);
				if (reference.kind == 0)
				{
					builder.Append("*");
				}
				builder.Append(reference.FunctionName).Append("(");
				builder.Append(reference.TableName).Append(".").Append(reference.ColumnName);
				builder.Append(")");
			}
			return builder.ToString();
		}
	}
}
