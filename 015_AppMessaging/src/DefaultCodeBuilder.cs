namespace App.Messaging
{
	/// <summary>Writes the script's class as Java source with C# markers (/*# #*/).</summary>
	internal sealed class DefaultCodeBuilder : CodeBuilder
	{
	}
}
