/*
 * Reads an EC key from DER data and resolves the curve either from explicit domain parameters or
 * from a named identifier. It then hands the key bytes, the passphrase and the curve name to b.
 */
using System;
namespace App.Caching
{
        internal sealed class EcKeyWithCurveReader : EcBase
        {
            public EcKeyWithCurveReader(byte[] data, string passphrase)
            {
                DerReader reader = new DerReader(data);
                try
                {
                    reader.U();
                    reader.w();
                }
                catch (System.Exception)
                {
                    string str = "Error decoding key: password was incorrect.";
                    throw new CryptoException(280, str);
                }
                byte[] value = reader.kk();
                // If this test fails, the constructor returns without calling b, and no key data
                // is loaded.
                bool flag = (reader.c() & 16) == 16;
                if (flag)
                {
                    DerReader innerReader = new DerReader(value);
                    innerReader.kX();
                    string text = null;
                    // Explicit parameters are turned into a curve id with EcKeyBase.GetCurveId and
                    // then into a name; otherwise the next identifier string is used directly as
                    // the name.
                    bool flag3 = (innerReader.kS() & 16) == 16;
                    if (flag3)
                    {
                        EcDomainParams parameters = EcBase.G(innerReader.kk());
                        text = EcCurveNames.X(EcKeyBase.GetCurveId(parameters));
                    }
                    else
                    {
                        text = innerReader.kX();
                    }
                    value = reader.kk();
                    this.b(value, passphrase, text);
                }
            }
        }
}
