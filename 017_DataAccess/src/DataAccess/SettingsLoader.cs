namespace DataAccess
{
	// Named only as the type of holder fields that nothing fills and as a type key of the string
	// decoders: declared empty.
	internal class SettingsLoader { }
}
