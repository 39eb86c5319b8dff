// Stand-in for the device's native side as the plugins see it: answers from native code (UnitySendMessage,
// plugin callbacks) reach the game on the main thread in a later frame, and what a plugin keeps for the
// running app (signed-in player, pending approvals) lasts as long as this run of the engine.
// One hidden object carries both; when the engine drops every object (a new run), both start afresh.
using System;
using System.Collections.Generic;
using UnityEngine;

internal class NativeSession : MonoBehaviour
{
	private static NativeSession s_current;

	private readonly List<KeyValuePair<int, Action>> mQueue = new List<KeyValuePair<int, Action>>();
	private readonly Dictionary<Type, object> mState = new Dictionary<Type, object>();

	private static NativeSession Current
	{
		get
		{
			if (s_current == null)
			{
				GameObject go = new GameObject("NativeSession");
				DontDestroyOnLoad(go);
				s_current = go.AddComponent<NativeSession>();
			}
			return s_current;
		}
	}

	// Runs the call in a later frame, after the current one is done with.
	public static void Post(Action call)
	{
		Current.mQueue.Add(new KeyValuePair<int, Action>(Time.frameCount, call));
	}

	// The plugin's state for this run, made on first use.
	public static T State<T>() where T : class, new()
	{
		NativeSession session = Current;
		object state;
		if (!session.mState.TryGetValue(typeof(T), out state))
		{
			state = new T();
			session.mState[typeof(T)] = state;
		}
		return (T)state;
	}

	private void Update()
	{
		// Only what was queued in an earlier frame runs now; what these calls queue waits for the next.
		List<Action> due = new List<Action>();
		for (int i = 0; i < mQueue.Count; )
		{
			if (mQueue[i].Key < Time.frameCount)
			{
				due.Add(mQueue[i].Value);
				mQueue.RemoveAt(i);
			}
			else
			{
				i++;
			}
		}
		foreach (Action call in due)
		{
			call();
		}
	}
}
