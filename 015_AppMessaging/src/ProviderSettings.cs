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

  // the short names some providers set them under
  public string v { get { return TypeName; } set { TypeName = value; } }
  public int R { get { return DataType; } set { DataType = value; } }
  public int w { get { return MaxSize; } set { MaxSize = value; } }
  public string N { get { return CreateFormat; } set { CreateFormat = value; } }
  public string o { get { return CreateParams; } set { CreateParams = value; } }
  public string t { get { return StandardTypeName; } set { StandardTypeName = value; } }
  public bool aef { get { return IsFixed; } set { IsFixed = value; } }
  public bool h { get { return NoScale; } set { NoScale = value; } }
  public string E { get { return DefaultPrecision; } set { DefaultPrecision = value; } }
  public string g { get { return DefaultScale; } set { DefaultScale = value; } }

  /// <summary>
  /// Describes one data type of a provider: its names, type code, maximum size, the format and
  /// parameters of its CREATE form, and its default precision and scale.
  /// </summary>
  public ProviderSettings() {}
}
}
