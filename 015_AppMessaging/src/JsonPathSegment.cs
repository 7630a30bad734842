/*
 * Classifies one slash-separated path segment for JsonPayloadWriter. A bracketed name such as
 * "[1]" is an array (1), a segment of a multi-segment path is an object (0), and a lone segment is
 * kind 2, which is neither.
 */
using System;

namespace App.Messaging
{
	internal sealed class JsonPathSegment : CloneableBase
	{
		private string name = "";

		/// <summary>
		/// The initial 5 is always replaced by the constructor.
		/// </summary>
		private int kind = 5;

		public JsonPathSegment(string name, bool nested)
		{
			this.name = name;
			kind = JsonPathSegment.DetermineKind(name, nested);
		}

		public string GetName()
		{
			return this.name;
		}

		public int GetKind()
		{
			return kind;
		}

		public bool IsArray()
		{
			return kind == 1;
		}

		public bool IsObject()
		{
			return kind == 0;
		}

		private static int DetermineKind(string name, bool nested)
		{
			if (!StringUtil2.IsNullOrEmpty(name) && name[0] == '[' && name.IndexOf(']') > 0)
			{
				return 1;
			}
			if (!nested)
			{
				return 2;
			}
			return 0;
		}
	}
}
