/*
 * Configures HashAlgorithmBase for a 224-bit digest with its own eight starting words. Clone
 * creates a new instance and passes it to ႠႥ.
 */
using MelmeTro.Formatters;
using System;
using System.Security.Cryptography;

namespace DataAccess
{
  internal sealed class Sha512224Managed : HashAlgorithmBase
  {
    public Sha512224Managed()
    {
      this.HashSizeValue = 224;
      try
      {
        toupper.Ⴍ<HashAlgorithm>(this, 479, '\u01DB');
      }
      catch (Exception)
      {
      }
    }

    public override object Clone()
    {
      Sha512224Managed clone = new Sha512224Managed();
      this.ႠႥ(clone);
      return clone;
    }

    public override void Initialize()
    {
      // The base reset must run first; otherwise it could overwrite the eight words written below.
      base.Initialize();
      // All eight Ⴃ entries are replaced on every Initialize, so a reused instance starts from the
      // same values each time.
      this.Ⴃ[0] = 10105294471447203234ul;
      this.Ⴃ[1] = 8350123849800275158ul;
      this.Ⴃ[2] = 2160240930085379202ul;
      this.Ⴃ[3] = 7466358040605728719ul;
      this.Ⴃ[4] = 1111592415079452072ul;
      this.Ⴃ[5] = 8638871050018654530ul;
      this.Ⴃ[6] = 4583966954114332360ul;
      this.Ⴃ[7] = 1230299281376055969ul;
    }

    static Sha512224Managed()
    {
      QueryNormalizer2.RegisterResourceResolver();
    }
  }
}
