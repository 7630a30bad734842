/*
 * Keeps every AccessDialect rule but reports JetProviderName and copies itself as JetDialect.
 */
namespace App.Messaging
{
	internal sealed class JetDialect : AccessDialect
	{
		public const string JetProviderName = "Microsoft.Jet.OLEDB.4.0";

		public override string GetDefaultProviderName()
		{
			return JetProviderName;
		}
		protected internal override ProviderBase CreateInstance()
		{
			return new JetDialect();
		}
	}
}
