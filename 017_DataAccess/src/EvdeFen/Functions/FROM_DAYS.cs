/*
 * Turns a day count into a UTC date: a null argument returns null, counts below 578101 throw an
 * invalid-argument error, and larger counts are added to 15 October 1582.
 */
using System;
using MelmeTro.core;


namespace EvdeFen.Functions {

    internal class FROM_DAYS : DbFunction {

		/// <summary>
		/// The day count that maps to the base date itself.
		/// </summary>
		private static readonly int MinDateValue = 578101;

		public FROM_DAYS() : base(Global11b64d027d7bc4a6db259f1e6f282099a.Inbffe602d7ed8420abaf24c67431908f7, 5, 1, 1) {
        }

        public override object Evaluate(object[] parameters) {
			CheckParameters(parameters);
			
			if (IsNullParameter(parameters[0]))
				return null;

			int days = Converter.GetValueAsInt(parameters[0], 0);
			MIRORELDateTime date = new MIRORELDateTime(1582, 10, 15, 0, 0, 0);
			if (MinDateValue > days)
				throw FunctionExceptions.Exception(FunctionExceptions.InvalidArgument, Globalcd8cfd42d6954943a9242f099ea5698c.Inaf14e71185cc415fbd0bd47fcd2abfc8, new object[0]);

			// Only the excess over the minimum is added, so 578102 gives 16 October 1582.
			date.AddDays(days - MinDateValue);
			date.SetDateTimeKind(DateTimeKind.Utc);

			return date as MIRORELDateTime;
        }
    }
}
