namespace App.Messaging {
internal class ProviderSettings {
  public string TypeName;

  public int Size;

  public int Scale;

  public bool IncludeSize = true;

  public bool IncludeScale = true;

  public string Prefix;

  public string Suffix;

  public string Parameters;

  public string Modifier;

  public string Extra;

  /// <summary>
  /// Holds type-name rendering settings; size and scale are written by default.
  /// </summary>
  public ProviderSettings() {}
}
}
