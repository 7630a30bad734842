/*
 * Parser switches: whitespace skipping and comment keeping on, strict mode off.
 */
using Microsoft.VisualBasic;
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class ParserFlags
	{
		public bool SkipWhitespace = true;
		public bool KeepComments = true;
		public bool StrictMode = false;
	}
}
