/*
 * A Sha512Hasher variant reporting a 224-bit hash size, whose Initialize replaces the base
 * starting state with eight fixed 64-bit words. Duplicate builds a new instance and lets
 * CopyStateTo carry this one's state into it.
 */
using MelmeTro.Formatters;
using System;
using System.Security.Cryptography;

namespace DataAccess
{
  internal sealed class Sha512224Managed : Sha512Hasher
  {
    public Sha512224Managed()
    {
      this.HashSizeValue = 224;
      try
      {
        toupper.InitializeHash<HashAlgorithm>(this, 479, '\u01DB');
      }
      catch (Exception)
      {
      }
    }

    public override object Duplicate()
    {
      Sha512224Managed clone = new Sha512224Managed();
      this.CopyStateTo(clone);
      return clone;
    }

    public override void Initialize()
    {
      // The base call runs first so the fixed words below overwrite its starting state; in the
      // opposite order the base values would remain.
      base.Initialize();
      this.HashState[0] = 10105294471447203234ul;
      this.HashState[1] = 8350123849800275158ul;
      this.HashState[2] = 2160240930085379202ul;
      this.HashState[3] = 7466358040605728719ul;
      this.HashState[4] = 1111592415079452072ul;
      this.HashState[5] = 8638871050018654530ul;
      this.HashState[6] = 4583966954114332360ul;
      this.HashState[7] = 1230299281376055969ul;
    }

    static Sha512224Managed()
    {
      QueryNormalizer2.RegisterResourceResolver();
    }
  }
}
