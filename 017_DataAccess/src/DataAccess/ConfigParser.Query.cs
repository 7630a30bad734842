using System.Text;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed partial class ConfigParser
	{
		/// <summary>
		/// The node's values as a query string (015's MirorelHelpers.SerializeQueryString): name=value
		/// pairs sorted by name, both URL-encoded, joined with '&amp;'.
		/// </summary>
		internal static string SerializeParams(ConfigNode node)
		{
			StringBuilder text = new StringBuilder();
			JavaVector names = node.BuildValueList(null, false);
			names.Sort();
			for (int i = 0; i < names.Size(); i++)
			{
				string name = (string)names.Get(i);
				if (i != 0)
				{
					text.Append('&');
				}
				text.Append(App.Messaging.StringUtilities.Encode(3, name));
				text.Append('=');
				text.Append(App.Messaging.StringUtilities.Encode(3, node.GetValue(name, false)));
			}
			return text.ToString();
		}

		/// <summary>
		/// The operation name of a url, the part before its query string; the query's name=value
		/// pairs, URL-decoded, are appended to the input node as inputs (015's
		/// MirorelHelpers.SplitUrlParts, which OperationRunner calls in the same places).
		/// </summary>
		internal static string BuildQuery(string url, ConfigNode input)
		{
			int query = url.IndexOf('?');
			if (query == -1)
			{
				return url;
			}
			foreach (string pair in url.Substring(query + 1).Split('&'))
			{
				string[] parts = pair.Split(new char[] { '=' }, 2);
				string name = App.Messaging.StringUtilities.Decode(3, parts[0]);
				if (name.Length > 0)
				{
					input.AppendValue(name + "#", parts.Length > 1 ? App.Messaging.StringUtilities.Decode(3, parts[1]) : "");
				}
			}
			return url.Substring(0, query);
		}
	}
}
