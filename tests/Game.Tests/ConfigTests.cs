/*
 * Checks where config values come from on a first start. They come from a bundle served by a local
 * CDN started once for the class from the ConfigCdn folder beside this file, or from the defaults
 * in the assets folder when the CDN cannot be reached. FirstStart resets the engine, deletes the
 * saved config, participation files and bundles, sets the loader's URL and initialises the API.
 * Pump steps the engine until a condition holds. A second TGApi.Init then reads what the first
 * session downloaded.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using SyleRex.TG;
using SyleRex.TG.Core;
using SyleRex.TG.Mediator.Config;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	using Assert = Xunit.Assert;

	public class ConfigTests
	{
		/// <summary>
		/// A static field, so the server starts once, when the class is first used, and every test
		/// shares its URL.
		/// </summary>
		static readonly string cdn = Cdn.CdnServer.Start(Path.Combine(Here(), "ConfigCdn"));

		static string Here([CallerFilePath] string file = "") => Path.GetDirectoryName(file);

		// A first start on a clean device, with the CDN at url.
		static void FirstStart(string url)
		{
			Engine.Reset();
			Engine.AssetsPath = Path.Combine(Here(), "..", "..", "assets");
			foreach (string file in new[] { "configInfo.tg", "eventsParticipation.tg", "experimentsParticipation.tg" })
				File.Delete(Path.Combine(TGFilesPaths.PersistentDataPath, file));
			if (Directory.Exists(TGFilesPaths.PersistentDataPath + "/bundles"))
				Directory.Delete(TGFilesPaths.PersistentDataPath + "/bundles", true);
			TGFileLoader.BaseUrl = url;
			TGApi.Init();
		}

		static void Pump(Func<bool> done)
		{
			// Steps the engine with a 1 ms sleep between steps until done holds or ten seconds
			// pass. The final assert fails the test on a timeout.
			for (var start = DateTime.UtcNow; !done() && DateTime.UtcNow - start < TimeSpan.FromSeconds(10); Thread.Sleep(1))
				Engine.Step();
			Assert.True(done());
		}

		// The config downloaded in one session is the one the next start reads.
		static void StartWithServedConfig()
		{
			FirstStart(cdn);
			Pump(() => ConfigLoadingInfo.Config);
			TGApi.Init();
		}

		[Fact]
		public void ValueComesFromTheServedBundle()
		{
			StartWithServedConfig();
			Assert.Equal(45f, TGConfig.GetFloat("features.happy_hour.unlimited_lives_minutes"));
		}

		[Fact]
		public void ValueComesFromTheBundledDefaultWhenTheCdnIsDown()
		{
			// Port 1 on loopback has no listener here, so every download fails and only the
			// defaults remain.
			FirstStart("http://127.0.0.1:1/");
			Engine.Run(30);
			TGApi.Init();
			Assert.Equal(30f, TGConfig.GetFloat("features.happy_hour.unlimited_lives_minutes"));
		}

		[Fact]
		public void OnlyTheGameEventWithinItsDatesIsInGameEvents()
		{
			FirstStart(cdn);
			Pump(() => ConfigLoadingInfo.Events.Count == 2);
			// Of the two events downloaded, only the one with id 1 must count as running.
			TGConfig.CheckGameEventsUpdates();
			Assert.Equal(new[] { 1 }, TGConfig.GameEvents.Select(e => e.Id));
		}

		[Fact]
		public void MutationWhoseConditionHoldsOverridesTheValue()
		{
			StartWithServedConfig();
			Assert.False(TGConfig.GetBool("features.factory_challenge.enabled"));
			Assert.True(TGConfig.GetBool("features.star_challenge.enabled"));
		}
	}
}
