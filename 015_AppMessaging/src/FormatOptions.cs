/*
 * Bit values for format options, combinable with bitwise OR.
 */
namespace App.Messaging
{
	class FormatOptions
	{
    public const int Trim = 1;
    public const int Escape = 512;
    public const int Upper = 4;
  }
}
