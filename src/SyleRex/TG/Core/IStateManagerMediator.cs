/*
 * Contract for checking credentials before running an action, with a failure callback, and for
 * destroying state.
 */
using SyleRex.TG.Core.Credentials;
using System;

namespace SyleRex.TG.Core
{
	public interface IStateManagerMediator
	{
		CredentialManager CredentialManager { get; }

		void EnsureCredentialsValid(Action action, Action failureAction);

		UserCredentials DestroyState();
	}
}
