/*
 * A Sha512Hasher variant reporting a 256-bit hash size, whose Initialize swaps the base starting
 * state for its own eight fixed 64-bit words. Duplicate makes a new instance and copies state into
 * it through CopyStateTo.
 */
using MelmeTro.Formatters;
using System;
using System.Security.Cryptography;

namespace DataAccess
{
  internal sealed class Sha512256Managed : Sha512Hasher
  {
    public Sha512256Managed()
    {
      this.HashSizeValue = 256;
      try
      {
        toupper.InitializeHash<HashAlgorithm>(this, 696, '\u02BC');
      }
      catch (Exception)
      {
      }
    }

    public override object Duplicate()
    {
      Sha512256Managed clone = new Sha512256Managed();
      // The new instance's constructor has already run, so this state lands on top of whatever it
      // set up.
      this.CopyStateTo(clone);
      return clone;
    }

    public override void Initialize()
    {
      // This must precede the assignments below, or the base reset would undo them.
      base.Initialize();
      this.HashState[0] = 2463787394917988140ul;
      this.HashState[1] = 11481187982095705282ul;
      this.HashState[2] = 2563595384472711505ul;
      this.HashState[3] = 10824532655140301501ul;
      this.HashState[4] = 10819967247969091555ul;
      this.HashState[5] = 13717434660681038226ul;
      this.HashState[6] = 3098927326965381290ul;
      this.HashState[7] = 1060366662362279074ul;
    }

    static Sha512256Managed()
    {
      QueryNormalizer2.RegisterResourceResolver();
    }
  }
}
