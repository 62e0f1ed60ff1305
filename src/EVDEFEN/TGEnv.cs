using System;

namespace EVDEFEN {
	/// <summary>
	/// The service addresses. Host, when set (tests, the player), sends every service to that one
	/// address instead of its named host; the services' paths do not overlap.
	/// </summary>
	public static class TGEnv {
		public static Uri Host;

		public class Prod : IEnvironment {
			public Uri Fingerprint { get { return Host ?? new Uri("https://fingerprint.backend.example"); } }

			public Uri Vault { get { return Host ?? new Uri("https://vault.backend.example"); } }

			public Uri Vortex { get { return Host ?? new Uri("https://vortex.backend.example"); } }

			public Uri Sonar { get { return Host ?? new Uri("https://sonar.backend.example"); } }

			public string Salt { get { return "PUT_RANDOM_SALT_HERE"; } }
		}
	}
}
