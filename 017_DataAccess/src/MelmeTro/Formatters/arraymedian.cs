using System;
using System.Collections.Generic;

namespace MelmeTro.Formatters
{
	internal partial class arraymedian
	{
		/// <summary>
		/// The error list a table-expression normalizer shares with its stages.
		/// </summary>
		internal sealed class PipelineContext
		{
			internal IList<Exception> Errors;
		}
	}
}
