/*
 * Names four fields: signature key, app ID, JWT token and primary ID.
 */
namespace TGClient
{
	public enum CMFields
	{
		SIGNATURE_KEY,
		APP_ID,
		JWT_TOKEN,
		PRIMARY_ID
	}
}
