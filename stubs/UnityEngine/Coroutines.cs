// Stand-in for Unity's coroutine scheduler (UnityEngine, engine internals): runs every started routine
// to its first yield at once, then resumes it in the frame phase its yield asks for.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Coroutines
	{
		internal enum Phase { Update, FixedUpdate, EndOfFrame }

		private static List<Coroutine> s_running = new List<Coroutine>();

		internal static void Reset() { s_running = new List<Coroutine>(); }

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine co = new Coroutine();
			co.mOwner = owner;
			co.mRoutine = routine;
			co.mMethodName = methodName;
			if (routine == null || owner == null || !owner.gameObject.mActive)
			{
				if (owner != null && !owner.gameObject.mActive)
					Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				co.mDone = true;
				return co;
			}
			s_running.Add(co);
			Step(co);
			return co;
		}

		internal static void Stop(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine co in s_running)
			{
				if (co.mOwner == (object)owner && co.mMethodName == methodName)
					co.mDone = true;
			}
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine co in s_running)
			{
				if (co.mOwner == (object)owner)
					co.mDone = true;
			}
		}

		internal static void StopAll(GameObject go)
		{
			foreach (Coroutine co in s_running)
			{
				if (co.mOwner.mGameObject == (object)go)
					co.mDone = true;
			}
		}

		// resumes every routine whose wait ends in this phase
		internal static void Run(Phase phase)
		{
			foreach (Coroutine co in s_running.ToArray())
			{
				if (co.mDone)
					continue;
				if (co.mOwner.mDestroyed || !co.mOwner.mGameObject.mActive)
				{
					co.mDone = true;
					continue;
				}
				if (Ready(co, phase))
					Step(co);
			}
			s_running.RemoveAll(c => c.mDone);
		}

		private static bool Ready(Coroutine co, Phase phase)
		{
			object wait = co.mWait;
			// This resumes only in the FixedUpdate phase, which Engine.RunFrame runs once per
			// frame. In Unity the fixed step follows its own timestep and can run zero or several
			// times in a frame, so the wait can end at a different point.
			if (wait is WaitForFixedUpdate)
				return phase == Phase.FixedUpdate;
			if (wait is WaitForEndOfFrame)
				return phase == Phase.EndOfFrame;
			if (phase != Phase.Update)
				return false;
			if (wait is WaitForSeconds)
				return Time.time >= co.mWaitUntil;
			if (wait is Coroutine)
				return ((Coroutine)wait).mDone;
			if (wait is WWW)
				return ((WWW)wait).isDone;
			if (wait is AsyncOperation)
				return ((AsyncOperation)wait).isDone;
			return Time.frameCount > co.mWaitFrame;
		}

		private static void Step(Coroutine co)
		{
			bool more;
			try
			{
				more = co.mRoutine.MoveNext();
			}
			catch (Exception e)
			{
				Engine.LogException(e);
				more = false;
			}
			if (!more || co.mDone)
			{
				co.mDone = true;
				return;
			}
			object wait = co.mRoutine.Current;
			if (wait is IEnumerator)
				wait = Start(co.mOwner, (IEnumerator)wait, null);
			co.mWait = wait;
			co.mWaitFrame = Time.frameCount;
			if (wait is WaitForSeconds)
				co.mWaitUntil = Time.time + ((WaitForSeconds)wait).mSeconds;
		}
	}
}
