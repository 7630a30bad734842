/*
 * Implements a LEAST database function that returns the smallest of its arguments. Evaluate works
 * on runtime values: it picks one common type for all arguments with FindCommonType, then folds
 * the arguments from left to right through MinVar, which converts both sides to that type before
 * comparing. Prepare does the same type choice ahead of time, using the data types of the argument
 * bindings, and reports the result as function metadata. Both FindCommonType overloads use the
 * same numeric ranking, so the evaluated value and the prepared type follow one widening rule.
 */
using System;
using EvdeFen.Sql;
using EvdeFen.Functions;
using MelmeTro.core;
using DataAccess;

namespace EvdeFen.Functions
{
	internal partial class LEAST : DbFunction
	{
		private const int TypeByte = 1;
		private const int TypeDateTime = 6;
		private const int TypeDecimal = 7;
		private const int TypeDouble = 8;
		private const int TypeShort = 10;
		private const int TypeInteger = 11;
		private const int TypeLong = 12;
		private const int TypeFloat = 15;
		private const int TypeString = 16;

		#region Constructor

		public LEAST() : base("LEAST", -99, 1, -1)
		{

		}

		#endregion

        #region Functions

		/// <summary>
		/// If any argument is null the result is null, and ties keep the earlier argument. For
		/// example, (3, 2.5, 7L) gives the double type, then 3 versus 2.5 keeps 2.5, and 2.5 versus
		/// 7 keeps 2.5.
		/// </summary>
		public override object Evaluate(object[] parameters)
		{
			CheckParameters(parameters);

			// A single argument is returned unchanged, with no type conversion and no null check.
			if (parameters.Length == 1)
			{
				return parameters[0];
			}
			else
			{
				int type = FindCommonType(parameters);
				object result = null;

				for (int i = 0; i < parameters.Length; i++)
				{
					if (IsNullParameter(parameters[i]) == true)
					{
						return null;
					}

					// The first argument seeds the fold, and each later argument is compared
					// against the running minimum.
					if (i == 0)
						result = parameters[0];
					else
						result = LEAST.MinVar(result, parameters[i], type);
				}

				return result;
			}
		}

        #endregion

        #region Private Methods

		/// <summary>
		/// Numbers widen to the highest-ranked type present, in the order decimal, double, float,
		/// long, int, short. For example, an int and a long give long. Any other mix of values
		/// falls back to the string code.
		/// </summary>
		private static int FindCommonType(object[] a)
		{
			int result = TypeString;

			if (IsNumbers(a) == true)
			{
				foreach (object o in a)
				{
					if (o is decimal)
						return TypeDecimal;
				}

				foreach (object o in a)
				{
					if (o is double)
						return TypeDouble;
				}

				foreach (object o in a)
				{
					if (o is float)
						return TypeFloat;
				}

				foreach (object o in a)
				{
					if (o is long)
						return TypeLong;
				}

				foreach (object o in a)
				{
					if (o is int)
						return TypeInteger;
				}

				foreach (object o in a)
				{
					if (o is short)
						return TypeShort;
				}
			}
			else if (IsDateTimes(a) == true)
			{
				return TypeDateTime;
			}
			else if (Array.TrueForAll(a, o => o is bool))
			{
				// This is the code returned when every argument is a bool, and MinVar compares
				// values of that code as booleans.
				return 5;
			}
			else
			{
				foreach (object o in a)
				{
					if (o is string)
						return TypeString;
				}
			}

			return result;
		}

		/// <summary>
		/// This applies the same ranking as the object overload, but to type codes taken from
		/// argument bindings instead of to runtime values.
		/// </summary>
		private static int FindCommonType(int[] a)
		{
			int result = TypeString;

			if (IsNumericTypes(a) == true)
			{
				foreach (int t in a)
				{
					if (t == TypeDecimal)
						return TypeDecimal;
				}

				foreach (int t in a)
				{
					if (t == TypeDouble)
						return TypeDouble;
				}

				foreach (int t in a)
				{
					if (t == TypeFloat)
						return TypeFloat;
				}

				foreach (int t in a)
				{
					if (t == TypeLong)
						return TypeLong;
				}

				foreach (int t in a)
				{
					if (t == TypeInteger)
						return TypeInteger;
				}

				foreach (int t in a)
				{
					if (t == TypeShort)
						return TypeShort;
				}
			}
			else if (TypeCheck(a, TypeDateTime) == true)
			{
				return TypeDateTime;
			}
			else if (TypeCheck(a, 5) == true)
			{
				return 5;
			}
			else if (TypeCheck(a, 17) == true)
			{
				return 17;
			}
			else
			{
				foreach (int t in a)
				{
					if (t == TypeString)
						return TypeString;
				}
			}

			return result;
		}

		/// <summary>
		/// An empty array counts as all numeric, because no element fails the check.
		/// </summary>
		private static bool IsNumericTypes(int[] a)
		{
			foreach (int type in a)
			{
				if (type != TypeLong && type != TypeDecimal && type != TypeFloat &&
					type != TypeDouble && type != TypeInteger && type != TypeShort)
					return false;
			}

			return true;
		}

		/// <summary>
		/// This returns true only if every code equals t, and it also returns true for an empty
		/// array.
		/// </summary>
		private static bool TypeCheck(int[] a, int t)
		{
			foreach (int type in a)
			{
				if (type != t)
					return false;
			}

			return true;
		}

