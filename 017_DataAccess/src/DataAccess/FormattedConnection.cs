/*
 * A SecureKeyedHashBase subclass whose constructors only pass a computed name and an optional key
 * to the base.
 */
namespace DataAccess
{
	internal sealed class FormattedConnection : SecureKeyedHashBase
	{
		public FormattedConnection() : this(null)
		{
		}

		public FormattedConnection(byte[] key) : base(MelmeTro.Formatters.toitalic.Ⴃ(991511228, 'X', 6), key)
		{
		}

		static FormattedConnection()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
