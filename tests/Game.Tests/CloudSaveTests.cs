using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>
	/// The cloud save through the start: the server's copy taken in after login, the save conflict, two identities on one
	/// device id merged, the restore and forced-update popups. Two starts share a server as two data folders sharing the
	/// backend stand-in's state file.
	/// </summary>
	public class CloudSaveTests
	{
		static PlayerProfile Profile { get { return ProfileAssistant.Instance.LocalProfile; } }

		static string Here([CallerFilePath] string file = "") => Path.GetDirectoryName(file);

		static string State(string data) => Path.Combine(data, "backend-server.json");

		/// <summary>The vaults the backend stand-in keeps, by identity.</summary>
		static JObject Vaults(string data) => (JObject)JObject.Parse(File.ReadAllText(State(data)))["realms"];

		static bool LoggedIn()
		{
			return BackendService.Instance.Client.StateManager.Status == TGClient.CredentialsStatus.HAS_ALL_CREDENTIALS;
		}

		/// <summary>A first start whose player reaches level 3 (level 2 won, two stars) and saves; its data folder.</summary>
		static string Played()
		{
			using (var run = new GameRun())
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				Assert.True(run.Until(LoggedIn, 10000));
				Profile.MaxLevel = 3;
				Profile.SetLevelBeaten(2, 900, 2);
				// Past the first level's flow, as a won level leaves it.
				GamePreloadScene.isFirstAppFlow = false;
				ProfileAssistant.Instance.SaveProfile();
				Assert.True(run.Until(() => Vaults(run.Data).Properties().Any(v => (int)v.Value["data"]["MaxLevel"] == 3), 10000));
				return run.Data;
			}
		}

		/// <summary>Changes the saved profile in the server's one vault, as another device's save would; the vault.</summary>
		static JToken EditVault(string data, Action<JToken> edit)
		{
			var state = JObject.Parse(File.ReadAllText(State(data)));
			var vault = ((JObject)state["realms"]).Properties().Single().Value;
			edit(vault["data"]);
			File.WriteAllText(State(data), state.ToString());
			return vault;
		}

		/// <summary>A second device of the same player: a fresh data folder on the first one's server.</summary>
		static string SecondDevice(string first)
		{
			var data = Directory.CreateTempSubdirectory("game-run").FullName;
			File.Copy(State(first), State(data));
			return data;
		}

		[Fact]
		public void ALostLocalProfileWithTheLoginKeptGetsItsProgressBack()
		{
			if (Isolated.Elsewhere(this))
				return;
			var data = Played();
			File.Delete(Path.Combine(data, "profile.tg"));
			using (var run = new GameRun(data))
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				Assert.True(run.Until(() => Profile.MaxLevel == 3, 10000));
				Assert.Equal(2, Profile.LevelProgression[2].Stars);
				// Past the first level's flow: Play opens the map, built again from the profile taken in.
				Assert.True(run.Play(10000, "+0 click TitleScreen/Play", "+0 wait Map3D"));
				Assert.Equal(3, MapAvatarsAssistant.Instance.CurrentAvatarLevelId);
				Assert.False(RegionsAssistant.Instance.Regions[0].Levels[1].LockedView.activeSelf);
			}
		}

		[Fact]
		public void ACloudSaveAheadOfThisDeviceIsOfferedBesideItAndTheChosenOneIsHeldAndSaved()
		{
			if (Isolated.Elsewhere(this))
				return;
			var data = Played();
			// Another device of this player went on to level 5.
			var vault = EditVault(data, profile => profile["MaxLevel"] = 5);
			using (var run = new GameRun(data))
			{
				Assert.True(run.Play(10000, "+0 wait SaveConflictPopup/Choose"));
				Assert.Equal(new[] { "3", "2", "5", "2" }, new[] { SaveConflictPopup.CurrentSave_Levels, SaveConflictPopup.CurrentSave_Cherries,
					SaveConflictPopup.PreviousSave_Levels, SaveConflictPopup.PreviousSave_Cherries });
				Assert.True(run.Play(600, "+0 click PreviousSave/Select", "+0 click SaveConflictPopup/Choose", "+0 wait Map3D"));
				Assert.Equal(5, Profile.MaxLevel);
				Assert.True(run.Until(() => (string)Vaults(data).Properties().Single().Value["version"] != (string)vault["version"], 10000));
				Assert.Equal(5, (int)Vaults(data).Properties().Single().Value["data"]["MaxLevel"]);
			}
		}

		[Fact]
		public void ACloudSaveBehindThisDeviceIsMergedInWithoutAsking()
		{
			if (Isolated.Elsewhere(this))
				return;
			var data = Played();
			// The cloud is behind on the main path but holds three stars on level 2.
			EditVault(data, profile =>
			{
				profile["MaxLevel"] = 2;
				profile["levelProgression"]["Data"]["2"]["Stars"] = 3;
			});
			using (var run = new GameRun(data))
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				Assert.True(run.Until(() => Profile.LevelProgression[2].Stars == 3, 10000));
				Assert.Equal(3, Profile.MaxLevel);
				Assert.Equal("TitleScreen", UIAssistant.Instance.GetCurrentPage());
			}
		}

		[Fact]
		public void ANewPlayersLivesDoNotCountAsProgressButOtherItemsAndLevelsDo()
		{
			var profile = new PlayerProfile();
			Assert.True(profile.IsEmpty());
			profile["bomb"] = 1;
			Assert.False(profile.IsEmpty());
			Assert.False(new PlayerProfile { MaxLevel = 2 }.IsEmpty());
		}

		[Fact]
		public void ASecondIdentityOnTheSameDeviceIdMergesBothProgressesIntoOneVault()
		{
			if (Isolated.Elsewhere(this))
				return;
			var data = SecondDevice(Played());
			// This device's own save: further on the main path (level 4 won), level 2 not won here.
			var own = new PlayerProfile { MaxLevel = 5 };
			own.SetLevelBeaten(4, 700, 3);
			new TGClient.PersistenceManager(data, "profile.tg", BackendService.AppId).saveState(own);
			using (var run = new GameRun(data))
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				Assert.True(run.Until(() => LoggedIn() && Vaults(data).Count == 1 && Vaults(data).ContainsKey(BackendService.Instance.Client.StateManager.PrimaryId), 10000));
				var merged = Vaults(data).Properties().Single().Value["data"];
				Assert.Equal(5, (int)merged["MaxLevel"]);
				Assert.Equal(2, (int)merged["levelProgression"]["Data"]["2"]["Stars"]);
				Assert.Equal(3, (int)merged["levelProgression"]["Data"]["4"]["Stars"]);
			}
		}

		[Fact]
		public void ARestoreFromAnotherIdentityOnThisDeviceShowsItsPopup()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = new GameRun(SecondDevice(Played())))
			{
				// It shows in place of the title, which comes back with its Ok.
				Assert.True(run.Play(10000, "+0 wait RestoreSavePopup/Ok"));
				Assert.False(UIAssistant.Instance.GetPage("TitleScreen").panels[0].gameObject.activeSelf);
				Assert.True(run.Play(600, "+0 click RestoreSavePopup/Ok", "+0 wait TitleScreen/Play"));
				Assert.Equal(3, Profile.MaxLevel);
				Assert.Equal("TitleScreen", UIAssistant.Instance.GetCurrentPage());
				Assert.False(UIAssistant.Instance.GetPage("RestoreSavePopup").panels[0].gameObject.activeSelf);
				// The map at world zoom, covered and shown again (as the popup covers it when the restore comes on the map), shows its region bar.
				Assert.True(run.Play(600, "+0 click TitleScreen/Play", "+0 wait RegionBar", "+0 click MapScreenTopBar/Settings", "+0 click Settings/Close", "+0 wait RegionBar"));
			}
		}

		[Fact]
		public void TheSameFacebookPersonLinkingOnASecondDeviceGetsTheirProgressThere()
		{
			if (Isolated.Elsewhere(this))
				return;
			var first = Played();
			Facebook.Unity.FB.LocalUser = Servers.FacebookUser("1002:Bob Ray", null);
			using (var run = new GameRun(first))
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play", "+0 click TitleScreen/Play", "+0 click MapScreenTopBar/Facebook", "+0 wait FacebookLoginSuccess/Close"));
			var holder = Vaults(first).Properties().Single().Name;
			// Bob on his second device, past level 1's flow there, signs in with Facebook from the map.
			Facebook.Unity.FB.LogOut();
			UnityEngine.SystemInfo.deviceName = "second device";
			using (var run = GameRun.ToMap(State(first)))
			{
				Assert.True(run.Play(10000, "+0 click MapScreenTopBar/Facebook", "+0 wait FacebookLoginSuccess/Close"));
				Assert.True(run.Until(() => LoggedIn() && Profile.MaxLevel == 3 && Vaults(first).Count == 1, 10000));
				Assert.Equal(holder, BackendService.Instance.Client.StateManager.PrimaryId);
				Assert.Equal(2, Profile.LevelProgression[2].Stars);
				Assert.Equal(3, MapAvatarsAssistant.Instance.CurrentAvatarLevelId);
			}
		}

		[Fact]
		public void AnotherFacebookPersonOnAnIdentityLinkedToOneIsRefusedWithItsFailure()
		{
			if (Isolated.Elsewhere(this))
				return;
			var data = Played();
			Facebook.Unity.FB.LocalUser = Servers.FacebookUser("1002:Bob Ray", null);
			using (var run = new GameRun(data))
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play", "+0 click TitleScreen/Play", "+0 click MapScreenTopBar/Facebook", "+0 wait FacebookLoginSuccess/Close"));
			// Ann at the same device, whose identity is linked to Bob.
			Facebook.Unity.FB.LogOut();
			Facebook.Unity.FB.LocalUser = Servers.FacebookUser("1001:Ann Lee", null);
			using (var run = new GameRun(data))
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play", "+0 click TitleScreen/Play", "+0 click MapScreenTopBar/Facebook", "+0 wait FacebookLoginFailed/Close"));
				Assert.False(Facebook.Unity.FB.IsLoggedIn);
			}
		}

		[Fact]
		public void AConfigOfferingANewerForcedVersionShowsTheUpdatePopup()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = new GameRun(cdn: Path.Combine(Here(), "UpdateCdn")))
			{
				Assert.True(run.Play(10000, "+0 wait UpdateGameVersionPopup/Update"));
				// Forced: it cannot be put off; its one way leads to the store.
				Assert.Null(UnityEngine.GameObject.Find("UpdateGameVersionPopup/Later"));
				var urls = new System.Collections.Generic.List<string>();
				UnityEngine.Application.logMessageReceived += (text, stack, type) => { if (text.StartsWith("Application.OpenURL")) urls.Add(text); };
				Assert.True(run.Play(60, "+0 click UpdateGameVersionPopup/Update", "+30 wait UpdateGameVersionPopup/Update"));
				Assert.Equal(new[] { "Application.OpenURL: https://store.example" }, urls);
				Assert.Equal("UpdateGameVersionPopup", UIAssistant.Instance.GetCurrentPage());
			}
		}

		[Fact]
		public void ANewerVersionNotForcedCanBePutOffAndTheGameGoesOn()
		{
			if (Isolated.Elsewhere(this))
				return;
			var cdn = Directory.CreateTempSubdirectory("update-cdn").FullName;
			Directory.CreateDirectory(Path.Combine(cdn, "cfg"));
			foreach (var file in new[] { "manifest.json", "config.json" })
				File.WriteAllText(Path.Combine(cdn, "cfg", file), File.ReadAllText(Path.Combine(Here(), "UpdateCdn", "cfg", file)).Replace("true", "false"));
			using (var run = new GameRun(cdn: cdn))
				Assert.True(run.Play(10000, "+0 wait UpdateGameVersionPopup/Later", "+0 click UpdateGameVersionPopup/Later", "+0 click TitleScreen/Play", "+0 wait board"));
		}
	}
}
