namespace MelmeTro.core
{
	/// <summary>
	/// The provider's customized capabilities, which the connection loads by type name.
	/// </summary>
	public interface ICustomizedCapabilities
	{
	}
}
