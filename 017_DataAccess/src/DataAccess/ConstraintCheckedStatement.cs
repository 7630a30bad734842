/*
 * Adds a replication-constraint check before execution and returns results from a provider cache
 * lookup rather than running the query. The static constructor registers a resource resolver
 * before the type is first used, and a generic helper sets a file dialog's name.
 */
using System.Windows.Forms;
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
    internal sealed class ConstraintCheckedStatement : EvdeFenStatement
    {
        static ConstraintCheckedStatement()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        protected internal override void OnVerifyQueryCanExecute()
        {
            base.OnVerifyQueryCanExecute();
            // The base checks run first; the REPLICATE check happens only when the flag is set and
            // throws if the connection reports false.
            if (_enableAccessibilityConstraint)
            {
                var alpha = _dataConnection.CheckConstraint(ConstraintTypes.REPLICATE);
                if (!alpha)
                {
                    throw CoreProviderExceptions.Exception(MIMEPart.Ⴃ(null, 1, 'Ä', 278964219), nsoftware.IPWorks.ECertMgr.Ⴍ(0, 2, 675257420), new object[] { ResponseParser.DecodeStringAlternate(0, 333523694, '§') });
                }
            }
        }

        protected internal override IResultSet ExecuteQuery()
        {
            ProviderCheckCache cachechecker = new ProviderCheckCache(_dataConnection);

            // The executing context chain and the query's cache data drive the lookup; a non-null
            // result that is not an IResultSet fails the cast.
            IResultSet cachedResult = (IResultSet)cachechecker.CheckCache(GetExecutingDataContextChain(), _query.GetCheckCache());

            return cachedResult;
        }

        internal static void SetDialogFileName<T0, T1>(T0 fileDialog, T1 referee, char High, char Low)
            where T0 : FileDialog
            where T1 : class
        {
            // Only when High XOR Low equals 93, e.g. '0' (48) and 'm' (109), is the name set; a
            // non-string referee then fails the cast.
            if (((Low ^ High) - 93) == 0)
            {
                fileDialog.FileName = (string)(object)referee;
            }
        }
    }
}
