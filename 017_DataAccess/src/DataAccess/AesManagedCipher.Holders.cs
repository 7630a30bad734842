using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
namespace DataAccess
{
	internal partial class AesManagedCipher
	{
    internal sealed class ExceptionListHolder
    {
      internal IList<Exception> Exceptions;

      internal ExceptionListHolder()
      {
      }
    }
	}
}
