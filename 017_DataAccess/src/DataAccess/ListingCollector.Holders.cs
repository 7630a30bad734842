namespace DataAccess
{
	/// <summary>
	/// The outer type of the settings holder Program keeps (the service's INI source and section);
	/// the listing client itself is left out (README).
	/// </summary>
	internal sealed class ListingCollector
	{
		internal sealed class SettingsHolder
		{
			internal SettingsHolder()
			{
			}

			internal MelmeTro.core.IniFile IniSource;

			internal string SectionName;
		}
	}
}
