using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
namespace DataAccess
{
	internal sealed partial class TrieCodec
	{
		internal sealed class ErrorHolder
		{
			internal System.Collections.Generic.IList<System.Exception> Errors;
		}
	}
}
