using System.Runtime.CompilerServices;

// The tests and the example start behind the beta-expiry check, through the command's plan and
// session, which are internal.
[assembly: InternalsVisibleTo("Tests")]
[assembly: InternalsVisibleTo("ShopExample")]
