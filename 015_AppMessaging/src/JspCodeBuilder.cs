namespace App.Messaging
{
	/// <summary>Writes a JSP page running the script.</summary>
	internal sealed class JspCodeBuilder : CodeBuilder
	{
	}
}
