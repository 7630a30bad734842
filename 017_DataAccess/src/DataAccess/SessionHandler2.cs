/*
 * Declares a sealed subclass of AppException that adds no members of its own.
 */
namespace DataAccess
{
	internal sealed class SessionHandler2 : AppException
	{
	}
}
