// Type keys of the string decoders: these types appear only as typeof() arguments of the
// decoder calls in this part (the decoders ignore them). Declared empty.

namespace EvdeFen.Functions
{
	internal class ATAN { }
	internal class ATN2 { }
	internal class CEILING { }
	internal class CHAR { }
	internal class CHARINDEX { }
	internal class CONCAT { }
	internal class COS { }
	internal class COT { }
	internal class DATE_TRUNC { }
	internal class DATEFROMPARTS { }
	internal class DATETIMEFROMPARTS { }
	internal class DAY { }
	internal class DAYOFWEEK { }
	internal class DbFunctions { }
	internal class DEGREES { }
	internal class ENDSWITH { }
	internal class EOMONTH { }
	internal class FLOOR { }
	internal class FROM_UNIXTIME { }
	internal class GETDATE { }
	internal class HOUR { }
	internal class INDEXOF { }
	internal class ISDATE { }
	internal class JSON_EXTRACT { }
	internal class JSON_MIN { }
	internal class JSON_SUM { }
	internal class LAST_MONTH { }
	internal class LAST_YEAR { }
	internal class LDQUARTER { }
	internal class LTRIM { }
	internal class MONTH { }
	internal class PacketBuffer { }
	internal class PATINDEX { }
	internal class QUARTER { }
	internal class RADIANS { }
	internal class REPLACE { }
	internal class REPLICATE { }
	internal class RIGHT { }
	internal class SIGN { }
	internal class STARTSWITH { }
	internal class STRTODATE { }
	internal class SYSDATETIME { }
	internal class TRIM { }
	internal class WEEK { }
	internal class XML_EXTRACT { }
	internal class YEAR { }
}
