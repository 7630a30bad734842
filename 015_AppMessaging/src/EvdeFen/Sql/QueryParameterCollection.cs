/*
 * A collection of QueryParameter objects whose Clone gives a new collection of cloned parameters,
 * sharing only the values.
 */
namespace EvdeFen.Sql
{
  public sealed class QueryParameterCollection : SqlCollection<QueryParameter>
  {
    public object Clone()
    {
      QueryParameterCollection newCollection = new QueryParameterCollection();

      foreach (QueryParameter param in this)
      {
        newCollection.Add((QueryParameter)param.Clone());
      }

      return newCollection;
    }
  }
}
