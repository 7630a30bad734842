namespace DataAccess {
  /// <summary>
  /// A public key (its parts come from the interfaces beside it).
  /// </summary>
  internal interface IKeyBlob {
  }
}
