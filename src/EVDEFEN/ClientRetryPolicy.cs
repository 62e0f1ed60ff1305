using System.Collections.Generic;
using System.Linq;
using EVDEFEN.Model;
using EVDEFEN.Net;
using SyleRex.TG.Core.Model.Requests;
using TGClient;

namespace EVDEFEN {
	/// <summary>
	/// Named queues of write requests. Each queue sends its oldest request, one at a time, through
	/// the client whose RequestQueueName it is. A request leaves its queue once the server has
	/// answered it (success or a handled error); without an answer it stays for the next try, which
	/// comes with the next request put on that queue or the next answer on it. The queues are saved
	/// after every change and read back by LoadState; requests read back have no callback. Every
	/// result then goes on to the game's listener.
	/// </summary>
	public class ClientRetryPolicy : IRetryPolicy {
		readonly IStateManagerMediator mediator;
		readonly IPersistenceManager persistence;
		readonly IResponseListener listener;
		Dictionary<string, List<SerializableRequest>> queues = new Dictionary<string, List<SerializableRequest>>();
		readonly Dictionary<SerializableRequest, IAsyncCallback> callbacks = new Dictionary<SerializableRequest, IAsyncCallback>();
		readonly Dictionary<string, SerializableRequest> inFlight = new Dictionary<string, SerializableRequest>();

		public ClientRetryPolicy(IStateManagerMediator mediator, IPersistenceManager persistence, IResponseListener listener) {
			this.mediator = mediator;
			this.persistence = persistence;
			this.listener = listener;
		}

		public void LoadState() {
			lock (this) {
				queues = persistence.loadState(new Dictionary<string, List<SerializableRequest>>());
				callbacks.Clear();
				inFlight.Clear();
			}
		}

		public void Invalidate() {
			lock (this) {
				queues.Clear();
				callbacks.Clear();
				inFlight.Clear();
				persistence.saveState(queues);
			}
		}

		public void CancelPendingRequests(string queue) {
			lock (this) {
				foreach (var request in Queue(queue)) {
					callbacks.Remove(request);
				}
				queues.Remove(queue);
				inFlight.Remove(queue);
				persistence.saveState(queues);
			}
		}

		public void PersistRequest<T>(string queue, SerializableRequest request, AsyncCallback<T> callback) {
			lock (this) {
				Queue(queue).Add(request);
				callbacks[request] = callback;
				persistence.saveState(queues);
			}
		}

		public void RetryNextPendingRequest(string queue) {
			SerializableRequest next;
			IAsyncCallback callback;
			lock (this) {
				if (inFlight.ContainsKey(queue) || Queue(queue).Count == 0) {
					return;
				}
				next = Queue(queue)[0];
				callbacks.TryGetValue(next, out callback);
				inFlight[queue] = next;
			}
			var client = (IClient)mediator;
			var clients = new StatefulClientBase[] { client.Fingerprint, client.Vault, client.Vortex, client.Sonar };
			if (!clients.Any(c => c.RequestQueueName() == queue && c.TryDispatchRequest(next, callback))) {
				// No client of this queue sends this kind of request: it can never leave otherwise.
				Finish(queue, next, true);
				RetryNextPendingRequest(queue);
			}
		}

		public int queueSize(string queue) {
			lock (this) {
				return Queue(queue).Count;
			}
		}

		public void onResponse<T>(AsyncResponse<T> asyncResponse) {
			Finish(asyncResponse.Queue, asyncResponse.Request, true);
			listener.onResponse(asyncResponse);
			if (asyncResponse.Queue != null) {
				RetryNextPendingRequest(asyncResponse.Queue);
			}
		}

		public void onError(AsyncException e) {
			Finish(e.Queue, e.Request, e.Exception is HandledHttpException);
			List<SerializableRequest> pending;
			lock (this) {
				pending = new List<SerializableRequest>(Queue(e.Queue));
			}
			listener.onError(e, pending);
		}

		/// <summary>
		/// Ends the send of the request in flight on this queue, if it is this one; answered
		/// requests leave the queue.
		/// </summary>
		void Finish(string queue, SerializableRequest request, bool answered) {
			lock (this) {
				SerializableRequest current;
				if (queue == null || !inFlight.TryGetValue(queue, out current) || current != request) {
					return;
				}
				inFlight.Remove(queue);
				if (answered) {
					Queue(queue).Remove(request);
					callbacks.Remove(request);
					persistence.saveState(queues);
				}
			}
		}

		List<SerializableRequest> Queue(string queue) {
			List<SerializableRequest> list;
			if (!queues.TryGetValue(queue ?? "", out list)) {
				list = new List<SerializableRequest>();
				queues[queue ?? ""] = list;
			}
			return list;
		}
	}
}
