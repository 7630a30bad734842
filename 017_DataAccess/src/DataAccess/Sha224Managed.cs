/*
 * A sponge-based hash with a 224-bit output and a 144-byte rate, whose CloneState returns a new
 * instance into which CopyStateTo has carried this instance's state.
 */
using MelmeTro.Formatters;
using System;
using System.Security.Cryptography;

namespace DataAccess
{
  internal sealed class Sha224Managed : SpongeHashAlgorithm
  {
    public Sha224Managed()
    {
      this.HashSizeValue = 224;
      this.RateBytes = 144;
      try
      {
        toupper.InitializeHash<HashAlgorithm>(this, 712, '\u02CC');
      }
      catch (Exception)
      {
      }
    }

    public override object CloneState()
    {
      Sha224Managed clone = new Sha224Managed();
      this.CopyStateTo(clone);
      return clone;
    }

    static Sha224Managed()
    {
      QueryNormalizer2.RegisterResourceResolver();
    }
  }
}
