/*
 * Contract exposing four stateful service clients (fingerprint, vault, vortex, sonar) and a
 * StateManager, all as read-only properties.
 */
using EVDEFEN.Net;
using TGClient;

namespace EVDEFEN {
	public interface IClient {
		StatefulFingerprintClient Fingerprint { get; }
		StatefulVaultClient Vault { get; }
		StatefulVortexClient Vortex { get; }
		StatefulSonarClient Sonar { get; }
		StateManager StateManager { get; }
	}
}
