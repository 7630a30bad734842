namespace App.Messaging {
internal class ProviderSettings {
  public string TypeName;

  public int DataType;

  public int MaxSize;

  public bool IsFixed = true;

  public bool NoScale = true;

  public string CreateFormat;

  public string CreateParams;

  public string StandardTypeName;

  public string DefaultPrecision;

  public string DefaultScale;

  /// <summary>
  /// Describes one data type of a provider: its names, type code, maximum size, the format and
  /// parameters of its CREATE form, and its default precision and scale.
  /// </summary>
  public ProviderSettings() {}
}
}
