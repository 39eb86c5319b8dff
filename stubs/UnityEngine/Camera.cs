// Stand-in for Unity's Camera (UnityEngine): holds its settings and maps world and screen points
// (perspective, or orthographic when set) from the camera's transform and the Screen size.
using System;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public bool orthographic;
		public float orthographicSize = 5f;

		// the enabled camera tagged "MainCamera", else the one named "Main Camera"
		public static Camera main
		{
			get
			{
				Camera byName = null;
				foreach (Camera c in Object.FindObjectsOfType(typeof(Camera)))
				{
					if (!c.enabled)
						continue;
					if (c.gameObject.tag == "MainCamera")
						return c;
					if (byName == null && c.gameObject.name == "Main Camera")
						byName = c;
				}
				return byName;
			}
		}

		public float pixelWidth { get { return Screen.width; } }
		public float pixelHeight { get { return Screen.height; } }
		public float aspect { get { return pixelWidth / pixelHeight; } }

		// world units per pixel at distance z in front of the camera
		private float UnitsPerPixel(float z)
		{
			float upp = orthographic ? 2f * orthographicSize / pixelHeight
				: 2f * z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) / pixelHeight;
			return upp == 0f ? 1e-6f : upp;
		}

		// z of the result is the distance in front of the camera
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
			float upp = UnitsPerPixel(local.z);
			return new Vector3(pixelWidth / 2f + local.x / upp, pixelHeight / 2f + local.y / upp, local.z);
		}

		private Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Transform t = transform;
			float upp = UnitsPerPixel(position.z);
			Vector3 local = new Vector3((position.x - pixelWidth / 2f) * upp, (position.y - pixelHeight / 2f) * upp, position.z);
			return t.position + t.rotation * local;
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Transform t = transform;
			if (orthographic)
				return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)), t.rotation * Vector3.forward);
			Vector3 through = ScreenToWorldPoint(new Vector3(position.x, position.y, 1f));
			return new Ray(t.position, through - t.position);
		}
	}
}
