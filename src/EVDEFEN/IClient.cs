using EVDEFEN.Net;
using TGClient;
using TGClient.Convenience;
using TGClient.Requests.Base;
using TGClient.Requests.Fingerprint;
using TGClient.Requests.Sonar;
using TGClient.Requests.Vault;
using TGClient.Requests.Vortex;

namespace EVDEFEN {
	/// <summary>
	/// One stateful client for each service Uri named in IEnvironment, plus a StateManager.
	/// </summary>
	public interface IClient {
		StatefulFingerprintClient Fingerprint { get; }
		StatefulVaultClient Vault { get; }
		StatefulVortexClient Vortex { get; }
		StatefulSonarClient Sonar { get; }
		StateManager StateManager { get; }
	}
}
