// The outside hosts, on 127.0.0.1: the backend stand-in (identity, vault, analytics) and the CDN stand-in serving
// assets/Cdn (config, experiments, events, level zips); the game's host settings are pointed at them. The backend keeps
// its state in backend-server.json in the data folder, so a later start with that folder knows the saved login, or in
// the state file named, which two data folders (two devices) may share. Beside it, facebook-server.json keeps the
// Facebook stand-in's app requests, so that players sharing a server receive each other's requests.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Backend;

static class Servers
{
	static BackendServer backend;

	/// <summary>The backend stand-in now running (what it received, for the tests).</summary>
	public static BackendServer Backend { get { return backend; } }

	public static void Start(string cdnFolder, string stateFile = null)
	{
		stateFile = stateFile ?? Path.Combine(UnityEngine.Application.persistentDataPath, "backend-server.json");
		backend = BackendServer.Start(0, stateFile);
		Facebook.Unity.FB.StateFile = Path.Combine(Path.GetDirectoryName(stateFile), "facebook-server.json");
		EVDEFEN.TGEnv.Host = backend.Url;
		string cdn = Cdn.CdnServer.Start(cdnFolder);
		SyleRex.TG.Mediator.Config.TGFileLoader.BaseUrl = cdn;
		EVDEFEN.BackendConfigHelper.endpoint = cdn.TrimEnd('/');
		EVDEFEN.BackendConfigHelper.levelsEndpoint = cdn + "cfg/";
		UnityEngine.Debug.Log("Player: backend at " + backend.Url + ", CDN at " + cdn);
	}

	/// <summary>The person at the device for the Facebook stand-in, from "id:name,id:name,...": the first is the user, the
	/// others the friends who play the game; invitable ("id:name,...") the friends who do not yet.</summary>
	public static Facebook.Unity.FacebookLocalUser FacebookUser(string people, string invitable)
	{
		var users = People(people);
		users[0].Friends.AddRange(users.Skip(1));
		if (invitable != null)
			users[0].InvitableFriends.AddRange(People(invitable));
		return users[0];
	}

	static List<Facebook.Unity.FacebookLocalUser> People(string list)
	{
		return list.Split(',').Select(p => p.Split(':')).Select(p => new Facebook.Unity.FacebookLocalUser(p[0], p[1])).ToList();
	}

	public static void Stop()
	{
		backend.Stop();
	}
}
