/*
 * Supplies one Uri per service client plus a Salt string.
 */
using System;

namespace EVDEFEN {
	public interface IEnvironment {
		Uri Fingerprint { get; }

		Uri Vault { get; }

		Uri Vortex { get; }

		Uri Sonar { get; }

		string Salt { get; }
	}
}
