namespace App.Messaging
{
	/// <summary>
	/// Names of the attributes that a page's authentication and authorization scripts receive and
	/// return (user, roles, token, allow, error …), and of the request headers that carry an auth
	/// token. An "@" before AuthToken names the token as a query parameter.
	/// </summary>
	internal static class AuthFields
	{
		public const string User = "user";
		public const string Roles = "roles";
		public const string Password = "password";
		public const string Method = "method";
		public const string AuthMethod = "authmethod";
		public const string IpAddress = "ipaddress";
		public const string Script = "script";
		public const string AuthToken = "authtoken";
		public const string AuthTokenFromUrl = "authtokenfromurl";
		public const string AllowedUsers = "allowedusers";
		public const string AllowedRoles = "allowedroles";
		public const string Allow = "allow";
		public const string ErrorMessage = "errormessage";
		public const string ErrorCode = "errorcode";
		public const string EvdefenAuthToken = "x-evdefen-authtoken";
		public const string MelmeTroAuthToken = "x-melmetro-authtoken";
	}
}
