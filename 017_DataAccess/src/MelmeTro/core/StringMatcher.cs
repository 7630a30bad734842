using App.Messaging;

namespace MelmeTro.core
{
	/// <summary>
	/// Wildcard matching ('*' any run, '?' one character, '&lt;...&gt;' character classes): the
	/// static Match and MatchIgnoreCase of App.Messaging.WildcardMatcher.
	/// </summary>
	internal class StringMatcher : WildcardMatcher
	{
	}
}
