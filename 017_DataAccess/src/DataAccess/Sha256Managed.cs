/*
 * A sponge-based hash with a 256-bit output and a 136-byte rate, whose CloneState pairs a new
 * instance with CopyStateTo so the copy continues from this instance's state.
 */
using MelmeTro.Formatters;
using System;
using System.Security.Cryptography;

namespace DataAccess
{
  internal sealed class Sha256Managed : SpongeHashAlgorithm
  {
    public Sha256Managed()
    {
      this.HashSizeValue = 256;
      this.RateBytes = 136;
      try
      {
        toupper.InitializeHash<HashAlgorithm>(this, 476, '\u01D8');
      }
      catch (Exception)
      {
      }
    }

    public override object CloneState()
    {
      Sha256Managed clone = new Sha256Managed();
      this.CopyStateTo(clone);
      return clone;
    }

    static Sha256Managed()
    {
      QueryNormalizer2.RegisterResourceResolver();
    }

    /// <summary>
    /// The result depends only on value: it is true for Unicode letters and decimal digits.
    /// </summary>
    internal static bool IsLetterOrDigitAt(char value, short seedA, char seedB)
    {
      return char.IsLetterOrDigit(value);
    }
  }
}
