/*
 * Immutable holder for a page token, set at construction and returned unchanged.
 */
namespace EvdeFen.Sql
{
  public class PageInfo
  {
    private readonly string _pageToken;

    public PageInfo(string pageToken)
    {
      _pageToken = pageToken;
    }

    public string GetPageToken()
    {
      return _pageToken;
    }

  }
}
