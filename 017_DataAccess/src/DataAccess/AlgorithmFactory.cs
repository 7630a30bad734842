/*
 * Adapts a provider object, created from a type name, to the CryptoFactory interface by calling
 * its methods through reflection. Each list or create method hands a method name to InvokeMethod,
 * which capitalizes it, looks up an overload using types that TypeRouter resolves for the
 * arguments, and invokes it on the stored provider. Any failure on that path is rethrown as
 * CryptographicException. That is what lets GetCipherNames and CreateDigest fall back to
 * GetHashNames and CreateHash. The create methods pass a single string name through
 * InvokeWithArgument, which adds the requested kind and name to the error text.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Security.Cryptography;

namespace DataAccess
{
    internal sealed class AlgorithmFactory : CryptoFactory
    {
        /// <summary>
        /// The type name exactly as passed to the constructor, returned unchanged by
        /// GetProviderName.
        /// </summary>
        private string providerName;
        /// <summary>
        /// Target of every reflected call; assigned once in the constructor.
        /// </summary>
        private object provider;

        /// <summary>
        /// Runs once, before the first instance is created or any static member is used.
        /// </summary>
        static AlgorithmFactory()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public AlgorithmFactory(string typeName)
        {
            // Type.GetType returns null rather than throwing for a name it cannot resolve, and
            // that null is what ResolveType then receives.
            provider = CryptoFactory.ResolveType(Type.GetType(typeName));
            providerName = typeName;
        }

        /// <summary>
        /// Leaves the name unchanged when ClassifyCharacter accepts its first character. Otherwise
        /// it rebuilds the name from a replacement first character plus the rest from index 1.
        /// </summary>
        private static string Capitalize(string name)
        {
            // An empty name throws IndexOutOfRangeException here; inside InvokeMethod that is
            // caught and turned into CryptographicException.
            char first = name[0];
            if (!TDS.Core.TDS_ENVCHANGE.ClassifyCharacter(first, 709, '˗'))
            {
                name = string.Concat(PagedResultSet.PageBuffer2.MixChars(first, 'ǎ', 487), MelmeTro.core.j2cs.Converter.GetSubstring(name, 1));
            }

            return name;
        }

        private static object InvokeMethod(object target, string methodName, object[] arguments)
        {
            object result;
            try
            {
                // methodName is reassigned, so the error message in the catch reports the
                // capitalized name.
                methodName = Capitalize(methodName);
                Type[] argumentTypes = new Type[0];
                // With null arguments the type array stays empty, so GetMethod looks only for a
                // parameterless overload and Invoke receives null.
                if (arguments != null)
                {
                    argumentTypes = new Type[arguments.Length];
                    for (int i = 0; i < arguments.Length; i++)
                    {
                        argumentTypes[i] = TypeRouter.ResolveType(arguments[i], 853, 873);
                    }
                }

                Type targetType = TypeRouter.ResolveType(target, 729, 741);
                // GetMethod returns null when no public overload matches these argument types; the
                // Invoke call then throws, and the catch reports that as a CryptographicException.
                MethodInfo method = targetType.GetMethod(methodName, argumentTypes);
                result = method.Invoke(target, arguments);
            }
            catch (Exception)
            {
                throw new CryptographicException(MelmeTro.core.MIMEPart.DecodeString(null, 3, '1', 278921292) + methodName + ResponseParser.DecodeStringAlternate(4, 333545596, '\u001B'));
            }

            return result;
        }

        private static object InvokeWithArgument(object target, string methodName, string argument, string kind)
        {
            object result;
            try
            {
                // A CryptographicException from InvokeMethod is also caught and wrapped again.
                // Callers therefore see one message naming the kind and the requested name,
                // followed by the formatted inner failure.
                result = InvokeMethod(target, methodName, new object[] { argument });
            }
            catch (Exception ex)
            {
                throw new CryptographicException(string.Concat(new string[]
                {
                    MelmeTro.core.ConnectionOption.DecodeString(8, 1116046176, 7),
                    kind,
                    MelmeTro.Formatters.toitalic.DecodeString(991511360, '\u0001', 7),
                    argument,
                    MelmeTro.core.ConnectionOption.DecodeString(12, 1116039200, 1),
                    ProtocolException.FormatException(ex)
                }));
            }

            return result;
        }

        public override string GetProviderName()
        {
            return providerName;
        }

        public override IList GetSignatureNames()
        {
            // The cast sits outside InvokeMethod's try, so a provider result that is not an IList
            // surfaces as InvalidCastException rather than CryptographicException.
            return (IList)InvokeMethod(provider, ReturnValueCommand.DecodeTableEntry(1079441849, 19, 2, 3L), null);
        }

        public override IList GetHashNames()
        {
            return (IList)InvokeMethod(provider, StringResolver.DecodeString(0L, null, 994140050, 5), null);
        }

        public override IList GetCipherNames()
        {
            IList result;
            try
            {
                // Any CryptographicException, including a method missing from the provider, falls
                // back to the hash name list; if that call also fails, its exception propagates.
                result = (IList)InvokeMethod(provider, ResponseParser.DecodeStringFromTable(3, 851926932, '³'), null);
            }
            catch (CryptographicException)
            {
                result = GetHashNames();
            }

            return result;
        }

        public override IList GetKeyedHashNames()
        {
            return (IList)InvokeMethod(provider, ResponseParser.DecodeStringFromTable(1, 851926973, '\u0019'), null);
        }

        public override IList GetRandomNames()
        {
            return (IList)InvokeMethod(provider, MelmeTro.Formatters.toitalic.DecodeString(991511384, 'Ä', 2), null);
        }

        public override IList GetSymmetricNames()
        {
            return (IList)InvokeMethod(provider, MelmeTro.core.ConnectionOption.DecodeString(5, 1116046214, 1), null);
        }

        public override AsymmetricAlgorithm CreateAsymmetric(string name)
        {
            // The last argument is used only in the error text built by InvokeWithArgument.
            return (AsymmetricAlgorithm)InvokeWithArgument(provider, nsoftware.IPWorks.ECertMgr.DecodeString(6, 6, 675227390), name, MelmeTro.core.ConnectionOption.DecodeString(14, 1116046265, 5));
        }

        public override HashAlgorithm CreateHash(string name)
        {
            return (HashAlgorithm)InvokeWithArgument(provider, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.j2cs.JavaArrayList<>), 5, 1094128592), name, nsoftware.IPWorks.ECertMgr.DecodeString(8, 4, 675225877));
        }

        public override HashAlgorithm CreateDigest(string name)
        {
            HashAlgorithm result;
            try
            {
                // Any failure here falls back to CreateHash with the same name, and an exception
                // from CreateHash is not caught.
                result = (HashAlgorithm)InvokeWithArgument(provider, TDS.Core.TDS_Token.DecodeCachedString(typeof(ValueConverter3), 1, 1094128596), name, ResponseParser.DecodeStringAlternate(7, 333545491, '\u007F'));
            }
            catch (CryptographicException)
            {
                result = CreateHash(name);
            }

            return result;
        }

        public override KeyedHashAlgorithm CreateKeyedHash(string name)
        {
            return (KeyedHashAlgorithm)InvokeWithArgument(provider, MelmeTro.core.MIMEPart.DecodeString(null, 5, 'Ò', 278921383), name, ResponseParser.DecodeStringAlternate(7, 333545486, '+'));
        }

        public override RandomNumberGenerator CreateRandomGenerator(string name)
        {
            return (RandomNumberGenerator)InvokeWithArgument(provider, ReturnValueCommand.DecodeTableEntry(1079441877, 1, 0, 7L), name, MelmeTro.core.MIMEPart.DecodeString(null, 1, '®', 278921355));
        }

        public override SymmetricAlgorithm CreateSymmetric(string name)
        {
            return (SymmetricAlgorithm)InvokeWithArgument(provider, StringResolver.DecodeString(9L, null, 994140085, 1), name, MelmeTro.core.ConnectionOption.DecodeString(8, 1116046271, 3));
        }
    }
}
