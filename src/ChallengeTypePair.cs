/*
 * Serializable pairing of a limited-time event type with a string value.
 */
using System;
using UnityEngine;

[Serializable]
public struct ChallengeTypePair
{
	public LimitedTimeEventAssistant.EventType ChallengeType;

	public string value;
}
