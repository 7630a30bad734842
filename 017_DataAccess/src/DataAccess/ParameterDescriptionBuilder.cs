/*
 * Builds a text listing of a stored procedure's parameters and a multi-line summary that wraps
 * that listing, with both methods writing into one buffer that the instance reuses. The procedure
 * name and parameter array are set beforehand through the setters. BuildSummary calls
 * BuildDescription first, so the listing is turned into a string before the buffer is cleared
 * again.
 */
namespace DataAccess {
using System;
using System.Data.Common;
using EvdeFen.Sql;
using nsoftware.IPWorksSSH;

internal sealed class ParameterDescriptionBuilder {
	private System.String procedureName;
	private EvdeFen.Sql.SpParameterInfo[] parameters;
	/// <summary>
	/// Set once per instance and appended into every summary right after its opening text.
	/// </summary>
	private System.String procedureKeyword = MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'ç', 278944892);

  public void SetProcedureName(System.String name) {
  	this.procedureName = name;
  }

  public void SetParameters(EvdeFen.Sql.SpParameterInfo[] values) {
  	parameters = values;
  }

	private MelmeTro.core.j2cs.ByteBuffer buffer = new MelmeTro.core.j2cs.ByteBuffer();

  public System.String BuildDescription() {
    // Clears text left from an earlier call, so repeated calls don't pile up.
    buffer.SetLength(0);
  
    // With a null or empty array no entries are appended.
    if (parameters != null) {
    	System.Object parameter;
      for (int i = 0; i < parameters.Length; i++) {
      	parameter = parameters[i];
      	// The length check puts this string only before the second and later entries.
      	if (buffer.Length > 0) {
      		buffer.Append(ResponseParser.DecodeStringAlternate(2, 333517660, 'ê'));
      	}
      	// Types 1, 2 and 4 each get their own prefix; any other value, such as 3, takes the final
      	// branch.
      	if (((EvdeFen.Sql.SpParameterInfo)parameter).GetParamType() == 1) {
      		buffer.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.SQLiteClient.SqliteBusyException), 4, 1094136705));
      	} else if ((parameter as EvdeFen.Sql.SpParameterInfo).GetParamType() == 2) {
      		buffer.Append(MelmeTro.Formatters.toitalic.Ⴃ(991494500, 'ä', 2));
      	} else if ((parameter as EvdeFen.Sql.SpParameterInfo).GetParamType() == 4) {
      		buffer.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(StringLookup), 5, 1094136704));
      	} else {
      		buffer.Append(StringResolver.DecodeString(1L, null, 994085266, 8));
      	}
      	buffer.Append(((EvdeFen.Sql.SpParameterInfo)parameter).GetParameterName()).Append(ReturnValueCommand.DecodeTableEntry(1079453764, 14, 3, 12L)).Append(MySqlValueConverter.BuildDisplayString(((EvdeFen.Sql.SpParameterInfo)parameter).GetDataType(), (parameter as EvdeFen.Sql.SpParameterInfo).GetColumnSize(), true));
      }
    }
  
    // The as cast yields null if the result is not a string.
    return ValueConverter.GetValueOr<object>(buffer, 407, 'Ơ') as string;
  }

  public System.String BuildSummary() {
    // Must run before the reset below, because BuildDescription writes to the same buffer.
    System.String description = BuildDescription();
    buffer.SetLength(0);
    buffer.Append(MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\u000E', 278938609)).Append(procedureKeyword).Append(ReturnValueCommand.DecodeTableEntry(1079322657, 4, 3, 3L)).Append(procedureName).Append(StringResolver.DecodeString(7L, null, 994085268, 5)).Append(description).Append(MelmeTro.core.ConnectionOption.DecodeString(10, 1116023039, 5)).Append(MelmeTro.core.Utilities.SYS_LINESEPARATOR).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.BtCursor), 4, 1094136763)).Append(MelmeTro.core.Utilities.SYS_LINESEPARATOR).Append(DaemonDataSourceFactory.ResolveName('h', 8, 1485120483, typeof(ParameterTypeMarker))).Append(MelmeTro.core.Utilities.SYS_LINESEPARATOR).Append(ResponseParser.DecodeStringAlternate(6, 333530283, 'ß'));
    return (string)ValueConverter.GetValueOr<object>(buffer, 300, 'ě');
  }
	static ParameterDescriptionBuilder() {
		// Runs once, before the type is first used.
		QueryNormalizer2.RegisterResourceResolver();
	}

	internal sealed class ScanState {
	  internal System.Boolean IsComplete;
	  internal System.Byte[] Data;
	  internal System.Boolean IsEncoded;
	  internal System.Int32 Offset;
	  internal System.Int32 Length;
	  internal System.Int32 Size;
	}	
	internal static System.String ExtractMatchResult<T0, T1>(T1 match, T0 replacement, System.Int16 key, System.Char salt) where T0 : class where T1 : System.Text.RegularExpressions.Match {
		// Only a key that XORs with salt to 61 passes, for example key 0 with a salt of code 61.
		if ((key ^ salt) - 61 != 0) {
			return null;
		}
		return match.Result((System.String)(System.Object)replacement);
	}
}
}
