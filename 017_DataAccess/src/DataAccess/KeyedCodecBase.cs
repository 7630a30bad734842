using System;

namespace DataAccess
{
    internal abstract class KeyedCodecBase: CodecBase
    {
            internal sealed class OptionSet
            {
                internal MelmeTro.core.j2cs.JavaVector<MelmeTro.core.Option> Options;
            }

            protected internal BigNumber4 PrimaryKey = null;
            protected internal BigNumber4 SecondaryKey = null;
            protected internal BigNumber4 EncryptedKey = null;

            protected internal BigNumber4 SignKey = null;
            protected internal BigNumber4 HashKey = null;
            protected internal BigNumber4 TagKey = null;
            protected internal BigNumber4 NonceKey = null;
            protected internal BigNumber4 IvKey = null;

            
            protected internal KeyedCodecBase()
            {
            
                Version = 1;
            }


            /// <summary>
            /// Requires PrimaryKey and at least one of SecondaryKey or EncryptedKey; otherwise
            /// throws before any parsing.
            /// </summary>
            protected internal void InitializeKeys(string tag)
            {
                SqlExpression2 codec;
                if (PrimaryKey == null)
                    throw new ProtocolException(280, (string) (ResponseParser.DecodeStringAlternate(5, 333547569, '¥')));

                if (SecondaryKey == null && EncryptedKey == null)
                    throw new ProtocolException(280, (string) (MelmeTro.Formatters.toitalic.DecodeString(991517417, 'ã', 6)));
                try
                {
                    // Footer is set only when SecondaryKey is present and Header only when
                    // EncryptedKey is present, so either can stay null.
                    codec = CodecBase.CreateCodec(nsoftware.IPWorks.ECertMgr.DecodeString(14, 6, 675227303), tag);
                    if (SecondaryKey != null)
                    {
                        Footer = codec.Visit(
                            new BinaryExpression(PrimaryKey, SecondaryKey));
                    }

                    if (EncryptedKey != null)
                    {
                        // Without SecondaryKey, SignKey and HashKey, only the two-part form from
                        // PrimaryKey and EncryptedKey can be built.
                        if (SecondaryKey == null || SignKey == null || HashKey == null)
                        {
                            Header = codec.Render(
                                new ResourceApplier(PrimaryKey, EncryptedKey));
                        }
                        else
                        {
                            // Missing parts are derived from the others, for example EncryptedKey
                            // 7 and SignKey 5 give TagKey 7 mod 4 = 3.
                            if (TagKey == null)
                                TagKey = EncryptedKey.Mod(SignKey.Subtract(BigNumber4.One));
                            if (NonceKey == null)
                                NonceKey = EncryptedKey.Mod(HashKey.Subtract(BigNumber4.One));
                            // ModInverse throws when HashKey and SignKey share a factor; that
                            // lands in the catch below.
                            if (IvKey == null)
                                IvKey = HashKey.ModInverse(SignKey);
                            Header = codec.Render(
                                new MultiPartExpression(PrimaryKey, SecondaryKey, EncryptedKey, SignKey, HashKey, TagKey, NonceKey, IvKey));
                        }
                    }
                }
                catch (System.Exception)
                {
                    // Every failure here, including parse or derivation errors, is reported as the
                    // same ProtocolException.
                    throw new ProtocolException(280, ((string) (ReturnValueCommand.DecodeTableEntry(1079439455, 23, 0, 12L))));
                }
            }

            /// <summary>
            /// Returns the bit length of PrimaryKey, or 0 when it is unset.
            /// </summary>
            public override int GetFlags()
            {
                int flags = default(int);
                if (PrimaryKey != null)
                    flags = PrimaryKey.BitLength();
                else
                    flags = 0;
                return flags;
            }

    }
}
