/*
 * Extends ICryptoTransform, so implementers also supply TransformBlock and TransformFinalBlock,
 * and adds an output-block getter and an IV setter.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess {
  internal interface ICryptoBlockTransform : ICryptoTransform, IDisposable {
     byte[] GetOutputBlock();
     void SetInitVector(byte[] iv);
  }
}
