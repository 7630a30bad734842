/* Stand-in for the setup library of "CData ODBC Driver for SharePoint", which can't be had here: the
 * ConfigDSN that unixODBC's SQLConfigDataSource loads from the driver's "Setup" key in odbcinst.ini.
 * It only adds a DSN: the one named by the "DSN" attribute, with the driver's name and every other
 * attribute, written through unixODBC's installer calls (into the odbc.ini of the config mode set by
 * SQLConfigDataSource). Built into libodbcsetup.so by programs/DsnSetup/DsnSetup.csproj. */
#include <stdio.h>
#include <string.h>
#include <odbcinst.h>

BOOL INSTAPI ConfigDSN( HWND hwndParent, WORD fRequest, LPCSTR lpszDriver, LPCSTR lpszAttributes )
{
	const char *dsn = NULL;
	const char *p;
	char key[ 256 ];

	if( fRequest != ODBC_ADD_DSN )
		return 0;
	for( p = lpszAttributes; *p; p += strlen( p ) + 1 )
		if( strncmp( p, "DSN=", 4 ) == 0 )
			dsn = p + 4;
	if( dsn == NULL || !SQLWriteDSNToIni( dsn, lpszDriver ) )
		return 0;
	for( p = lpszAttributes; *p; p += strlen( p ) + 1 )
	{
		const char *value = strchr( p, '=' );
		if( value == NULL || strncmp( p, "DSN=", 4 ) == 0 )
			continue;
		snprintf( key, sizeof key, "%.*s", ( int )( value - p ), p );
		if( !SQLWritePrivateProfileString( dsn, key, value + 1, "odbc.ini" ) )
			return 0;
	}
	return 1;
}
