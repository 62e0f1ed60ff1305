/*
 * Credential states from none, through initializing, to complete, plus an outdated-token state.
 */
namespace TGClient
{
	public enum CredentialsStatus
	{
		NO_CREDENTIALS,
		INITIALIZING,
		HAS_ALL_CREDENTIALS,
		TOKEN_OUTDATED
	}
}
