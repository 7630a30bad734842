// The tests reach the provider's internal classes (the data access layers, the script engine)
// where the public classes stop at the licence check.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
