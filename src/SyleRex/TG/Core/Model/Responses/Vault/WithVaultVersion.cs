/*
 * Contract for a Vault response that can report its version.
 */
namespace SyleRex.TG.Core.Model.Responses.Vault
{
	public interface WithVaultVersion
	{
		string GetVersion();
	}
}
