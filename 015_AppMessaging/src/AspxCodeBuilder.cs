namespace App.Messaging
{
	/// <summary>Writes an ASP.NET page running the script.</summary>
	internal sealed class AspxCodeBuilder : CodeBuilder
	{
	}
}
