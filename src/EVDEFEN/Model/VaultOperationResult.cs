using System;

namespace EVDEFEN.Model {
	/// <summary>
	/// The vault's version after a write.
	/// </summary>
	[Serializable]
	public class VaultOperationResult : WithVaultVersion {
		public string newVersion;

		public string GetVersion() {
			return newVersion;
		}
	}
}
