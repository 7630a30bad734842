/*
 * Serves a fixed, built-in table as a result set. The static constructor fills the shared Rows
 * table once with 41 rows, each holding three text values and a small integer. Every
 * BuildResultSet call then turns each row into a fresh item through CreateItem and wraps the item
 * list in a DaemonSysResultSet. That result set uses the column metadata and type converter held
 * by the base builder. Rows is never changed after the static constructor, so every call produces
 * the same rows in the same order.
 */
#pragma warning disable
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using System.Data.Common;

namespace DataAccess
{
  /// <summary>
  /// Sealed subclass of QueryResultBuilder. It overrides only BuildResultSet, so its rows never
  /// come from a query or a data reader.
  /// </summary>
  sealed class ResultSetBuilder2 : QueryResultBuilder
  {
    /// <summary>
    /// Row table shared by all instances and filled only by the static constructor. Each entry is a
    /// four-element array: indexes 0 to 2 hold values that CreateItem casts to string, and index 3
    /// holds a boxed int in the range 1 to 4.
    /// </summary>
    private static object[][] Rows;

    /// <summary>
    /// Passes null for the first two base constructor arguments and forwards only the metadata
    /// array. The column layout comes entirely from the caller, while the row data comes from the
    /// static table.
    /// </summary>
    public ResultSetBuilder2(MetaInfo[] a)
      : base(null, null, a)
    {
    }

    /// <summary>
    /// Builds a new list on each call, so repeated calls return independent result sets that all
    /// hold the same content.
    /// </summary>
    public override IResultSet BuildResultSet()
    {
      JavaArrayList<MIRORELItem> javaArrayList = new JavaArrayList<MIRORELItem>();
      // Walks Rows in index order, 0 through 40, so the result set keeps the table's order. Each
      // row goes through CreateItem on its own.
      for (int index = 0; index < ResultSetBuilder2.Rows.Length; ++index)
        javaArrayList.Add(this.CreateItem(ResultSetBuilder2.Rows[index]));
      // Hands the item list to the result set together with the base builder's ColumnInfos and
      // TypeConverter, which come from the metadata array given to the constructor.
      return (IResultSet) new DaemonSysResultSet(this.ColumnInfos, javaArrayList, this.TypeConverter);
    }

    /// <summary>
    /// Maps one row array onto one item, using four attribute names that are computed again on
    /// every call. Each index is read by position, so a row with fewer than four elements throws
    /// IndexOutOfRangeException.
    /// </summary>
    private MIRORELItem CreateItem(object[] a)
    {
      // Starts from a new empty item, so no attribute values carry over between rows or between
      // calls.
      MIRORELItem mirorelItem = MelmeTroUtil.GetEmptyItem();
      // Elements 0 to 2 use a direct cast to string, so a row value that is not a string throws
      // InvalidCastException here instead of being converted.
      mirorelItem.SetAttr(MelmeTro.core.ConnectionOption.DecodeString(9, 1116059009, 0), (string) a[0]);
      mirorelItem.SetAttr(nsoftware.IPWorks.ECertMgr.Ⴍ(8, 3, 675244524), (string) a[1]);
      mirorelItem.SetAttr(MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'Ñ', 278970257), (string) a[2]);
      // Unlike the first three columns, the integer at index 3 is not cast. It is passed as an
      // object to ToText with two extra arguments, and the attribute holds whatever text that call
      // returns.
      mirorelItem.SetAttr(ResponseParser.DecodeStringAlternate(7, 333554143, '!'), SubExpressionWrapper.ToText<object>(a[3], '\r', 78));
      return mirorelItem;
    }

