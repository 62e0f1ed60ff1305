using CredentialsException = SyleRex.TG.Core.Exceptions.CredentialsException;

namespace EVDEFEN.Model {
	/// <summary>
	/// A credential a call needs is not held; Field names which.
	/// </summary>
	public class MissingCredentialsException : CredentialsException {
		public readonly global::TGClient.CMFields Field;

		public MissingCredentialsException(string message, global::TGClient.CMFields field) : base(message) {
			Field = field;
		}
	}
}
