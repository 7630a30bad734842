/*
 * Holds one piece of an SQL criterion as text, together with a three-state known result (true,
 * false or unknown), a flag for whether it can be pushed, a keep-sliced flag and an optional
 * variable range. CombineAnd and CombineOr merge two slices. They take a short cut when a result
 * is already known, and otherwise join both texts in parentheses. CombineAnd can also merge
 * same-dimension ranges into one criterion, or find that the conjunction is empty. Negate changes
 * the instance in place and returns it.
 */
using System;

using Community.CsharpSqlite.SQLiteClient;
using nsoftware.IPWorks;
using nsoftware.IPWorksSSH;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.Formatters;


namespace execmodel
{
	public  class OrSlice 
	{
		private bool isPushable;
		private string criteriaChunk;
		private System.Nullable<bool> knownResult;
		private bool keepSliced;
		private VariableRange variableRange;
		public  OrSlice(bool isPushable, string criteriaChunk, System.Nullable
			<bool> knownResult, bool keepSliced, VariableRange variableRange)
		{
			this.isPushable = isPushable;
			this.criteriaChunk = criteriaChunk;
			// An empty chunk becomes "1=1", which always holds, so a joined text such as "(x) AND
			// (1=1)" is still valid SQL.
			if (Utilities.IsNullOrEmpty__(this.criteriaChunk))
			{
				this.criteriaChunk = "1=1";
			}
			this.knownResult = knownResult;
			this.keepSliced = keepSliced;
			this.variableRange = (VariableRange)variableRange;
		}

		public System.Nullable<bool> GetKnownResult()
		{
			return knownResult;
		}

		public string GetSqlChunk()
		{
			return criteriaChunk;
		}

		public bool IsValidToPush()
		{
			return isPushable;
		}

		public bool IsResultUnknown()
		{
			return !knownResult.HasValue;
		}

		public bool IsResultFalse()
		{
			return knownResult.HasValue && knownResult.Equals(false);
		}

		public bool IsResultTrue()
		{
			return knownResult.HasValue && knownResult.Equals(true);
		}

		public OrSlice CombineAnd(OrSlice rightSlice, IQueryContext queryContext
			)
		{
			string @out = null;
			System.Nullable<bool> resultOut = null;
			bool validityOut;
			bool keepSlicedOut;
			// AND table: true AND unknown returns the right slice unchanged. True AND a known
			// value takes the right slice's value, so true AND false gives false, but a new
			// combined text is still built.
			if (IsResultTrue())
			{
				if (rightSlice.IsResultUnknown())
				{
					return rightSlice;
				}
				resultOut = rightSlice.knownResult;
			}
			else
			{
				if (rightSlice.IsResultTrue())
				{
					if (IsResultUnknown())
					{
						return this;
					}
					resultOut = knownResult;
				}
				else
				{
					// A false on either side forces false. Unknown AND unknown leaves resultOut
					// null.
					if (IsResultFalse() || rightSlice.IsResultFalse())
					{
						resultOut = false;
					}
				}
			}
			validityOut = IsValidToPush() && rightSlice.IsValidToPush();
			keepSlicedOut = keepSliced || rightSlice.keepSliced;
			MelmeTro.core.j2cs.JavaArrayList<AndBoundaries> mergedRange = null;
			// Ranges are merged only while the outcome is still unknown and both sides can be
			// pushed.
			if (!resultOut.HasValue && validityOut)
			{
				if (this.variableRange != null && rightSlice.variableRange != null && this.variableRange
					.IsSameDimension(rightSlice.variableRange))
				{
					mergedRange = this.variableRange.MultiplyWithRange(rightSlice.variableRange, BoundaryStatus
						.ValuePropagation, queryContext.GetMetaDataHandler());
				}
				if (mergedRange is VariableRange)
				{
					// An empty merged range means no row can match, so the conjunction is known to
					// be false.
					if (((VariableRange)mergedRange).IsEmptyRange())
					{
						resultOut = false;
						if (ExecModel.ToTrace)
						{
							System.Console.Error.WriteLine("Set MergedRange to False (empty set)");
						}
					}
					else
					{
						@out = "(" + ((VariableRange)mergedRange).BuildCriteria() + ")";
						if (ExecModel.ToTrace)
						{
							string thisChunk = GetSqlChunk();
							string rightChunk = rightSlice.GetSqlChunk();
							if (!Utilities.EqualsIgnoreCase__(@out, string.Concat(new 
								string[] { "(", thisChunk, ") AND (", rightChunk, ")" }))
								 && !Utilities.EqualsIgnoreCase__(@out, string.Concat(new 
								string[] { "(", rightChunk, ") AND (", thisChunk, ")" }))
								)
							{
								System.Console.Error.WriteLine("New Value of merged criteria "
									 + @out);
							}
						}
					}
				}
			}
			// Falls back to plain text joining when no merged range produced a criterion.
			if (@out == null)
			{
				@out = string.Concat(new string[] { "(", this.GetSqlChunk(), ") AND (", rightSlice
					.GetSqlChunk(), ")" });
			}
			OrSlice andOutSlice;
			andOutSlice = new OrSlice(validityOut, @out, resultOut, keepSlicedOut, (VariableRange)mergedRange);
			return andOutSlice;
		}

		public OrSlice CombineOr(OrSlice rightSlice, bool forceJoining)
		{
			System.Nullable<bool> @out = null;
			// Returns null when either side must stay sliced and joining is not forced, so callers
			// must handle null.
			if (!forceJoining && (keepSliced || rightSlice.keepSliced))
			{
				return null;
			}
			// OR table: false OR unknown returns the right slice. False OR a known value takes
			// that value. True on either side gives true.
			if (IsResultFalse())
			{
				if (rightSlice.IsResultUnknown())
				{
					return rightSlice;
				}
				@out = rightSlice.GetKnownResult();
			}
			else
			{
				if (rightSlice.IsResultFalse())
				{
					if (IsResultUnknown())
					{
						return this;
					}
					@out = GetKnownResult();
				}
				else
				{
					if (IsResultTrue() || rightSlice.IsResultTrue())
					{
						@out = true;
					}
				}
			}
			string thisChunk = GetSqlChunk();
			string rightChunk = rightSlice.GetSqlChunk();
			bool validity = IsValidToPush() && rightSlice.IsValidToPush();
			string combined = "(" + thisChunk + ") OR (" + rightChunk + ")";
			// The OR result drops both the range and the keep-sliced flag.
			return new OrSlice(validity, combined, @out, false, null);
		}

		public OrSlice Negate()
		{
			if (criteriaChunk != null)
			{
				string newChunk = "NOT (" + criteriaChunk + ")";
				criteriaChunk = newChunk;
			}
			// An unknown result stays unknown. Only known results flip.
			if (IsResultTrue())
			{
				knownResult = false;
			}
			else
			{
				if (IsResultFalse())
				{
					knownResult = true;
				}
			}
			return this;
		}

		/// <summary>
		/// Casts a to string and decodes it from Base64. b and c are not used.
		/// </summary>
		internal static byte[] ConvertBase64ToBytes<T0>(T0 a, short b, short c) where T0 : class
		{
			return System.Convert.FromBase64String((string)(object)a);
		}

		/// <summary>
		/// Compares e characters of a from offset b with c from offset d, ignoring case when f is
		/// true. g and h are not used.
		/// </summary>
		internal static int CompareStringRanges<T0, T1>(T1 a, int b, T0 c, int d, int e, bool f, int g, short h) where T0 : class where T1 : class
		{
			return string.Compare((string)(object)a, b, (string)(object)c, d, e, f);
		}
	}
}
