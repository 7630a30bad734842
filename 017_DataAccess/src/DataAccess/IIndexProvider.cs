/*
 * Single-method contract that returns a ReaderState as the index.
 */
namespace DataAccess {
  internal interface IIndexProvider {
     ReaderState GetIndex();
  }
}
