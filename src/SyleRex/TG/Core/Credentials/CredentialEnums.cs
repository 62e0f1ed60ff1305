/*
 * Names the credential fields and the possible states of the stored credentials.
 */
namespace SyleRex.TG.Core.Credentials
{
	public enum CMFields
	{
		SIGNATURE_KEY = 0,
		APP_ID = 1,
		JWT_TOKEN = 2,
		PRIMARY_ID = 3,
	}

	public enum CredentialsStatus
	{
		NO_CREDENTIALS = 0,
		INITIALIZING = 1,
		HAS_ALL_CREDENTIALS = 2,
		TOKEN_OUTDATED = 3,
	}
}
