/*
 * Result target that takes a FeedContext and a BufferedWriter and returns result text.
 */
namespace DataAccess {
  internal interface IResultTarget {
     void SetSession(FeedContext context);
     void SetContext(BufferedWriter writer);
     string GetResultText();
  }
}
