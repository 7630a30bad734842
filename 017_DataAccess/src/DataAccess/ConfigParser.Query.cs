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
	}
}
