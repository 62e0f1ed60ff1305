/*
 * Defines environment kinds and a contract giving an environment's four service endpoints, a salt
 * and a portal address.
 */
using System;

namespace SyleRex.TG.Core.Environment
{

	public enum EnvironmentEnum
	{
		DEVELOPMENT = 0,
		STAGING = 1,
		PRODUCTION = 2,
		CUSTOM = 3,
	}

	public interface IEnvironment
	{
		Uri Fingerprint { get; }

		Uri Vault { get; }

		Uri Vortex { get; }

		Uri Sonar { get; }

		string Salt { get; }

		string PortalAdress { get; }

		EnvironmentEnum EnvironmentType { get; }
	}
}
