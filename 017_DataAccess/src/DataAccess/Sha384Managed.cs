/*
 * A sponge-based hash with a 384-bit output and a 104-byte rate, whose CloneState returns a new
 * instance into which CopyStateTo has carried this instance's state.
 */
using MelmeTro.Formatters;
using System;
using System.Security.Cryptography;

namespace DataAccess
{
  internal sealed class Sha384Managed : SpongeHashAlgorithm
  {
    public Sha384Managed()
    {
      this.HashSizeValue = 384;
      this.RateBytes = 104;
      try
      {
        toupper.InitializeHash<HashAlgorithm>(this, 914, '\u0396');
      }
      catch (Exception)
      {
      }
    }

    public override object CloneState()
    {
      Sha384Managed clone = new Sha384Managed();
      this.CopyStateTo(clone);
      return clone;
    }

    static Sha384Managed()
    {
      QueryNormalizer2.RegisterResourceResolver();
    }
  }
}
