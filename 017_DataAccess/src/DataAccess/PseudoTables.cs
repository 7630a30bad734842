/*
 * Declares three pseudo-table types over PseudoTableCore that behave the same way: each static
 * constructor registers the QueryNormalizer2 resource resolver before the type is first used, and
 * each sends every pushed result set to PushNonQueryResultSet. Two of them nest field-only holder
 * types.
 */
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{

internal sealed class NonQueryPseudoTable : PseudoTableCore
{
    static NonQueryPseudoTable()
    {
        QueryNormalizer2.RegisterResourceResolver();
    }

    /// <summary>
    /// Every result set, whatever it holds, takes the base class's non-query path.
    /// </summary>
    protected internal override void PushResultSet(IResultSet rs)
    {
        PushNonQueryResultSet(rs);
    }
}

internal sealed class SchemaPseudoTable : PseudoTableCore
{
    static SchemaPseudoTable()
    {
        QueryNormalizer2.RegisterResourceResolver();
    }

    protected internal override void PushResultSet(IResultSet rs)
    {
        PushNonQueryResultSet(rs);
    }

    internal sealed class SchemaHolder
    {
        internal RsaSession Schema;
    }
}

internal sealed class FtpPseudoTable : PseudoTableCore
{
    static FtpPseudoTable()
    {
        QueryNormalizer2.RegisterResourceResolver();
    }

    protected internal override void PushResultSet(IResultSet rs)
    {
        PushNonQueryResultSet(rs);
    }

    internal sealed class FtpContext
    {
        internal CommandExecutor Session;
        internal nsoftware.IPWorks.IEFTPEvents Events;
    }

    /// <summary>
    /// Auto layout lets the runtime reorder these fields, so this struct must not be handed to
    /// native code that expects a fixed layout.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    internal struct FtpTransferBuffers
    {
        internal int[] Buffer;
        internal string RemoteName;
        internal string LocalName;
        internal int[] Lengths;
    }
}
}
