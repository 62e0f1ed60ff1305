// The outside hosts, on 127.0.0.1: the backend stand-in (identity, vault, analytics) and the CDN stand-in serving
// assets/Cdn (config, experiments, events, level zips); the game's host settings are pointed at them. The backend keeps
// its state in backend-server.json in the data folder, so a later start with that folder knows the saved login, or in
// the state file named, which two data folders (two devices) may share.
using System.IO;
using Backend;

static class Servers
{
	static BackendServer backend;

	/// <summary>The backend stand-in now running (what it received, for the tests).</summary>
	public static BackendServer Backend { get { return backend; } }

	public static void Start(string cdnFolder, string stateFile = null)
	{
		backend = BackendServer.Start(0, stateFile ?? Path.Combine(UnityEngine.Application.persistentDataPath, "backend-server.json"));
		EVDEFEN.TGEnv.Host = backend.Url;
		string cdn = Cdn.CdnServer.Start(cdnFolder);
		SyleRex.TG.Mediator.Config.TGFileLoader.BaseUrl = cdn;
		EVDEFEN.BackendConfigHelper.endpoint = cdn.TrimEnd('/');
		EVDEFEN.BackendConfigHelper.levelsEndpoint = cdn + "cfg/";
		UnityEngine.Debug.Log("Player: backend at " + backend.Url + ", CDN at " + cdn);
	}

	public static void Stop()
	{
		backend.Stop();
	}
}
