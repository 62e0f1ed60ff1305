namespace SyleRex.TG.Tools
{
	/// <summary>
	/// Vault versions with a meaning of their own: ZERO_UUID is "no version seen yet", and the
	/// server answers LOCKED_VAULT_UUID while the caller's token no longer fits the vault.
	/// </summary>
	public static class GuidUtils
	{
		public const string ZERO_UUID = "00000000-0000-0000-0000-000000000000";
		public const string LOCKED_VAULT_UUID = "ffffffff-ffff-ffff-ffff-ffffffffffff";
	}
}
