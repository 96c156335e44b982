/*
 * Every event goes through Send, which logs it with a "GA: " prefix and keeps it in a rolling
 * list. DoShot, LandOnSurface, OOB and ClippedTree also add to per-attempt counters. Only Reset
 * clears those counters, so each Finish call adds a Summary covering everything since the last
 * Reset.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Game analytics. The analytics service is not rebuilt: each event is logged and the last
/// thousand are kept, and the shots, landings and out-of-bounds of the current attempt are counted
/// until Reset, so a finished hole reports them with its result.
/// </summary>
public static class GA
{
	private const int MaxEvents = 1000;

	/// <summary>
	/// Never holds more than MaxEvents entries, because Send drops the oldest before adding.
	/// </summary>
	private static readonly List<string> _events = new List<string>();
	private static readonly Dictionary<TerrainTile.ETileType, int> _landings = new Dictionary<TerrainTile.ETileType, int>();
	private static int _shots, _riskyShots, _putts, _oob, _waterOob, _clippedTrees;

	/// <summary>
	/// Starts counting a new attempt.
	/// </summary>
	public static void Reset()
	{
		_landings.Clear();
		_shots = _riskyShots = _putts = _oob = _waterOob = _clippedTrees = 0;
	}

	public static void StartHole()
	{
		Send("StartHole");
	}

	public static void RetryHole()
	{
		Send("RetryHole shots=" + _shots);
	}

	public static void DoShot(float strength, bool isRisky, bool isPutt)
	{
		_shots++;
		// A shot is counted as risky or as a putt, never both: DoShot(0.5f, true, true) adds only
		// to _riskyShots. Every call adds to _shots.
		if (isRisky)
			_riskyShots++;
		else if (isPutt)
			_putts++;
		// "0.###" keeps up to three decimals, so 0.12345 is logged as 0.123.
		Send("DoShot strength=" + strength.ToString("0.###") + " risky=" + isRisky + " putt=" + isPutt);
	}

	public static void LandOnSurface(TerrainTile.ETileType tileType)
	{
		int count;
		// For a surface not seen yet, TryGetValue leaves count at 0, so its first landing stores
		// 1.
		_landings.TryGetValue(tileType, out count);
		_landings[tileType] = count + 1;
		Send("LandOnSurface " + tileType);
	}

	public static void OOB(bool water, bool terrain)
	{
		// The terrain flag goes only into the message; water decides which counter is raised.
		if (water)
			_waterOob++;
		else
			_oob++;
		Send("OOB water=" + water + " terrain=" + terrain);
	}

	public static void ClippedTree()
	{
		_clippedTrees++;
		Send("ClippedTree");
	}

	public static void FinishHole(bool beatScore, bool firstTime, int newStars)
	{
		Send("FinishHole beat=" + beatScore + " first=" + firstTime + " newStars=" + newStars + Summary());
	}

	public static void FinishMultiplayer()
	{
		Send("FinishMultiplayer" + Summary());
	}

	public static void FinishChampionship(bool beatScore, bool firstTime, int totalPar, int newStars)
	{
		Send("FinishChampionship beat=" + beatScore + " first=" + firstTime + " par=" + totalPar + " newStars=" + newStars + Summary());
	}

	public static void FinishTimedMode(bool beatTime, bool firstTime, int newStars)
	{
		Send("FinishTimedMode beat=" + beatTime + " first=" + firstTime + " newStars=" + newStars + Summary());
	}

	private static string Summary()
	{
		// Starts with a space so it can follow the Finish messages directly. Landings are appended
		// in dictionary order, one field per surface.
		string s = " shots=" + _shots + " risky=" + _riskyShots + " putts=" + _putts + " oob=" + _oob + " waterOob=" + _waterOob + " clippedTrees=" + _clippedTrees;
		foreach (KeyValuePair<TerrainTile.ETileType, int> pair in _landings)
			s += " land" + pair.Key + "=" + pair.Value;
		return s;
	}

	private static void Send(string message)
	{
		if (_events.Count >= MaxEvents)
			_events.RemoveAt(0);
		_events.Add(message);
		Debug.Log("GA: " + message);
	}
}
