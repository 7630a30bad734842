namespace DataAccess
{
	/// <summary>
	/// The private key algorithm of a private key info (Pipeline).
	/// </summary>
	internal sealed class TextWriterHelper : ListViewAdapter
	{
	}

	/// <summary>
	/// The private key octets of a private key info (Pipeline).
	/// </summary>
	internal sealed class NullWriter : EncoderHolder
	{
	}
}
