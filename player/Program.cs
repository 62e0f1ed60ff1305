// The start: a console program that does the engine's part and no more. It starts the backend and CDN stand-ins on
// 127.0.0.1 and points the game's settings at them, makes the scenes and prefabs the game loads by name (Scenes.cs,
// Prefabs.cs, Pages.cs), builds the preload scene and runs frames, feeding the input file's lines (Script.cs).
//   dotnet run --project player -- [--seed N] [--data DIR] [--frames N] [--input FILE] [--server FILE] [--cdn DIR]
//                                  [--device NAME] [--facebook id:name,...] [--invitable id:name,...]
//   --seed N      seed of the engine's Random (default 1); runs with the same seed and input repeat
//   --data DIR    the persistent data folder (PlayerPrefs, profile, backend state; default <temp>/game-data)
//   --frames N    frames to run, 30 to a second (default 9000); Application.Quit ends the run sooner
//   --input FILE  lines that act as a person would at a frame (see Script.cs)
//   --server FILE the backend's state file (default backend-server.json in the data folder); two data folders (two
//                 devices) naming one file share one server
//   --cdn DIR     the folder the CDN serves (default assets/Cdn)
//   --device NAME the device's name (default this machine's), from which its id comes: two players sharing a server
//                 play on two devices
//   --facebook id:name,id:name,...  the person at the device whom the Facebook stand-in's login signs in (the first),
//                 and their friends who play the game (the others); without it every Facebook login is cancelled
//   --invitable id:name,...         that person's friends who do not play the game yet
// The log goes to standard output. The exit code is 0 unless an option is wrong.
using System;
using System.IO;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		int seed = 1, frames = 9000;
		string data = Path.Combine(Path.GetTempPath(), "game-data"), input = null, server = null, cdn = Path.Combine(Engine.AssetsPath, "Cdn");
		string facebook = null, invitable = null;
		for (int i = 0; i < args.Length; i++)
		{
			string value = i + 1 < args.Length ? args[i + 1] : null;
			switch (args[i])
			{
				case "--seed" when int.TryParse(value, out seed): i++; break;
				case "--frames" when int.TryParse(value, out frames): i++; break;
				case "--data" when value != null: data = value; i++; break;
				case "--input" when value != null: input = value; i++; break;
				case "--server" when value != null: server = Path.GetFullPath(value); i++; break;
				case "--cdn" when value != null: cdn = value; i++; break;
				case "--device" when value != null: SystemInfo.deviceName = value; i++; break;
				case "--facebook" when value != null: facebook = value; i++; break;
				case "--invitable" when value != null: invitable = value; i++; break;
				default:
					Console.Error.WriteLine("usage: dotnet run --project player -- [--seed N] [--data DIR] [--frames N] [--input FILE] [--server FILE] [--cdn DIR] [--device NAME] [--facebook id:name,...] [--invitable id:name,...]");
					return 2;
			}
		}
		var script = new Script(input != null ? File.ReadAllLines(input) : new string[0]);

		Engine.DataPath = Path.GetFullPath(data);
		Engine.Seed = seed;
		Servers.Start(cdn, server);
		if (facebook != null)
			Facebook.Unity.FB.LocalUser = Servers.FacebookUser(facebook, invitable);
		Prefabs.Register();
		Scenes.Register();
		Scenes.BuildPreload();

		for (int frame = 0; frame < frames && !Engine.QuitRequested; frame++)
			Engine.Step(() => script.Run(frame));
		Engine.SendToAll("OnApplicationQuit");
		Servers.Stop();
		Debug.Log("Player: stopped after frame " + Time.frameCount + " with " + Engine.Errors.Count + " errors");
		return 0;
	}
}
