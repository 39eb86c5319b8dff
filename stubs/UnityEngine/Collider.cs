// Stand-in for Unity's colliders (UnityEngine): they keep their shape; Physics.Raycast decides hits
// from the player's touch, not from shapes.
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		private bool mEnabled = true;

		public bool enabled { get { return mEnabled; } set { mEnabled = value; } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;
	}
}
