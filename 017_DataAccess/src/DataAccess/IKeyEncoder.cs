namespace DataAccess {
  /// <summary>
  /// A private key (its parts come from the interfaces beside it).
  /// </summary>
  internal interface IKeyEncoder {
  }
}
