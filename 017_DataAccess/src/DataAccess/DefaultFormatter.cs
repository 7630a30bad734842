/*
 * A StreamFormatter preset to mode 19 with value type 4, a length-counted block.
 */
namespace DataAccess;

internal sealed class DefaultFormatter : StreamFormatter
{
  public DefaultFormatter() => this.Configure(19, 4);

  static DefaultFormatter() => QueryNormalizer2.RegisterResourceResolver();
}
