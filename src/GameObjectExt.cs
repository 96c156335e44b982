using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base behaviour of the game's scene objects: an OnUpdate hook ticked every frame, Activate and
/// Deactivate hooks for whoever shows and hides the object, and coroutines that run on game time,
/// so they stand still (do not advance) while TimeHelper.Paused.
/// </summary>
public class GameObjectExt : MonoBehaviour
{
	/// <summary>
	/// One running game coroutine: a stack of IEnumerators, the top one being the innermost nested
	/// routine.
	/// </summary>
	private sealed class GameCoroutine
	{
		public IEnumerator Root;
		public readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
		public int LastStepFrame = -1;
		public bool Done;
	}

	private readonly List<GameCoroutine> _gameCoroutines = new List<GameCoroutine>();
	private readonly List<GameCoroutine> _stepping = new List<GameCoroutine>();

	/// <summary>
	/// Called every frame from Update, paused or not; subclasses put their per-frame logic here.
	/// </summary>
	public virtual void OnUpdate()
	{
	}

	/// <summary>
	/// Called when the object is brought into use (e.g. a view being shown).
	/// </summary>
	public virtual void Activate()
	{
	}

	/// <summary>
	/// Called when the object goes out of use. It leaves the object active and its game coroutines
	/// running; subclasses decide what else to stop.
	/// </summary>
	public virtual void Deactivate()
	{
	}

	// A subclass that declares its own Update replaces this one (as in Unity) and then ticks
	// UpdateCoroutines itself.
	void Update()
	{
		OnUpdate();
		UpdateCoroutines();
	}

	/// <summary>
	/// Starts a coroutine on game time. It runs straight away up to its first yield, as Unity's do;
	/// the routine itself is returned as the handle for StopGameCoroutine.
	/// </summary>
	public IEnumerator StartGameCoroutine(IEnumerator routine)
	{
		if (routine == null)
			return null;
		GameCoroutine co = new GameCoroutine();
		co.Root = routine;
		co.Stack.Push(routine);
		_gameCoroutines.Add(co);
		Step(co);
		if (co.Done)
			_gameCoroutines.Remove(co);
		return routine;
	}

	/// <summary>
	/// Stops the game coroutine started with this routine; null or an unknown routine is ignored.
	/// </summary>
	public void StopGameCoroutine(IEnumerator routine)
	{
		if (routine == null)
			return;
		for (int i = _gameCoroutines.Count - 1; i >= 0; i--)
		{
			if (_gameCoroutines[i].Root == routine)
			{
				_gameCoroutines[i].Done = true;
				_gameCoroutines.RemoveAt(i);
			}
		}
	}

	public void StopAllGameCoroutines()
	{
		for (int i = 0; i < _gameCoroutines.Count; i++)
			_gameCoroutines[i].Done = true;
		_gameCoroutines.Clear();
	}

	/// <summary>
	/// Advances every game coroutine by one frame, unless the game is paused. A routine advances
	/// at most once a frame, so one started this frame waits for the next.
	/// </summary>
	public void UpdateCoroutines()
	{
		if (TimeHelper.Paused || _gameCoroutines.Count == 0)
			return;
		// Routines may start or stop others while stepping, so a copy is walked.
		_stepping.Clear();
		_stepping.AddRange(_gameCoroutines);
		for (int i = 0; i < _stepping.Count; i++)
		{
			GameCoroutine co = _stepping[i];
			if (!co.Done && co.LastStepFrame != Time.frameCount)
				Step(co);
		}
		_stepping.Clear();
		_gameCoroutines.RemoveAll(c => c.Done);
	}

	/// <summary>
	/// Runs a coroutine to its next yield. A yielded IEnumerator is run as a nested routine (the
	/// parent goes on in the same frame once it ends); any other yield (null, a value, a
	/// WaitForSeconds, whose length is not readable here) waits one frame.
	/// </summary>
	private void Step(GameCoroutine co)
	{
		co.LastStepFrame = Time.frameCount;
		while (!co.Done)
		{
			if (co.Stack.Count == 0)
			{
				co.Done = true;
				return;
			}
			IEnumerator top = co.Stack.Peek();
			bool moved;
			try
			{
				moved = top.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				co.Done = true;
				return;
			}
			if (co.Done)
				return;
			if (!moved)
			{
				co.Stack.Pop();
				continue;
			}
			IEnumerator nested = top.Current as IEnumerator;
			if (nested != null)
			{
				co.Stack.Push(nested);
				continue;
			}
			return;
		}
	}
}
