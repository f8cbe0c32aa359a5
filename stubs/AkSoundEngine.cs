/*
 * Stand-in for the Wwise sound engine's AkSoundEngine: no sound; it records the events posted
 * and the game parameters set, and prints a line for each.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AkSoundEngine
{
	public static readonly List<(string eventName, GameObject gameObject)> postedEvents = new List<(string, GameObject)>();
	public static readonly Dictionary<string, float> rtpcValues = new Dictionary<string, float>();

	public static void PostEvent(string eventName, GameObject gameObject)
	{
		postedEvents.Add((eventName, gameObject));
		Console.WriteLine($"[Wwise] PostEvent {eventName} on {gameObject.name}");
	}

	public static void SetRTPCValue(string name, float value)
	{
		rtpcValues[name] = value;
		Console.WriteLine($"[Wwise] SetRTPCValue {name} = {value}");
	}
}
