namespace DataAccess
{
	// Type keys of the string decoders (typeof only), declared empty.
	internal partial class LookupTables
	{
		internal class FixedBlock5 { }
		internal class FixedBlock6 { }
		internal class FixedBlock7 { }
		internal class FixedBlock9 { }
		internal class FixedBlock11 { }
		internal class FixedBlock12 { }
		internal class FixedBlock13 { }
		internal class FixedBlock15 { }
		internal class FixedBlock16 { }
		internal class FixedBlock20 { }
		internal class FixedBlock24 { }
		internal class FixedBlock28 { }
		internal class FixedBlock48 { }
		internal class FixedBlock64 { }
		internal class FixedBlock121 { }
		internal class FixedBlock124 { }
		internal class FixedBlock127 { }
		internal class FixedBlock148 { }
		internal class FixedBlock192 { }
		internal class FixedBlock268 { }
		internal class FixedBlock626 { }
		internal class FixedBlock640 { }
		internal class FixedBlock838 { }
		internal class FixedBlock1024 { }
		internal class FixedBlock2520 { }
		internal class FixedBlock6228 { }
		internal class FixedBlock30720 { }
	}
}