		private static bool IsNumbers(object[] a)
		{
			foreach (object o in a)
			{
				if (o is decimal)
					continue;
				else if (o is double)
					continue;
				else if (o is float)
					continue;
				else if (o is long)
					continue;
				else if (o is int)
					continue;
				else if (o is short)
					continue;
				else
					return false;
			}

			return true;
		}

		private static bool IsDateTimes(object[] a)
		{
			foreach (object o in a)
			{
				if (!(o is MIRORELDateTime))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Both operands are converted to the common type before they are compared, so the returned
		/// minimum always has that type rather than its original one. When the values are equal, x
		/// is returned.
		/// </summary>
		private static object MinVar(object x, object y, int type)
		{
			if (type == TypeString)
			{
				string xs = DbFunction.Converter.GetValueAsString(x, null);
				string ys = DbFunction.Converter.GetValueAsString(y, null);
				// string.Compare with no options uses the current culture's ordering.
				var i = string.Compare(xs, ys);

				if (i <= 0)
					return xs;
				else
					return ys;
			}
			else if (type == TypeDecimal)
			{
				decimal xd = DbFunction.Converter.GetValueAsDecimal(x, 0);
				decimal yd = DbFunction.Converter.GetValueAsDecimal(y, 0);
				var i = xd.CompareTo(yd);

				if (i <= 0)
					return xd;
				else
					return yd;
			}
			else if (type == TypeDouble)
			{
				double xd = DbFunction.Converter.GetValueAsDouble(x, 0);
				double yd = DbFunction.Converter.GetValueAsDouble(y, 0);

				if (xd <= yd)
					return xd;
				else
					return yd;
			}
			else if (type == TypeFloat)
			{
				float xf = DbFunction.Converter.GetValueAsFloat(x, 0);
				float yf = DbFunction.Converter.GetValueAsFloat(y, 0);

				if (xf <= yf)
					return xf;
				else
					return yf;
			}
			else if (type == TypeLong)
			{
				long xl = DbFunction.Converter.GetValueAsLong(x, 0);
				long yl = DbFunction.Converter.GetValueAsLong(y, 0);

				if (xl <= yl)
					return xl;
				else
					return yl;
			}
			else if (type == TypeInteger)
			{
				int xi = DbFunction.Converter.GetValueAsInt(x, 0);
				int yi = DbFunction.Converter.GetValueAsInt(y, 0);

				if (xi <= yi)
					return xi;
				else
					return yi;
			}
			else if (type == TypeShort)
			{
				// Short values are read through the int converter and then narrowed with a cast.
				short xs = (short)DbFunction.Converter.GetValueAsInt(x, 0);
				short ys = (short)DbFunction.Converter.GetValueAsInt(y, 0);

				if (xs <= ys)
					return xs;
				else
					return ys;
			}
			else if (type == 5)
			{
				// This treats false as smaller than true, so y is returned only when x is true and
				// y is false.
				return ((bool)x && !(bool)y) ? y : x;
			}
			else if (type == TypeByte)
			{
				byte xb = DbFunction.Converter.GetValueAsByte(x, 0);
				byte yb = DbFunction.Converter.GetValueAsByte(y, 0);

				if (xb <= yb)
					return xb;
				else
					return yb;
			}
			else if (type == TypeDateTime)
			{
                MIRORELDateTime xrDateTime = DbFunction.Converter.GetValueAsMIRORELDateTime(x, null);
				MIRORELDateTime yrDateTime = DbFunction.Converter.GetValueAsMIRORELDateTime(y, null);
				// Date values are ordered by their tick counts.
				if (xrDateTime.GetTicks() <= yrDateTime.GetTicks())
					return xrDateTime;
				else
					return yrDateTime;
			}

			// For a type code that none of the branches handle, x is returned unchanged.
			return x;
		}

		#endregion

		/// <summary>
		/// The result type is computed before any values exist. For each argument, the data type of
		/// its dynamic binding is used if present, otherwise the data type of its static binding.
		/// </summary>
		public override IFunctionArg Prepare(IFunctionArg[] args)
		{
			int[] a = new int[args.Length];

			for (int i = 0; i < args.Length; i++)
			{
				if (args[i].GetDynamicBinding() != null)
				{
					a[i] = args[i].GetDynamicBinding().GetDataType();
				}
				else if (args[i].GetStaticBinding() != null)
				{
					a[i] = args[i].GetStaticBinding().GetDataType();
				}
			}

			int type = FindCommonType(a);

			// The metadata uses the function's own name in both name slots and carries the common
			// type code.
			MetaInfo meta = new MetaInfo(-1, "", "", "", "", GetName(), GetName(), type,
				0, 0, 0, 0, false, false, false, true, true, false, false, null, null, null);
			App.Messaging.FunctionArgument result = new App.Messaging.FunctionArgument(meta, null);

			return result as IFunctionArg;
		}

		/// <summary>
		/// This holds the connection, database, user and data source details as plain fields, which
		/// are assigned after construction.
		/// </summary>
		internal sealed class DataSourceContext
		{
			internal string ConnectionName;
			internal string DatabaseName;
			internal string UserName;
			internal DaemonDataSource DataSource;

			internal DataSourceContext()
			{
			}
		}
	}
}
