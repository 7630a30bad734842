/*
 * Builds a date from a year and a day number within that year, returning null for null,
 * non-positive or out-of-range input.
 */
using MelmeTro.core;

namespace EvdeFen.Functions {
	internal class MAKEDATE : DbFunction {
		public MAKEDATE() : base("MAKEDATE", 5, 2, 2) { }

		public override object Evaluate(object[] parameters) {
			CheckParameters(parameters);
			if (IsNullParameter(parameters[0]) || IsNullParameter(parameters[1])) {
				return null;
			}
			
			int y = Utilities.GetValueAsInt(parameters[0], -1);
			int d = Utilities.GetValueAsInt(parameters[1], -1);
			
			if (d < 1) {
				return null;
			}
			if (y < 0) {
				return null;
			}
			if (y <= 9999) {
				// Two-digit years expand: 0–69 become 2000–2069 and 70–99 become 1900–1999, so 5
				// gives 2005 and 85 gives 1985.
				if (y < 70) {
					y += 2000;
				} else if (y <= 99) {
					y += 1900;		
				}
			} else {
				return null;
			}
			
			MIRORELDateTime maxDate = new MIRORELDateTime(9999, 12, 31);
			MIRORELDateTime newDate = new MIRORELDateTime(y, 1, 1);
			// Day 1 is January 1 itself, so d-1 days are added only if that stays within
			// 9999-12-31.
			if (d - 1 <= maxDate.Between(newDate, 0)) {
				newDate.AddDays(d - 1);
			} else {
				return null;
			}
    		return newDate;		
		}
	}
}
