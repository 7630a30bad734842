/*
 * Extends ICryptoTransform with a whole-output getter and an input setter.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess {
  internal interface ICryptoStreamTransform : ICryptoTransform, IDisposable {
     byte[] GetOutput();
     void SetInput(byte[] input);
  }
}
