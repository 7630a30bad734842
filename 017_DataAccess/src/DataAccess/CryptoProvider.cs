/*
 * Keeps one process-wide current CryptoProvider. It starts as a CryptoAlgorithmRegistry, created
 * in the static constructor after the resource resolver is registered, and can be replaced later
 * through ResolveInstance or InitializeFromFlag. ResolveInstance accepts either a ready provider
 * or a name string, and the name chooses a registry, a factory or an AlgorithmProvider built from
 * that name. Subclasses supply the name lists and the algorithm constructors. The base class adds
 * case-insensitive name checks that report false whenever listing or comparing fails.
 */
namespace DataAccess
{
    using System;
    using System.Collections;
    using System.Security.Cryptography;

    internal abstract class CryptoProvider
    {
        private static CryptoProvider current;
        internal IList Items;
        internal ArrayList Providers;
        internal ArrayList Filters;
        internal ArrayList Rules;
        internal ArrayList Exclusions;

        static CryptoProvider()
        {
            // The static constructor runs once, before any static member is used, so this
            // registration always happens before current is first assigned.
            QueryNormalizer2.RegisterResourceResolver();
            current = new CryptoAlgorithmRegistry();
        }

        protected CryptoProvider()
        {
        }

        public static object CreateFromType(Type a)
        {
            object b = MelmeTro.core.CustomizedSchemaDataContext.CreateInstance<Type>(a, 139, 186);
            return b;
        }

        public static void InitializeFromFlag(bool a)
        {
            // Passing true installs a new CryptoAlgorithmFactory and false a new
            // CryptoAlgorithmRegistry, since CreateInstance picks one of the two.
            ResolveInstance(CreateInstance(a));
        }

        /// <summary>
        /// An argument that is neither a CryptoProvider nor a string, null included, returns
        /// without touching current.
        /// </summary>
        public static void ResolveInstance(object a)
        {
            if (a is CryptoProvider)
            {
                current = (CryptoProvider) a;
                return;
            }
            string name = a as string;
            if (name == null)
            {
                return;
            }
            // A check that yields zero, or a case-insensitive match with the registry's
            // DefaultName, installs a fresh registry.
            if (execmodel.ExistsExecutor.ParseOrLength<string>(name, 642, 694) == 0 || StringDecoder.EqualsIgnoreCase(name, CryptoAlgorithmRegistry.DefaultName))
            {
                current = new CryptoAlgorithmRegistry();
            }
            else if (StringDecoder.EqualsIgnoreCase(name, ReturnValueCommand.DecodeTableEntry(1079441762, 2, 4, 3L)))
            {
                current = new CryptoAlgorithmFactory();
            }
            else
            {
                // Any name not matched above goes to AlgorithmProvider. If its constructor throws,
                // the error is rethrown as an AppException that carries the original exception and
                // its message, and current keeps its previous value.
                try
                {
                    current = new AlgorithmProvider(name);
                }
                catch (System.Exception exception)
                {
                    throw new AppException(exception, 202, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(10, 1116046142, 1), AppException.GetMessage(exception), 148, 130));
                }
            }
        }

        public static CryptoProvider GetInstance()
        {
            // Every assignment to current stores a non-null object, so this returns non-null once
            // the static constructor has finished.
            return current;
        }

        public static CryptoProvider CreateInstance(bool a)
        {
            if (a)
            {
                return new CryptoAlgorithmFactory();
            }
            return new CryptoAlgorithmRegistry();
        }

        public abstract string GetProviderName();
        public abstract IList GetReservedNames();
        public abstract IList GetBlockedNames();
        public abstract IList GetAllowedNames();
        public abstract IList GetDeniedNames();
        public abstract IList GetTrustedNames();
        public abstract IList GetExcludedNames();
        public abstract AsymmetricAlgorithm CreateAsymmetric(string name);
        public abstract HashAlgorithm CreateHash(string name);
        public abstract HashAlgorithm CreateDigest(string name);
        public abstract KeyedHashAlgorithm CreateKeyedHash(string name);
        public abstract RandomNumberGenerator CreateRandom(string name);
        public abstract SymmetricAlgorithm CreateSymmetric(string name);

        /// <summary>
        /// Linear scan with case-insensitive comparison, so an empty list gives false. A null list
        /// or a non-string element throws, and the public callers turn that into false.
        /// </summary>
        private bool ContainsName(IList a, string b)
        {
            for (int num = 0; num < a.Count; num++)
            {
                if (CryptoHelpers.EqualsIgnoreCase(b, (string) a[num]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Any exception from GetReservedNames or the scan yields false, so false means "not
        /// reserved or not checkable".
        /// </summary>
        public bool IsReservedName(string a)
        {
            bool flag;
            try
            {
                flag = this.ContainsName(this.GetReservedNames(), a);
            }
            catch (System.Exception)
            {
                flag = false;
            }
            return flag;
        }

        public bool IsDeniedName(string a)
        {
            bool flag;
            try
            {
                flag = this.ContainsName(this.GetDeniedNames(), a);
            }
            catch (System.Exception)
            {
                flag = false;
            }
            return flag;
        }

        public bool IsExcludedName(string a)
        {
            bool flag;
            try
            {
                flag = this.ContainsName(this.GetExcludedNames(), a);
            }
            catch (System.Exception)
            {
                flag = false;
            }
            return flag;
        }
    }
}
