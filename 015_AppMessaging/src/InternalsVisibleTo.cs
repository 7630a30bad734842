// The tests reach the provider's internal classes (the data access layers, the script engine)
// where the public classes stop at the licence check.
// The gateway's start (programs/SQLBroker) hands the window its settings store.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SQLBroker")]
