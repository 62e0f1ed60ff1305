/*
 * Drives the backend client against loopback servers that the tests start themselves. Serve starts
 * a BackendServer, records it for Dispose and points the global TGEnv.Host at it. Start builds a
 * client whose two persistence files live in this test's temporary directory and restores any
 * state found there. Results come back through the Listener's queue, and Await polls that queue.
 * One test checks that a save from a second client, restored before the first client saved again,
 * fails with INVALID_VERSION and is not left queued. The other checks that a request made while no
 * server listens is kept and later delivered.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Backend;
using EVDEFEN;
using EVDEFEN.Model;
using EVDEFEN.Net;
using Newtonsoft.Json.Linq;
using SyleRex.TG.Core.Model.Requests;
using SyleRex.TG.Core.Model.Responses.Vortex;
using Xunit;
using CompositeUpdate = SyleRex.TG.Core.Model.Responses.Vault.CompositeUpdate;

namespace Game.Tests
{
    using Assert = Xunit.Assert;

    /// <summary>
    /// The backend client built and driven as BackendService does (EVDEFEN.TGClient with a
    /// StateManager, encrypted .tg persistence and a logon strategy of TGLogonStrategy's shape),
    /// against the server stand-in on loopback.
    /// </summary>
    public class BackendTests : IDisposable
    {
        const string AppId = "YOUR-APP-ID";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own directory. A second
        /// client started in the same test restores what the first client wrote there.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("backend").FullName;
        /// <summary>
        /// Every server started in the test, including one started late on a fixed port, so Dispose
        /// can stop them all.
        /// </summary>
        readonly List<BackendServer> servers = new List<BackendServer>();

        class Listener : IResponseListener
        {
            /// <summary>
            /// Errors and responses go into one queue that Await scans by type while the client may
            /// still be adding to it.
            /// </summary>
            public readonly ConcurrentQueue<object> Results = new ConcurrentQueue<object>();
            public void onError(AsyncException e, IList<SerializableRequest> pendingRequests) { Results.Enqueue(e); }
            public void onResponse<T>(AsyncResponse<T> asyncResponse) { Results.Enqueue(asyncResponse); }
        }

        class LogonStrategy : ILogonStrategy
        {
            public SecondaryIdentifier GenerateSecondaryIdentifier()
            {
                // Every call makes a fresh TEST identifier from a new GUID, so no two logons share
                // a secondary id.
                return new SecondaryIdentifier { id = SecondaryIdentifier.CreateSecondaryId(SecondaryIdType.TEST, Guid.NewGuid().ToString()), data = new SecondaryIdData { meta = new JObject() } };
            }
        }

        BackendServer Serve(int port = 0, string stateFile = null)
        {
            var server = BackendServer.Start(port, stateFile);
            servers.Add(server);
            // TGEnv.Host is global: the latest server started becomes the host clients use, until
            // Dispose sets it back to null.
            TGEnv.Host = server.Url;
            return server;
        }

        EVDEFEN.TGClient Start(Listener listener)
        {
            ProtocolPolicy.Instance = new LogProtocolPolicy();
            // Both files take the same dir and AppId for every client in a test. The credentials
            // and the request queue one client writes are therefore what the next client's
            // RestoreState reads.
            var state = new TGClient.StateManager(AppId, new TGClient.PersistenceManager(dir, "credentials.tg", AppId));
            var client = new EVDEFEN.TGClient(new TGEnv.Prod(), listener, state, new TGClient.PersistenceManager(dir, "requestsV002.tg", AppId), new LogonStrategy());
            client.RestoreState();
            return client;
        }

        static void Login(EVDEFEN.TGClient client)
        {
            // Only the first callback sets the event and the second does nothing. A login that
            // ends the other way shows up only when the 10000 ms wait times out.
            var done = new ManualResetEventSlim();
            client.AuthenticateAsync(done.Set, () => { });
            Assert.True(done.Wait(10000), "login");
        }

        static T Await<T>(Listener listener, Func<T, bool> match)
        {
            // Polls up to 1000 times at 10 ms, about ten seconds, for the first result of type T
            // that match accepts. Results are never removed, so a later call can find the same one
            // again.
            for (int i = 0; i < 1000; i++)
            {
                var found = listener.Results.OfType<T>().FirstOrDefault(match);
                if (found != null)
                {
                    return found;
                }
                Thread.Sleep(10);
            }
            throw new TimeoutException(typeof(T).Name);
        }

        static CompositeUpdateRequest Save(EVDEFEN.TGClient client, string key, int value)
        {
            var update = new CompositeUpdate();
            // The value goes into the update's put data under key. The request is returned so a
            // caller can find its result by reference through Request.
            update.put.data[key] = value;
            var request = new CompositeUpdateRequest(update);
            client.Vault.CompositeUpdate(request);
            return request;
        }

        [Fact]
        public void ASaveWithAStaleVersionReachesTheVersionConflictHandling()
        {
            Serve();
            var listener = new Listener();
            var device = Start(listener);
            Login(device);
            var first = Save(device, "coins", 1);
            Await<AsyncResponse<VaultOperationResult>>(listener, r => r.Request == first);

            // A second client restored from the shared files before the device saves again, so the
            // version it holds falls behind.
            var staleListener = new Listener();
            var stale = Start(staleListener);
            var second = Save(device, "coins", 2);
            Await<AsyncResponse<VaultOperationResult>>(listener, r => r.Request == second);

            var conflicting = Save(stale, "coins", 3);
            var conflict = Await<AsyncException>(staleListener, e => e.Request == conflicting);
            // The cast expects a HandledHttpException; any other exception type fails the test
            // with an InvalidCastException.
            Assert.Equal(ExceptionCode.INVALID_VERSION, ((HandledHttpException)conflict.Exception).Code);
            // The rejected save must not be kept for retry in the main queue.
            Assert.Equal(0, stale.RetryPolicy.queueSize("main"));
        }

        [Fact]
        public void ARequestMadeWhileTheServerIsDownIsKeptAndSentOnceItIsUp()
        {
            // A free port with no server behind it yet, so the first submit fails and is kept in
            // the vortex queue.
            int port = BackendServer.FreePort();
            TGEnv.Host = new Uri("http://127.0.0.1:" + port + "/");
            var listener = new Listener();
            var client = Start(listener);
            var offline = new VortexEvent();
            offline.SetValue("event_id", 1);
            client.Vortex.Submit(new VortexEventRequest(offline));
            // Any error will do, since the next assert is what checks that the request stayed
            // queued.
            Await<AsyncException>(listener, e => true);
            Assert.Equal(1, client.RetryPolicy.queueSize("vortex"));

            // Starting the server on that same port makes the host reachable. The loop then waits
            // up to about ten seconds for the vortex queue to drain.
            var server = Serve(port);
            var online = new VortexEvent();
            online.SetValue("event_id", 2);
            client.Vortex.Submit(new VortexEventRequest(online));
            for (int i = 0; i < 1000 && client.RetryPolicy.queueSize("vortex") > 0; i++)
            {
                Thread.Sleep(10);
            }
            // Distinct tolerates an event that arrived more than once. The order 1 then 2 shows
            // the kept request was sent before the new one.
            Assert.Equal(new[] { 1, 2 }, server.Events.Select(e => (int)e["event_id"]).Distinct());
        }

        public void Dispose()
        {
            // The host is global, so it is cleared for the next test. The directory is deleted
            // recursively because the clients' .tg files are in it.
            TGEnv.Host = null;
            servers.ForEach(s => s.Stop());
            Directory.Delete(dir, true);
        }
    }
}
