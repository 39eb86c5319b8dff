// Stand-in for Unity's Input (UnityEngine): the player sets one touch or key for the next frame
// (host API SetTouch/SetKeyDown); the scripts read it during that frame, then it is gone.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3
	}

	public struct Touch
	{
		internal Vector2 mPosition;
		internal TouchPhase mPhase;

		public Vector2 position { get { return mPosition; } }
		public TouchPhase phase { get { return mPhase; } }
	}

	public sealed class Input
	{
		private static bool s_hasPendingTouch;
		private static Touch s_pendingTouch;
		private static GameObject s_pendingHit;
		private static readonly List<KeyCode> s_pendingKeys = new List<KeyCode>();

		private static bool s_hasTouch;
		private static Touch s_touch;
		private static GameObject s_hit;
		private static readonly List<KeyCode> s_keys = new List<KeyCode>();
		private static bool s_multiTouchEnabled = true;

		// host API: one touch for the next frame only; Physics.Raycast in that frame hits `hit` (null = nothing)
		public static void SetTouch(TouchPhase phase, Vector2 position, GameObject hit)
		{
			Touch t = new Touch();
			t.mPhase = phase;
			t.mPosition = position;
			s_pendingTouch = t;
			s_hasPendingTouch = true;
			s_pendingHit = hit;
		}

		// host API: the key counts as pressed down in the next frame only
		public static void SetKeyDown(KeyCode key)
		{
			s_pendingKeys.Add(key);
		}

		public static int touchCount { get { return s_hasTouch ? 1 : 0; } }

		public static Touch GetTouch(int index)
		{
			if (!s_hasTouch || index != 0)
				throw new ArgumentException("Index out of bounds.");
			return s_touch;
		}

		public static bool multiTouchEnabled { get { return s_multiTouchEnabled; } set { s_multiTouchEnabled = value; } }

		public static bool GetKeyDown(KeyCode key) { return s_keys.Contains(key); }

		// the object a raycast hits in this frame
		internal static GameObject TouchedObject { get { return s_hasTouch ? s_hit : null; } }

		internal static void BeginFrame()
		{
			s_hasTouch = s_hasPendingTouch;
			s_touch = s_pendingTouch;
			s_hit = s_pendingHit;
			s_hasPendingTouch = false;
			s_pendingHit = null;
			s_keys.Clear();
			s_keys.AddRange(s_pendingKeys);
			s_pendingKeys.Clear();
		}

		internal static void EndFrame()
		{
			s_hasTouch = false;
			s_hit = null;
			s_keys.Clear();
		}

		internal static void Reset()
		{
			s_hasPendingTouch = false;
			s_pendingHit = null;
			s_pendingKeys.Clear();
			s_multiTouchEnabled = true;
			EndFrame();
		}
	}
}
