// Stands in for the DebugExtension drawing helpers: Weather.cs only imports the namespace.
namespace DebugExtension
{
	// A namespace reaches other assemblies only through a type in it.
	internal static class Marker
	{
	}
}
