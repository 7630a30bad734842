/*
 * Bit flags for result handling, with helpers that each test one bit.
 */
using System;
namespace App.Messaging
{
	class ResultFlags
	{
    public const int None = 0;
    public const int Strict = 2;
    public const int Quoted = 4;
    public const int Nullable = 8;
    public const int Keyed = 16;
    
    public static bool IsStrict(int transforms)
    {
      // Any nonzero masked bit counts: for 6, which is Strict|Quoted, IsStrict and IsQuoted are
      // true and IsNullable is false.
      return (transforms & 0x2) > 0;
    }
    
    public static bool IsNullable(int transforms)
    {
      return (transforms & 0x8) > 0;
    }
    
    public static bool IsQuoted(int transforms)
    {
      return (transforms & 0x4) > 0;
    }
    
    public static bool IsKeyed(int transforms)
    {
      return (transforms & Keyed) > 0;
    }
  }
}
