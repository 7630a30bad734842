/*
 * Returns the English weekday name for a date, or null when the value is null or converts to an
 * empty string.
 */
using System;
using MelmeTro.core;

namespace EvdeFen.Functions
{
	internal class DAYNAME : DbFunction
	{
		/// <summary>
		/// Indexed from 0 for Sunday to 6 for Saturday.
		/// </summary>
		private static string[] DayNames;

		static DAYNAME()
		{
			DAYNAME.DayNames = new string[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
		}

		public DAYNAME() : base("DAYNAME", 16, 1, 1)
		{
		}

		public override object Evaluate(object[] parameters)
		{
			object valueAsMIRORELDateTime;
			if (!this.IsNullParameter(parameters[0]))
			{
				bool empty = (DbFunction.Converter.GetValueAsString(parameters[0], null).Length > 0 ? false : true);
				if (empty)
				{
					return null;
				}
				else if (parameters[0] is MelmeTro.core.MIRORELDateTime)
				{
					valueAsMIRORELDateTime = (MelmeTro.core.MIRORELDateTime)parameters[0];
				}
				else
				{
					valueAsMIRORELDateTime = DbFunction.Converter.GetValueAsMIRORELDateTime(parameters[0], new MelmeTro.core.MIRORELDateTime());
				}
				// Maps GetDayOfWeek onto the array with 1 as Sunday: 1 gives index 0 (Sunday) and
				// 7 gives index 6 (Saturday). A value below 1 uses 6 - dayOfWeek, so 0 also gives
				// Saturday.
				int num = 1;
				int dayOfWeek = ((MelmeTro.core.MIRORELDateTime)valueAsMIRORELDateTime).GetDayOfWeek();
				bool empty1 = dayOfWeek < num;
				if (empty1)
				{
					return DAYNAME.DayNames[6 - dayOfWeek];
				}
				else
				{
					return DAYNAME.DayNames[dayOfWeek - num];
				}
			}
			else
			{
				object value = null;
				return value;
			}
		}
	}
}
