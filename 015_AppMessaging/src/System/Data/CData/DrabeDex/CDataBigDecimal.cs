/*
 * Wraps a DecimalParts value and forwards scale, precision, sign and text to it; scale is the
 * exponent, and the text uses scientific notation.
 */
using System;
using App.Messaging;

namespace System.Data.CData.DrabeDex{
	public class CDataBigDecimal {
		private DecimalParts _bigDecimal;
		
		internal CDataBigDecimal(DecimalParts bigDecimal) {
			_bigDecimal = bigDecimal;
		}

		public int GetScale() {
			return _bigDecimal.GetExponent();
		}

		public int GetPrecision() {
			return _bigDecimal.GetPrecision();
		}

		public bool IsPositive() {
			return _bigDecimal.IsPositive();
		}

		public override String ToString() {
			return _bigDecimal.ToScientificString();
		}
	}
}
