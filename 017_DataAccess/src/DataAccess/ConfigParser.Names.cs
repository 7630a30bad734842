using System;

namespace DataAccess
{
	// The name rules of ConfigParser that ConfigNode and ScriptGenerator call, apart from the script file
	// readers of ConfigParser.Text.cs, which only the left-out script engine uses (README).
	internal sealed partial class ConfigParser
	{
		public static string ParseIdentifier (string input)
		{
			// Null input gives null, while an empty string returns the starting value unchanged.
			if (input == null)
			{
				return null;
			}

			string t_string = ResponseParser.DecodeStringAlternate (6, 333513044, '\u001C');

			// Upper-case ASCII letters are lowered by adding 32 ('A' 65 becomes 'a' 97); other
			// lower-case letters and digits are kept and every other character is dropped, so
			// "My-Db_2" becomes "mydb2".
			for (int i = 0; i < input.Length; i++)
			{
				char c = input[i];
				if (c < 'A' || c > 'Z')
				{
					if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9'))
					{
						t_string += c;
					}
					continue;
				}

				t_string += (char) (c + 32);
			}

			return t_string;
		}

		internal static bool CanExecute (string value)
		{
			bool is_int = false;
			// Null, empty, out-of-range or non-numeric text all return false; "2147483648" fails
			// because it overflows int.
			try { int.Parse (value); is_int = true; }
			catch (Exception) { }
			return is_int;
		}

		internal static bool IsValidName (string xpath)
		{
			bool useForce;
			if ((xpath != null) && SmpSessionTable.KeysEqual<string, string> (xpath, ResponseParser.DecodeStringAlternate (0, 333513042, 'Û'), 'ĉ', 'ŧ'))
				useForce = true;
			else
				useForce = false;
			return useForce;
		}

		internal static ConnectionState2 FindHandler (string name)
		{
			return FindHandlerWithOption (name, false);
		}

		internal static ConnectionState2 FindHandlerWithOption (string name, bool createOnError)
		{
			return (ParseEntry (name, createOnError)) as ConnectionState2;
		}
	}
}
