// Stand-in for Unity's renderers (UnityEngine): Renderer, MeshRenderer and SkinnedMeshRenderer hold
// their materials (serialized as mMaterials); nothing is drawn.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private bool mEnabled = true;
		[SerializeField] private Material[] mMaterials = new Material[0];
		private bool mMaterialOwned;

		public bool enabled { get { return mEnabled; } set { mEnabled = value; } }

		public Material sharedMaterial
		{
			get { return mMaterials.Length > 0 ? mMaterials[0] : null; }
			set { SetFirst(value); mMaterialOwned = false; }
		}

		// as in Unity, reading `material` gives this renderer its own copy of the shared material
		public Material material
		{
			get
			{
				if (mMaterials.Length == 0 || mMaterials[0] == null)
					return null;
				if (!mMaterialOwned)
				{
					mMaterials[0] = new Material(mMaterials[0]);
					mMaterialOwned = true;
				}
				return mMaterials[0];
			}
			set { SetFirst(value); mMaterialOwned = true; }
		}

		private void SetFirst(Material m)
		{
			if (mMaterials.Length == 0)
				mMaterials = new Material[1];
			mMaterials[0] = m;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}
}
