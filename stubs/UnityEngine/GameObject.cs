// Stand-in for Unity's GameObject (UnityEngine): a named object in the scene holding a Transform and
// other components. Unity 3 rules: `active` is the object's own flag (children keep theirs);
// SetActiveRecursively sets it on the whole hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> mComponents = new List<Component>();
		internal Transform mTransform;
		internal bool mActive = true;
		internal bool mIsAsset;
		internal bool mDontDestroyOnLoad;
		private string mTag = "Untagged";
		private int mLayer;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false) { }

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type t in components)
				AddComponent(t);
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			mIsAsset = asset;
			mTransform = new Transform();
			mTransform.mGameObject = this;
			mComponents.Add(mTransform);
			Engine.Register(this);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return mTransform; } }

		/// <summary>
		/// This stub accepts any tag string and any layer number. Unity reports an error for a tag
		/// that is not defined in its tag manager and for a layer outside 0 to 31.
		/// </summary>
		public string tag { get { return mTag; } set { mTag = value; } }
		public int layer { get { return mLayer; } set { mLayer = value; } }

		public bool active
		{
			get { return mActive; }
			set { Lifecycle.SetActive(this, value); }
		}

		// host helper: this object and all its parents are active
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = mTransform; t != null; t = t.mParent)
				{
					if (!t.mGameObject.mActive)
						return false;
				}
				return true;
			}
		}

		public void SetActiveRecursively(bool state)
		{
			Lifecycle.SetActive(this, state);
			foreach (Transform child in mTransform.mChildren.ToArray())
				child.mGameObject.SetActiveRecursively(state);
		}

		public Component AddComponent(Type componentType)
		{
			return Lifecycle.AddComponent(this, componentType);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in mComponents)
			{
				if (!c.mDestroyed && type.IsInstanceOfType(c))
					return c;
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in mComponents)
			{
				if (!c.mDestroyed && c.GetType().Name == type)
					return c;
			}
			return null;
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			Collect(type, false, true, list);
			return Engine.ToArray(list, type);
		}

		public T[] GetComponents<T>() where T : Component { return (T[])GetComponents(typeof(T)); }

		public Component GetComponentInChildren(Type type)
		{
			List<Component> list = new List<Component>();
			Collect(type, true, false, list);
			return list.Count > 0 ? list[0] : null;
		}

		public T GetComponentInChildren<T>() where T : Component { return (T)GetComponentInChildren(typeof(T)); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			Collect(type, true, includeInactive, list);
			return Engine.ToArray(list, type);
		}

		public T[] GetComponentsInChildren<T>() where T : Component { return (T[])GetComponentsInChildren(typeof(T), false); }

		// depth first, this object first; inactive objects are skipped unless asked for
		private void Collect(Type type, bool recurse, bool includeInactive, List<Component> list)
		{
			if (mDestroyed)
				return;
			if (includeInactive || mActive || !recurse)
			{
				foreach (Component c in mComponents)
				{
					if (!c.mDestroyed && type.IsInstanceOfType(c))
						list.Add(c);
				}
			}
			if (!recurse)
				return;
			foreach (Transform child in mTransform.mChildren)
				child.mGameObject.Collect(type, true, includeInactive, list);
		}

		public void SendMessage(string methodName) { Messages.Send(this, methodName, null); }
		public void SendMessage(string methodName, object value) { Messages.Send(this, methodName, value); }



		public static GameObject Find(string name) { return Engine.FindGameObject(name); }


		/// <summary>
		/// Every primitive here gets a MeshRenderer and a BoxCollider, with no MeshFilter or mesh.
		/// Unity also adds a MeshFilter holding the shape's mesh and picks a matching collider,
		/// such as a CapsuleCollider for a capsule.
		/// </summary>
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			go.AddComponent<MeshRenderer>();
			go.AddComponent<BoxCollider>();
			return go;
		}
	}

	public enum PrimitiveType
	{
		Capsule = 1
	}
}
