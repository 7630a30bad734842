namespace MelmeTro.Formatters
{
	public partial class arraysum
	{
		/// <summary>
		/// The response stream a buffered input stream reads from.
		/// </summary>
		internal sealed class Ⴐ
		{
			internal global::DataAccess.ResponseStream Ⴈ;
		}
	}
}
