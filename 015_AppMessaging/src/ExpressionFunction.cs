/*
 * Implements the EXPR SQL function in two modes, chosen by argument count. Three arguments apply a
 * binary operator, named by its symbol, to two operands through SqlOperationExpression. Any other
 * count treats the first argument as an expression string to parse and calculate. ToOperationType
 * is the symbol-to-operation mapping used both in Evaluate and in Prepare, where the result's data
 * type code is decided without evaluating anything. The server-side flag is fixed at construction
 * and only reported back.
 */
using System;
using EvdeFen;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class ExpressionFunction : SqlFunctionBase
	{
		/// <summary>
		/// The parameterless form marks the function as not server side.
		/// </summary>
		public ExpressionFunction() : this(false){}

		public ExpressionFunction(bool isServerSideFunction) : base("EXPR", -99, 1, 3)
		{
			isServerSide = isServerSideFunction;
		}

		public override bool IsServerSideFunction()
		{
			return isServerSide;
		}


		/// <summary>
		/// Exact, case-sensitive match on six symbols. Anything else, including padded text such as
		/// " + ", throws InvalidExpressionSyntax naming the symbol.
		/// </summary>
		public static SqlOperationType ToOperationType(string operationName)
		{
			if (operationName.Equals("||"))
			{
				return SqlOperationType.CONCAT;
			}
			else
			{
				if (operationName.Equals("+"))
				{
					return SqlOperationType.PLUS;
				}
				else
				{
					if (operationName.Equals("-"))
					{
						return SqlOperationType.MINUS;
					}
					else
					{
						if (operationName.Equals("*"))
						{
							return SqlOperationType.MULTIPLY;
						}
						else
						{
							if (operationName.Equals("/"))
							{
								return SqlOperationType.DIVIDE;
							}
							else
							{
								if (operationName.Equals("%"))
								{
									return SqlOperationType.MODULUS;
								}
								else
								{
									throw ErrorMessages.CreateException("Function", ErrorMessages.Format(ErrorMessages.InvalidExpressionSyntax, new object[]
									{
										operationName
									}), new object[0]);
								}
							}
						}
					}
				}
			}
		}

		public override bool IsDeterministic()
		{
			return true;
		}

		public override object Evaluate(object[] arguments)
		{
			CheckArgumentCount(arguments);
			if (arguments.Length == 3)
			{
				// A non-string operator argument is turned into text first, so it still maps as
				// long as its text is one of the symbols.
				SqlOperationType operationType = ToOperationType((arguments[0] is string) ? ((string) arguments[0]) : string.Format("{0}", (object) arguments[0]));
				SqlValue leftValue;
				// Operands that IsNullValue flags become NULL-typed values instead of text, which
				// leaves their handling to SqlOperationExpression.
				if (IsNullValue(arguments[1]))
				{
					leftValue = new SqlValue(SqlValueType.NULL, null);
				}
				else
				{
					// Operands are passed as text, typed STRING when they are strings and NUMBER otherwise.
					leftValue = new SqlValue(arguments[1] is string ? SqlValueType.STRING : SqlValueType.NUMBER, string.Format("{0}", arguments[1]));
				}
				SqlValue rightValue;
				if (IsNullValue(arguments[2]))
				{
					rightValue = new SqlValue(SqlValueType.NULL, null);
				}
				else
				{
					rightValue = new SqlValue(arguments[2] is string ? SqlValueType.STRING : SqlValueType.NUMBER, string.Format("{0}", arguments[2]));
				}
				SqlValue operatedValue = new SqlOperationExpression(operationType, new SqlValueExpression(leftValue), new SqlValueExpression(rightValue)).Evaluate();
				// A NULL-typed outcome is returned as C# null.
				if (operatedValue.GetValueType() == SqlValueType.NULL)
				{
					return null;
				}
				// Prepare declares arithmetic as 8, so a number is handed on as a double.
				object result = operatedValue.GetOriginalValue();
				return result is string ? result : System.Convert.ToDouble(result, System.Globalization.CultureInfo.InvariantCulture);
			}
			else
			{
				// With one or two arguments, only arguments[0] is used.
				if (arguments[0] is string)
				{
					string expr = (string) arguments[0];
					// Null or empty text is returned as is, without parsing.
					if (StringUtil.IsNullOrEmpty(expr))
					{
						return expr;
					}
					try
					{
						var expression = Expression.Parse(expr);
						// Calculate receives null. Any exception other than ExpressionException
						// propagates unchanged.
						return expression.Calculate(null);
					}
					catch (ExpressionException syntaxError)
					{
						string message = "";
						// When the parser reports a position above zero, this builds a marker: the
						// quoted expression, then position − 1 spaces, then "^". Example: position
						// 4 gives three spaces before the caret. At position 0 the marker stays
						// empty and only the template text remains.
						if (syntaxError.GetPosition()>0)
						{
							message += StringUtil.ExpressionQuote + expr + StringUtil.ExpressionQuote;
							for (int i = 0; i < syntaxError.GetPosition() - 1; i++)
							{
								message = message + " ";
							}
							message += "^";
						}
						throw ErrorMessages.CreateException("Function", ErrorMessages.Format(ErrorMessages.InvalidExpressionSyntax, new object[] { message }), new object[0]);
					}
				}
				else
				{
					// A non-string argument passes through unevaluated.
					return arguments[0];
				}
			}
		}

		public override IFunctionArg Prepare(IFunctionArg[] args)
		{
			// Data type code -99 stays unless the arguments match one of two shapes: three
			// arguments with a statically bound operator, or one dynamically bound argument.
			MetaInfo meta = null;
			int dataType = -99;
			if (args.Length == 3 && args[0].GetStaticBinding() != null)
			{
				SqlOperationType operationType;
				try
				{
					operationType = ToOperationType(args[0].GetStaticBinding().GetValueAsString(null));
				}
				catch (Exception e)
				{
					// Any mapping failure is rewrapped as MirorelException with an empty first
					// argument.
					throw new MirorelException("", StringUtil.GetExceptionMessage(e));
				}

				// Concatenation yields 16. "+" yields 16 when either operand's static or dynamic
				// binding reports 16, otherwise 8. The other operators yield 8. Example: "+" with
				// a static left operand of code 16 and a numeric right operand gives 16.
				if (operationType.Equals(SqlOperationType.CONCAT))
				{
					dataType = 16;
				}
				else if (operationType.Equals(SqlOperationType.PLUS))
				{
					if ((args[1].GetStaticBinding() != null && args[1].GetStaticBinding().GetDataType() == 16) || (args[2].GetStaticBinding() != null && args[2].GetStaticBinding().GetDataType() == 16))
					{
						dataType = 16;
					}
					else if (args[1].GetDynamicBinding() != null && args[1].GetDynamicBinding().GetDataType() == 16)
					{
						dataType = 16;
					}
					else if (args[2].GetDynamicBinding() != null && args[2].GetDynamicBinding().GetDataType() == 16)
					{
						dataType = 16;
					}
					else
					{
						dataType = 8;
					}
				}
				else
				{
					dataType = 8;
				}
			}
			else if (args.Length == 1 && args[0].GetDynamicBinding() != null)
			{
				// A single dynamically bound argument passes its own code through.
				dataType = args[0].GetDynamicBinding().GetDataType();
			}
			// The function name fills both name fields of the metadata; the data type code is the
			// only other value computed here.
			meta = new MetaInfo(-1, "", "", "", "", GetName(), GetName(), dataType, 0, 0, 0, 0, false, false, false, true, true, false, false, null, null, null);
			return new FunctionArgument(meta, null);
		}

		private bool isServerSide;
	}
}
