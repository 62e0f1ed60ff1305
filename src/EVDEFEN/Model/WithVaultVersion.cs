/*
 * Marks a type that can report a version string through GetVersion.
 */
namespace EVDEFEN.Model
{
	public interface WithVaultVersion
	{
		string GetVersion ();
	}
}