    /// <summary>
    /// Runs once, before the first use of the type, so Rows is always filled before BuildResultSet
    /// can read it.
    /// </summary>
    static ResultSetBuilder2()
    {
      // Called before any row value is computed, so whatever it registers is already in place when
      // the decoding calls below run.
      QueryNormalizer2.RegisterResourceResolver();
      // Fixed size of 41 rows. The loop in BuildResultSet reads Rows.Length, so adding or removing
      // rows needs only this size and the assignments below to agree.
      object[][] objArray2 = new object[41][];
      // Shows the row layout every entry follows: three computed text values, then an integer.
      // Here the integer is 2, which CreateItem later turns into text for the fourth attribute.
      objArray2[0] = new object[4]{ StringResolver.DecodeString(5L, null, 994162391, 6), MelmeTro.Formatters.toitalic.Ⴃ(991497921, '5', 8), TDS.Core.TDS_Token.DecodeCachedString(typeof (DateOffsetCommand), 6, 1094136768), 2 };
      objArray2[1] = new object[4]{ MelmeTro.core.MIMEPart.Ⴃ(null, 8, '2', 278944898), MelmeTro.Formatters.toitalic.Ⴃ(991497950, '\t', 5), StringResolver.DecodeString(10L, null, 994085209, 7), 1 };
      objArray2[2] = new object[4]{ MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u0081', 278944920), MelmeTro.Formatters.toitalic.Ⴃ(991497962, '~', 7), MelmeTro.core.ConnectionOption.DecodeString(10, 1116065717, 8), 1 };
      objArray2[3] = new object[4]{ MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'k', 278944917), MelmeTro.Formatters.toitalic.Ⴃ(991497978, 't', 4), MelmeTro.core.MIMEPart.Ⴃ(null, 1, 's', 278938366), 1 };
      objArray2[4] = new object[4]{ MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'º', 278944917), MelmeTro.Formatters.toitalic.Ⴃ(991497734, 'a', 7), ResponseParser.DecodeStringFromTable(6, 851934292, '\u0018'), 1 };
      objArray2[5] = new object[4]{ StringResolver.DecodeString(14L, null, 994098841, 1), nsoftware.IPWorks.ECertMgr.Ⴍ(2, 3, 675245986), TDS.Core.TDS_Token.DecodeCachedString(typeof (nsoftware.IPWorksEncrypt.IEEzRandEvents), 0, 1094136803), 1 };
      objArray2[6] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497751, 'ô', 5), MelmeTro.core.MIMEPart.Ⴃ(null, 7, '%', 278945003), StringResolver.DecodeString(12L, null, 994085193, 3), 1 };
      objArray2[7] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497768, '\u0014', 5), MelmeTro.core.MIMEPart.Ⴃ(null, 4, '¢', 278945012), MelmeTro.core.ConnectionOption.DecodeString(9, 1116065706, 3), 1 };
      objArray2[8] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497765, 'Ö', 7), MelmeTro.Formatters.toitalic.Ⴃ(991497791, 'X', 5), MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'b', 278938314), 1 };
      // One of the rows whose final value is 3. Across the table that value ranges from 1 to 4.
      objArray2[9] = new object[4]{ TDS.Core.TDS_Token.DecodeCachedString(typeof (EvdeFen.Functions.GREATEST), 5, 1094123568), MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'x', 278944966), MelmeTro.Formatters.toitalic.Ⴃ(991494591, 'ô', 0), 3 };
      objArray2[10] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497800, '\u0096', 7), MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\u008B', 278944977), MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'ú', 278938334), 2 };
      objArray2[11] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497798, '.', 2), MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'Ü', 278945084), MelmeTro.Formatters.toitalic.Ⴃ(991494598, 'ô', 7), 1 };
      objArray2[12] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497816, '·', 7), MelmeTro.core.MIMEPart.Ⴃ(null, 0, '»', 278945036), MelmeTro.core.MIMEPart.Ⴃ(null, 7, '$', 278938405), 1 };
      objArray2[13] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497814, '\u0088', 0), MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'I', 278945055), MelmeTro.Formatters.toitalic.Ⴃ(991494608, 'Ø', 5), 2 };
      objArray2[14] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497834, 'Ó', 4), MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'ö', 278945131), MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'Ö', 278938424), 1 };
      objArray2[15] = new object[4]{ MelmeTro.core.MIMEPart.Ⴃ(null, 7, '1', 278968150), MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'Ô', 278945150), MelmeTro.Formatters.toitalic.Ⴃ(991497829, 'Ò', 3), 2 };
      objArray2[16] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497600, '\x0013', 2), MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'w', 278945115), MelmeTro.core.MIMEPart.Ⴃ(null, 2, '9', 278938369), 1 };
      objArray2[17] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497627, 'í', 1), MelmeTro.core.MIMEPart.Ⴃ(null, 0, '¬', 278945193), MelmeTro.Formatters.toitalic.Ⴃ(991494625, '<', 4), 1 };
      objArray2[18] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497622, 'ê', 3), MelmeTro.core.MIMEPart.Ⴃ(null, 3, '÷', 278945214), MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\u0083', 278938386), 2 };
      objArray2[19] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497646, '~', 5), MelmeTro.core.MIMEPart.Ⴃ(null, 8, '©', 278945162), MelmeTro.Formatters.toitalic.Ⴃ(991494414, '\t', 0), 1 };
      objArray2[20] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497634, 'Z', 0), MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\u009D', 278945168), MelmeTro.core.MIMEPart.Ⴃ(null, 0, '£', 278938495), 1 };
      objArray2[21] = new object[4]{ MelmeTro.core.ConnectionOption.DecodeString(0, 1116041447, 0), MelmeTro.core.MIMEPart.Ⴃ(null, 3, '/', 278945275), MelmeTro.Formatters.toitalic.Ⴃ(991497659, 'Á', 4), 3 };
      objArray2[22] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497671, '\u0088', 8), MelmeTro.core.MIMEPart.Ⴃ(null, 1, '\x0018', 278945231), MelmeTro.core.MIMEPart.Ⴃ(null, 1, '©', 278938433), 2 };
      objArray2[23] = new object[4]{ ResponseParser.DecodeStringFromTable(7, 851953975, 'Ì'), MelmeTro.core.MIMEPart.Ⴃ(null, 3, '´', 278945247), MelmeTro.Formatters.toitalic.Ⴃ(991494416, '\u0090', 5), 1 };
      objArray2[24] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497687, 'Þ', 4), MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'e', 278945317), MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'Ý', 278938449), 1 };
      objArray2[25] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497698, '\u0094', 7), MelmeTro.core.MIMEPart.Ⴃ(null, 0, ',', 278945332), MelmeTro.Formatters.toitalic.Ⴃ(991494432, 'ö', 3), 1 };
      objArray2[26] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497482, '\u0084', 4), MelmeTro.core.MIMEPart.Ⴃ(null, 8, '^', 278945299), MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'h', 278938501), 1 };
      objArray2[27] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497500, '1', 7), MelmeTro.core.MIMEPart.Ⴃ(null, 3, '\u009F', 278945390), MelmeTro.Formatters.toitalic.Ⴃ(991494472, 'ï', 0), 1 };
      objArray2[28] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497489, '\u008A', 2), MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'U', 278945395), MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'G', 278938589), 1 };
      // The first row with final value 4. In CreateItem it becomes ToText<object>(4, '\r', 78).
      objArray2[29] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497516, 'T', 6), MelmeTro.core.MIMEPart.Ⴃ(null, 6, '"', 278945346), MelmeTro.Formatters.toitalic.Ⴃ(991497662, '\'', 1), 4 };
      objArray2[30] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497516, '¥', 8), MelmeTro.core.MIMEPart.Ⴃ(null, 7, '}', 278945468), MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'è', 278938668), 1 };
      objArray2[31] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497529, 'À', 6), MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'A', 278945423), MelmeTro.Formatters.toitalic.Ⴃ(991494516, '£', 5), 4 };
      objArray2[32] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497521, 'x', 6), MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'ô', 278945512), MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'd', 278938677), 4 };
      objArray2[33] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497389, 'Õ', 1), MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'É', 278945525), MelmeTro.Formatters.toitalic.Ⴃ(991494346, '¦', 0), 1 };
      objArray2[34] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497397, '}', 4), MelmeTro.core.MIMEPart.Ⴃ(null, 6, '¹', 278945472), MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\x0019', 278938732), 1 };
      objArray2[35] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497417, 'c', 1), MelmeTro.core.MIMEPart.Ⴃ(null, 3, '¿', 278945577), MelmeTro.Formatters.toitalic.Ⴃ(991494361, 'û', 4), 4 };
      objArray2[36] = new object[4]{ MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'c', 278969582), MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\u0085', 278969581), MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'I', 278938750), 1 };
      objArray2[37] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497415, '\n', 7), MelmeTro.core.MIMEPart.Ⴃ(null, 8, '³', 278945585), MelmeTro.Formatters.toitalic.Ⴃ(991494377, 'Y', 5), 1 };
      objArray2[38] = new object[4]{ ReturnValueCommand.DecodeTableEntry(1079389871, 22, 0, 8L), MelmeTro.core.MIMEPart.Ⴃ(null, 3, '\0', 278945537), MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'R', 278938691), 2 };
      objArray2[39] = new object[4]{ ResponseParser.DecodeStringFromTable(1, 851946137, '\u008B'), MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'ö', 278945559), MelmeTro.Formatters.toitalic.Ⴃ(991494390, '&', 7), 3 };
      objArray2[40] = new object[4]{ MelmeTro.Formatters.toitalic.Ⴃ(991497434, '@', 0), MelmeTro.core.MIMEPart.Ⴃ(null, 0, '\x000F', 278945656), MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'H', 278938755), 4 };
      // Publishes the finished table in one assignment, so Rows is either unset or fully populated
      // and never partly filled.
      ResultSetBuilder2.Rows = objArray2;
    }
  }
}
