using TGException = SyleRex.TG.Core.Exceptions.TGException;

namespace EVDEFEN.Model {
	/// <summary>
	/// The client's known vault version no longer matches the vault.
	/// </summary>
	public class OutOfSyncVaultVersionException : TGException {
		public OutOfSyncVaultVersionException(string message) : base(message) {
		}
	}
}
