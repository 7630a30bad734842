namespace DataAccess {
  /// <summary>
  /// A private key of the BigNumber key kinds (its parts come from the interfaces beside it).
  /// </summary>
  internal interface ValueReader : IBlockPayloadSource {
  }
}
