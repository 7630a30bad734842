namespace App.Messaging
{
	/// <summary>
	/// Names of the attributes passed to and read from the authorization handlers of a page, and
	/// of the request headers an auth token is read from.
	/// </summary>
	internal static class AuthFields
	{
		public const string User = "user";
		public const string Password = "password";
		public const string Roles = "roles";
		public const string Method = "method";
		public const string IpAddress = "ipaddress";
		public const string Script = "script";
		public const string AuthToken = "authtoken";
		public const string AuthTokenFromUrl = "authtokenfromurl";
		public const string AuthMethod = "authmethod";
		public const string AllowedUsers = "allowedusers";
		public const string AllowedRoles = "allowedroles";
		public const string Allow = "allow";
		public const string ErrorCode = "errorcode";
		public const string ErrorMessage = "errormessage";
		public const string EvdefenAuthToken = "x-evdefen-authtoken";
		public const string MelmeTroAuthToken = "x-melmetro-authtoken";
	}
}
