// Stand-in for Unity's Physics, Ray and RaycastHit (UnityEngine): a raycast hits the object that the
// player's touch names for this frame (Input.SetTouch), if its layer is in the mask.
using System;

namespace UnityEngine
{
	public struct Ray
	{
		private Vector3 mOrigin;
		private Vector3 mDirection;

		public Ray(Vector3 origin, Vector3 direction) { mOrigin = origin; mDirection = direction.normalized; }

		public Vector3 origin { get { return mOrigin; } }
		public Vector3 direction { get { return mDirection; } }
	}

	public struct RaycastHit
	{
		private Transform mTransform;

		internal RaycastHit(GameObject hit)
		{
			mTransform = hit.transform;
		}

		public Transform transform { get { return mTransform; } }
	}

	public sealed class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			GameObject hit = Input.TouchedObject;
			if (hit == null || !hit.mActive || (layerMask & (1 << hit.layer)) == 0)
				return false;
			float d = Mathf.Max(0f, Vector3.Dot(hit.transform.position - ray.origin, ray.direction));
			if (d > distance)
				return false;
			hitInfo = new RaycastHit(hit);
			return true;
		}
	}
}
