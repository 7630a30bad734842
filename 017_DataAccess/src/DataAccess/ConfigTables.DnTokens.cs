namespace DataAccess
{
	internal sealed partial class ConfigTables
	{
		/// <summary>
		/// The rest of a distinguished name that SplitFields reads token by token (015's KeyCodec
		/// keeps it in a one-element array); CountTokens is the length still unread.
		/// </summary>
		internal sealed class CharSource
		{
			internal string Text = "";

			internal void SetText(string text)
			{
				Text = text ?? "";
			}

			internal int CountTokens()
			{
				return Text.Length;
			}
		}

		/// <summary>
		/// The next token of a distinguished name (015's KeyCodec.NextDnToken): '=' or ',' alone, a
		/// quoted value with its quotes, or the text up to the next unescaped '=' or ','; null when
		/// nothing is left or a quote is not closed.
		/// </summary>
		internal static string ParseConnectionTokens(CharSource source)
		{
			string text = source.Text.Trim();
			source.Text = text;
			if (text.Length == 0)
			{
				return null;
			}
			if (text[0] == '=' || text[0] == ',')
			{
				source.Text = text.Substring(1);
				return text.Substring(0, 1);
			}
			if (text[0] == '"')
			{
				for (int i = 1; i < text.Length; i++)
				{
					if (text[i] == '\\')
					{
						i++;
					}
					else if (text[i] == '"')
					{
						source.Text = text.Substring(i + 1);
						return text.Substring(0, i + 1);
					}
				}
				return null;
			}
			for (int j = 0; j < text.Length; j++)
			{
				if (text[j] == '\\')
				{
					j++;
				}
				else if (text[j] == ',' || text[j] == '=')
				{
					source.Text = text.Substring(j);
					return text.Substring(0, j);
				}
			}
			source.Text = "";
			return text;
		}

		/// <summary>
		/// The name of an OID that ResolveAlias2 does not map itself: 015's KeyCodec.OidToFriendlyName, the table
		/// that the twin of ResolveAlias2 (PemKeyHelper.OidToSignatureName: four names, then this table) falls back to, as KeyCodec.SignatureAlgorithmName does; the OID itself if unknown.
		/// </summary>
		public static string ResolveSource(string oid)
		{
			return App.Messaging.KeyCodec.OidToFriendlyName(oid);
		}
	}
}
