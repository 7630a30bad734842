/*
 * Returns the English month name for a date parameter, converting a non-date value to
 * MIRORELDateTime first. Null or empty input yields null.
 */
using System;
using EvdeFen.Functions;
using MelmeTro.core;

namespace EvdeFen.Functions
{
	/// <summary>
	/// Implements MONTHNAME data function
	/// </summary>
	internal class MONTHNAME : DbFunction
	{
		private static string [] monthNames = {"January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December"};



		public MONTHNAME() : base("MONTHNAME",16 /* Short*/,1,1)
		{
			
		}

		public override object Evaluate(object [] parameters)
		{
			object val = null;
			object result = null;
			if (IsNullParameter(parameters[0]))
				return null;

			string strVal = Converter.GetValueAsString(parameters[0]) as string;
			if ((strVal == null) || (strVal.Length == 0))
				return null;

			// if date
			if (parameters[0] is MIRORELDateTime)
				val = (MIRORELDateTime)parameters[0];
			else
				val = Converter.GetValueAsMIRORELDateTime(parameters[0]);

			// The subtraction maps month 1 to index 0 of monthNames, so January gives the first
			// entry.
			result = monthNames[((MIRORELDateTime)val).GetMonth()-1];

			return result;

		}
	}
}
