/*
 * Holds three reading switches and a GetCount helper that returns the Count of the MatchCollection
 * passed to it.
 */
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class ValueCounter
	{
		public bool ReadAhead = true;
		public bool TrimValues = true;
		public bool ValidateInput = false;

		internal static int GetCount<T0>(T0 a, int b, short c)
			where T0 : MatchCollection
		{
			int e = a.Count;
			return e;
		}
	}
}
