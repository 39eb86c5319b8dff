// Stand-in for Unity's TrackedReference (UnityEngine): base of AnimationState; true as a bool when there.
using System;

namespace UnityEngine
{
	public class TrackedReference
	{
		public static implicit operator bool(TrackedReference exists) { return exists != null; }
	}
}
