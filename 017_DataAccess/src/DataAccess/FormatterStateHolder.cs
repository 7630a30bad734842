namespace DataAccess
{
	/// <summary>
	/// Holder of one flag, kept by streams, parsers, sessions and operators. Most keep it under the
	/// obfuscated name Ⴐ; the others name it for what it means to them, and every such name is the
	/// same flag.
	/// </summary>
	internal sealed class FormatterStateHolder
	{
		internal sealed class ConnectionStateFlags
		{
			internal bool Ⴐ;

			internal bool Enabled { get { return Ⴐ; } set { Ⴐ = value; } }

			internal bool IsSet { get { return Ⴐ; } set { Ⴐ = value; } }

			internal bool Active { get { return Ⴐ; } set { Ⴐ = value; } }

			internal bool Started { get { return Ⴐ; } set { Ⴐ = value; } }

			internal bool ExcludeMarked { get { return Ⴐ; } set { Ⴐ = value; } }

			internal bool Grouped { get { return Ⴐ; } set { Ⴐ = value; } }
		}
	}
}
