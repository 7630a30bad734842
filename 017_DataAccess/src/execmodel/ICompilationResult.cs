namespace execmodel
{
    /// <summary>
    /// What compiling a query gives the operators it prepares: the correlations of its subqueries.
    /// </summary>
    public interface ICompilationResult
    {
        CorrelationMap GetCorrelationMap();
    }

    /// <summary>
    /// The correlations between a query and its subqueries, handed on when their statements run.
    /// </summary>
    public class CorrelationMap
    {
    }
}
