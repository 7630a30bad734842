namespace DataAccess
{
	/// <summary>
	/// Holder of one flag, kept by streams, parsers, sessions and operators. Most keep it under the
	/// name flag; the others name it for what it means to them, and every such name is the
	/// same flag.
	/// </summary>
	internal sealed class FormatterStateHolder
	{
		internal sealed class ConnectionStateFlags
		{
			internal bool flag;

			internal bool Enabled { get { return flag; } set { flag = value; } }

			internal bool IsSet { get { return flag; } set { flag = value; } }

			internal bool Active { get { return flag; } set { flag = value; } }

			internal bool Started { get { return flag; } set { flag = value; } }

			internal bool ExcludeMarked { get { return flag; } set { flag = value; } }

			internal bool Grouped { get { return flag; } set { flag = value; } }
		}
	}
}
