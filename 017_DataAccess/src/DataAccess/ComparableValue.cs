namespace DataAccess {
  /// <summary>
  /// A public key of the BigNumber key kinds (its parts come from the interfaces beside it).
  /// </summary>
  internal interface ComparableValue : IBlockPayloadSource {
  }
}
