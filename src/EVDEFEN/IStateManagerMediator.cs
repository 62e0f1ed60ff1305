/*
 * Exposes a StateManager, synchronous and asynchronous credential checks (the asynchronous one
 * takes a request plus success and failure actions), and a DestroyState that returns a
 * ClientState.
 */
using System;
using TGClient;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	
	public interface IStateManagerMediator {
		StateManager StateManager {get;}

		void EnsureCredentialsValid();

		void EnsureCredentialsValidAsync ( SerializableRequest request, Action action, Action failureAction );

		ClientState DestroyState();
	}
}
