// Stand-in for Unity's script life cycle (UnityEngine, engine internals): Awake, OnEnable, OnDisable,
// component creation and activation, with Unity 3's rule that `active` is each object's own flag.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Lifecycle
	{
		// set while a scene or prefab view is built, so Awake waits for its fields
		internal static bool s_holdAwake;

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == typeof(Transform))
				return go.mTransform;
			// Only the first type of each RequireComponent is added here. Unity adds every type
			// the attribute names.
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (go.GetComponent(req.m_Type0) == null)
					AddComponent(go, req.m_Type0);
			}
			Component c = Create(go, type);
			if (!s_holdAwake)
				Awake(c);
			return c;
		}

		// makes the component without any message
		internal static Component Create(GameObject go, Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.mGameObject = go;
			go.mComponents.Add(c);
			return c;
		}

		// Awake (and OnEnable) once the object is in the scene and active
		internal static void Awake(Component c)
		{
			if (c.mDestroyed || c.mGameObject.mIsAsset || !c.mGameObject.mActive)
				return;
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null)
			{
				if (!c.mEngineAwoken)
				{
					c.mEngineAwoken = true;
					c.EngineAwake();
				}
				return;
			}
			if (mb.mAwoken)
				return;
			GameObject go = mb.mGameObject;
			mb.mAwoken = true;
			Messages.Call(mb, "Awake");
			if (!mb.mDestroyed && mb.mEnabled && go.mActive && !mb.mOnEnableSent)
			{
				mb.mOnEnableSent = true;
				Messages.Call(mb, "OnEnable");
			}
		}

		internal static void SetActive(GameObject go, bool value)
		{
			if (go.mActive == value || go.mDestroyed)
				return;
			go.mActive = value;
			if (go.mIsAsset)
				return;
			foreach (Component c in go.mComponents.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null && value)
					Awake(c);
				if (mb == null || mb.mDestroyed)
					continue;
				if (value)
				{
					if (!mb.mAwoken)
						Awake(mb);
					else if (mb.mEnabled && !mb.mOnEnableSent)
					{
						mb.mOnEnableSent = true;
						Messages.Call(mb, "OnEnable");
					}
				}
				else if (mb.mOnEnableSent)
				{
					mb.mOnEnableSent = false;
					Messages.Call(mb, "OnDisable");
				}
				if (go.mActive != value)
					break;
			}
			if (!value)
				Coroutines.StopAll(go);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || !mb.mAwoken || mb.mDestroyed || !mb.mGameObject.mActive)
				return;
			if (mb.mEnabled && !mb.mOnEnableSent)
			{
				mb.mOnEnableSent = true;
				Messages.Call(mb, "OnEnable");
			}
			else if (!mb.mEnabled && mb.mOnEnableSent)
			{
				mb.mOnEnableSent = false;
				Messages.Call(mb, "OnDisable");
			}
		}

		// OnDisable and OnDestroy, then the component counts as destroyed
		internal static void DestroyComponent(Component c)
		{
			if (c.mDestroyed)
				return;
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				if (mb.mOnEnableSent)
				{
					mb.mOnEnableSent = false;
					Messages.Call(mb, "OnDisable");
				}
				if (mb.mAwoken)
					Messages.Call(mb, "OnDestroy");
				Coroutines.StopAll(mb);
			}
			c.mDestroyed = true;
			if (c.mGameObject != null)
				c.mGameObject.mComponents.Remove(c);
		}

		internal static void DestroyGameObject(GameObject go)
		{
			if (go.mDestroyed)
				return;
			foreach (Transform child in go.mTransform.mChildren.ToArray())
				DestroyGameObject(child.mGameObject);
			foreach (Component c in go.mComponents.ToArray())
			{
				if (!(c is Transform))
					DestroyComponent(c);
			}
			Transform t = go.mTransform;
			if (t.mParent != null)
				t.mParent.mChildren.Remove(t);
			t.mParent = null;
			t.mDestroyed = true;
			go.mDestroyed = true;
			Engine.Unregister(go);
		}
	}
}
