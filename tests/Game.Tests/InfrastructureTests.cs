/*
 * Checks two engine-wide helpers. A MonoService comes up once, and a second component of its type
 * is destroyed by the next engine step. Messenger delivers a broadcast with typed arguments only
 * to listeners still registered.
 */
using System;
using System.Collections.Generic;
using SharedCore;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The game has a global Assert class of its own.
	using Assert = Xunit.Assert;

	public class InfrastructureTests
	{
		[Fact]
		public void ServiceComesUpOnceAndASecondCopyDestroysItself()
		{
			Engine.Reset();
			// As GamePreloadScene brings up its helper.
			if (!MonoService<LoadingTimeMeasureHelper>.HasInstance())
			{
				MonoService<LoadingTimeMeasureHelper>.ForceInitialize();
			}
			var first = MonoService<LoadingTimeMeasureHelper>.Instance;
			Assert.NotNull(first);

			var copy = new GameObject("copy").AddComponent<LoadingTimeMeasureHelper>();
			Engine.Step();

			Assert.Same(first, MonoService<LoadingTimeMeasureHelper>.Instance);
			// Unity's == gives true for a destroyed object, which is why this compares with null
			// rather than using Assert.Null.
			Assert.True(copy == null);
		}

		[Fact]
		public void MessengerDeliversTypedBroadcastUntilListenerIsRemoved()
		{
			var got = new List<string>();
			Action<string, int> listener = (name, count) => got.Add(name + count);
			// Messenger's listeners are global, so the event name is one no other code uses.
			Messenger.AddListener("InfrastructureTests.Event", listener);
			Messenger.Broadcast("InfrastructureTests.Event", "a", 1);
			Messenger.RemoveListener("InfrastructureTests.Event", listener);
			Messenger.Broadcast("InfrastructureTests.Event", "b", 2);

			Assert.Equal(new[] { "a1" }, got);
		}
	}
}
