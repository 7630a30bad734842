/*
 * Masks the middle of a string value with one repeated character, keeping a given number of
 * characters unmasked at the start and at the end. A null value, a null mask or an empty string
 * yields null.
 */
using System;
using EvdeFen.Functions;
using MelmeTro.core;

namespace EvdeFen.Functions
{
	/// <summary>
	/// Implements MASK data function
	/// </summary>
	internal class MASK : DbFunction
	{

		public MASK()
			: base("MASK",16 /* Short*/,2,4)
		{

		}

		public override object Evaluate(object[] parameters)
		{
			CheckParameters(parameters);

			if (IsNullParameter(parameters[0]))
				return null;

			bool bReplace = false;

			if (!IsNullParameter(parameters[1]))
				bReplace = true;

			if (!bReplace)
				return null;

			string strValue = Converter.GetValueAsString(parameters[0]) as string;

			if (Utilities.IsNullOrEmpty(strValue))
				return null;

			string strMask = Converter.GetValueAsString(parameters[1]) as string;

			if (Utilities.IsNullOrEmpty(strMask))
				return null;

			// The mask must be exactly one character, because it is appended once for each masked
			// position.
			if (strMask.Length > 1)
				throw FunctionExceptions.Exception("MASK", FunctionExceptions.LocalizedMessage("InvalidMaskChar"));

			int nStart = 0;

			// Start and right are optional trailing arguments and default to zero, so with two
			// arguments the whole string is masked.
			if (parameters.Length > 2)
			{
				nStart = Converter.GetValueAsInt(parameters[2], 0);

				if (nStart < 0)
					throw FunctionExceptions.Exception("MASK", FunctionExceptions.LocalizedMessage("InvalidArgValue", "start"));
			}

			int nRight = 0;

			if (parameters.Length > 3)
			{
				nRight = Converter.GetValueAsInt(parameters[3], 0);

				if (nRight < 0)
					throw FunctionExceptions.Exception("MASK", FunctionExceptions.LocalizedMessage("InvalidArgValue", "right"));
			}

			// This counts the characters left to mask. For example, "1234567890" with start 2 and
			// right 3 gives 10 - 3 - 2 = 5, producing "12*****890".
			int nReplaceChars = strValue.Length - nRight - nStart;

			// When start and right together cover the whole string, the value comes back unmasked.
			// This return also keeps nStart within strValue for the Substring below.
			if (nReplaceChars < 1)
				return strValue;

			object result;

			MelmeTro.core.j2cs.ByteBuffer sb;
			sb = new MelmeTro.core.j2cs.ByteBuffer(strValue.Substring(0, nStart));
			
			for (int n = 0; n < nReplaceChars; n++)
				sb.Append(strMask);
			
			if (nRight > 0)
				sb.Append(strValue.Substring((strValue.Length - nRight)));

			result = sb.ToString();

			return result;
		}
	}
}
