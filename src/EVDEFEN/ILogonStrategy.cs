/*
 * Strategy interface whose single method produces a SecondaryIdentifier on demand.
 */
using EVDEFEN.Model;

namespace EVDEFEN {
	public interface ILogonStrategy {
		SecondaryIdentifier GenerateSecondaryIdentifier ();
	}
}
