/*
 * Provides a SQL function that turns a numeric type code into a type name by looking it up in a
 * fixed table. The static constructor first calls QueryNormalizer2.RegisterResourceResolver, then
 * fills a shared hashtable whose keys are texts built from integer codes and whose values come
 * from various string helpers. Evaluate converts its first argument into key text of the same kind
 * and returns the table's entry for it, so the key format used when filling and when looking up
 * must agree.
 */
namespace DataAccess {
using System;
using MelmeTro.core;
using MelmeTro.core.j2cs;

internal sealed class TypeMappingFunction : FunctionBase {
  /// <summary>
  /// Shared by every instance and filled once in the static constructor; Evaluate only reads it.
  /// </summary>
  private static readonly JavaHashtable<string, string> typeNames;
  static TypeMappingFunction() {
    // Runs before any helper below is called, so the resolver is registered before the key and
    // value texts are produced.
    QueryNormalizer2.RegisterResourceResolver();
    typeNames = new JavaHashtable<string, string>();
    typeNames.Put(SubExpressionWrapper.ToText<object>(34, '̝', 862), ResponseParser.DecodeStringAlternate(2, 333521717, '\r'));
    typeNames.Put(SubExpressionWrapper.ToText<object>(35, '̦', 869), MelmeTro.Formatters.toitalic.Ⴃ(991544983, 'ß', 7));
    typeNames.Put(SubExpressionWrapper.ToText<object>(36, 'ͣ', 800), DaemonDataSourceFactory.ResolveName('\r', 7, 1485129227, typeof(MelmeTro.Formatters.regexmatch)));
    typeNames.Put(SubExpressionWrapper.ToText<object>(40, 'ʒ', 721), MelmeTro.core.ConnectionOption.DecodeString(5, 1116023043, 2));
    typeNames.Put(SubExpressionWrapper.ToText<object>(41, 'ʔ', 727), DaemonDataSourceFactory.ResolveName('#', 5, 1485127721, typeof(MelmeTro.Formatters.tsvescape)));
    typeNames.Put(SubExpressionWrapper.ToText<object>(42, 'ä', 167), ResponseParser.DecodeStringFromTable(5, 851967798, 'Ã'));
    typeNames.Put(SubExpressionWrapper.ToText<object>(43, 'ΰ', 1011), ResponseParser.DecodeStringAlternate(6, 333522826, '\u001B'));
    typeNames.Put(SubExpressionWrapper.ToText<object>(48, '¥', 230), StringResolver.DecodeString(14L, null, 994149536, 8));
    typeNames.Put(SubExpressionWrapper.ToText<object>(52, 'Ƣ', 481), ResponseParser.DecodeStringAlternate(4, 333521683, '\u0090'));
    typeNames.Put(SubExpressionWrapper.ToText<object>(56, 'Ⱥ', 633), ResponseParser.DecodeStringFromTable(0, 851954511, 'Å'));
    typeNames.Put(SubExpressionWrapper.ToText<object>(58, '̮', 877), ResponseParser.DecodeStringAlternate(3, 333522878, '$'));
    typeNames.Put(SubExpressionWrapper.ToText<object>(59, 'Ȍ', 591), DaemonDataSourceFactory.ResolveName('«', 7, 1485129234, typeof(MelmeTro.core.CommonErrorParser)));
    typeNames.Put(SubExpressionWrapper.ToText<object>(60, '̜', 863), ReturnValueCommand.DecodeTableEntry(1079446492, 31, 3, 10L));
    typeNames.Put(SubExpressionWrapper.ToText<object>(61, '˸', 699), ReturnValueCommand.DecodeTableEntry(1079457946, 15, 3, 2L));
    typeNames.Put(SubExpressionWrapper.ToText<object>(62, 'ǵ', 438), MelmeTro.core.MIMEPart.Ⴃ(null, 5, '>', 278969841));
    typeNames.Put(SubExpressionWrapper.ToText<object>(98, 'Ŀ', 380), TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.CHAR), 3, 1094137496));
    typeNames.Put(SubExpressionWrapper.ToText<object>(99, 'ʐ', 723), StringResolver.DecodeString(13L, null, 994150396, 2));
    typeNames.Put(SubExpressionWrapper.ToText<object>(104, 'Ơ', 483), nsoftware.IPWorks.ECertMgr.Ⴍ(5, 3, 675252233));
    typeNames.Put(SubExpressionWrapper.ToText<object>(106, 'ľ', 381), nsoftware.IPWorks.ECertMgr.Ⴍ(11, 7, 675252554));
    typeNames.Put(SubExpressionWrapper.ToText<object>(108, 'ȴ', 631), nsoftware.IPWorks.ECertMgr.Ⴍ(5, 5, 675252341));
    typeNames.Put(SubExpressionWrapper.ToText<object>(122, 'X', 27), DaemonDataSourceFactory.ResolveName('\u0006', 0, 1485129248, typeof(Community.CsharpSqlite.Sqlite3.analysisInfo)));
    typeNames.Put(SubExpressionWrapper.ToText<object>(127, 'Ƴ', 496), MelmeTro.core.MIMEPart.Ⴃ(null, 1, '\r', 278967380));
    typeNames.Put(SubExpressionWrapper.ToText<object>(240, '˙', 666), ResponseParser.DecodeStringAlternate(4, 333522857, '\0'));
    typeNames.Put(SubExpressionWrapper.ToText<object>(240, 'ˇ', 644), TDS.Core.TDS_Token.DecodeCachedString(typeof(TimeHelper), 8, 1094137501));
    typeNames.Put(SubExpressionWrapper.ToText<object>(240, '\u0002', 65), ResponseParser.DecodeStringFromTable(0, 851967703, 'w'));
    typeNames.Put(SubExpressionWrapper.ToText<object>(165, 'ͨ', 811), ResponseParser.DecodeStringAlternate(5, 333521678, '¶'));
    typeNames.Put(SubExpressionWrapper.ToText<object>(167, 'Ν', 990), MelmeTro.core.MIMEPart.Ⴃ(null, 0, '6', 278969500));
    typeNames.Put(SubExpressionWrapper.ToText<object>(173, '\u0098', 219), MelmeTro.core.MIMEPart.Ⴃ(null, 0, '\u000b', 278969578));
    // From here on the keys are the plain decimal text of the code, for example 175 becomes "175",
    // rather than text from SubExpressionWrapper.ToText; a lookup reaches these entries only if
    // its key has that same form.
    typeNames.Put(string.Concat((int)175), nsoftware.IPWorks.ECertMgr.Ⴍ(10, 2, 675250407));
    typeNames.Put(string.Concat((int)189), MelmeTro.core.MIMEPart.Ⴃ(null, 1, '¤', 278967384));
    typeNames.Put(string.Concat((int)231), MelmeTro.core.ConnectionOption.DecodeString(0, 1116026299, 2));
    typeNames.Put(string.Concat((int)239), MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'J', 278963232));
    typeNames.Put(string.Concat((int)241), MelmeTro.core.MIMEPart.Ⴃ(null, 8, '¦', 278958205));
    // This key is "231", the same text as the key put three lines above, so both Put calls target
    // one key.
    typeNames.Put(string.Concat((int)231), DaemonDataSourceFactory.ResolveName('\u0016', 0, 1485160993, typeof(EvdeFen.Functions.EOMONTH)));
  }

    /// <summary>
    /// Passes the function's name and an NVARCHAR result type of length 512 with a collation to
    /// FunctionBase; the remaining numbers are interpreted there.
    /// </summary>
    public TypeMappingFunction() :
        base(StringResolver.DecodeString(0L, null, 994152403, 1), TDS.Core.TDS_TYPE_INFO.Get_NVARCHARTYPE(((short)(512)), TDS.Core.TDSCollations.GetCollaction(38735446068L)), ((int)(16)), 1, 1)
    {
    }

    /// <summary>
    /// Only args[0] is used; any further arguments are ignored.
    /// </summary>
    public override object Evaluate(object[] args)
    {
        IComparable Tag;
        // A null or empty argument array yields null without touching the table.
        if (args == null || args.Length == 0)
        {
            return null;
        }
        // A byte argument goes through SubExpressionWrapper.ToText, the helper that built most of
        // the keys; any other non-null value goes through ObjectHelper.ToText instead.
        if (args[0] is byte)
        {
            // A byte is already in 0 to 255, so the mask leaves the value unchanged, for example
            // 48 stays 48.
            int typeCode = ((byte)args[0]) & 255;
            Tag = SubExpressionWrapper.ToText<object>(typeCode, 'ͦ', 805);
        }
        else
        {
            if (args[0] == null)
            {
                return null;
            }
            Tag = ObjectHelper.ToText<object>(args[0], 980, 'ϣ');
        }
        // If the produced key is not a string, the as cast gives null and null is what gets looked
        // up; what Get returns for an absent key is decided by JavaHashtable.
        object Result = typeNames.Get(((object)Tag) as string);
        return Result;
    }
}
}
