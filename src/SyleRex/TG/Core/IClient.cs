/*
 * Contract for a client exposing the four stateful service clients and the credential manager.
 */
using SyleRex.TG.Core.Stateful;
using SyleRex.TG.Core.Credentials;

namespace SyleRex.TG.Core
{
	public interface IClient
	{
		StatefulFingerprintClient Fingerprint { get; }

		StatefulVaultClient Vault { get; }

		StatefulVortexClient Vortex { get; }

		StatefulSonarClient Sonar { get;  }

		CredentialManager CredentialManager { get; }

		
		
	}
}
