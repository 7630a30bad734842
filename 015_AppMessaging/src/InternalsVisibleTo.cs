// The tests reach the provider's internal classes (the data access layers, the script engine)
// where the public classes stop at the licence check; so does the example (examples/ShopExample).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ShopExample")]
