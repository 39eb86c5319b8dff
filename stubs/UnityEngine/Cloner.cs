// Stand-in for Unity's Instantiate (UnityEngine, engine internals): copies a GameObject with its
// children and components. Fields are copied as Unity's serializer would (public and [SerializeField]
// fields of scripts, every field of engine components, all fields of a never-awoken prefab asset);
// references into the copied hierarchy point to the copies; arrays, lists and [Serializable] classes
// are copied, other objects are left as the new component's constructor made them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Nested containers are copied element by element here through recursion, such as an array of
	/// arrays or a List of Lists. Unity's serializer does not serialize such nested containers, so
	/// a Unity clone keeps those fields as its constructor made them.
	/// </summary>
	internal static class Cloner
	{
		private const BindingFlags kFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject;
			Component srcComp = original as Component;
			if (srcComp != null)
				srcGo = srcComp.mGameObject;
			if (srcGo == null)
				return CloneAsset(original);

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(new RefComparer());
			bool fromAsset = srcGo.mIsAsset;
			GameObject copy = CopyTree(srcGo, null, map);
			copy.name = srcGo.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
			{
				Component from = pair.Key as Component;
				if (from != null && !(from is Transform))
					CopyFields(from, (Component)pair.Value, map, fromAsset);
			}
			if (position.HasValue)
				copy.mTransform.position = position.Value;
			if (rotation.HasValue)
				copy.mTransform.rotation = rotation.Value;
			AwakeTree(copy);
			return srcComp != null ? map[srcComp] : copy;
		}

		private static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name, false);
			go.mActive = src.mActive;
			go.tag = src.tag;
			go.layer = src.layer;
			map[src] = go;
			Transform st = src.mTransform, t = go.mTransform;
			map[st] = t;
			if (parent != null)
			{
				t.mParent = parent;
				parent.mChildren.Add(t);
			}
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			foreach (Component c in src.mComponents)
			{
				if (c is Transform || c.mDestroyed)
					continue;
				map[c] = Lifecycle.Create(go, c.GetType());
			}
			foreach (Transform child in st.mChildren)
				CopyTree(child.mGameObject, t, map);
			return go;
		}

		private static void AwakeTree(GameObject go)
		{
			foreach (Component c in go.mComponents.ToArray())
				Lifecycle.Awake(c);
			foreach (Transform child in go.mTransform.mChildren.ToArray())
				AwakeTree(child.mGameObject);
		}

		private static void CopyFields(object from, object to, Dictionary<Object, Object> map, bool fromAsset)
		{
			for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				bool all = fromAsset || t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(kFields))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
						continue;
					if (!all && !f.IsPublic && f.GetCustomAttribute(typeof(SerializeField)) == null)
						continue;
					object value;
					if (CopyValue(f.GetValue(from), map, fromAsset, 0, out value))
						f.SetValue(to, value);
				}
			}
			Behaviour fromB = from as Behaviour;
			if (fromB != null)
				((Behaviour)to).mEnabled = fromB.mEnabled;
		}

		// false: leave the field as the constructor made it
		private static bool CopyValue(object value, Dictionary<Object, Object> map, bool fromAsset, int depth, out object result)
		{
			result = value;
			if (value == null)
				return true;
			if (value is Delegate || depth > 8)
				return false;
			Type vt = value.GetType();
			if (vt.IsPrimitive || vt.IsEnum || value is string || vt.IsValueType)
				return true;
			Object uo = value as Object;
			if (uo != null)
			{
				Object mapped;
				if (map.TryGetValue(uo, out mapped))
					result = mapped;
				return true;
			}
			if (vt.IsArray)
			{
				Array src = (Array)value;
				Type et = vt.GetElementType();
				Array dst = Array.CreateInstance(et, src.Length);
				for (int i = 0; i < src.Length; i++)
				{
					object v;
					if (CopyValue(src.GetValue(i), map, fromAsset, depth + 1, out v))
						dst.SetValue(v, i);
				}
				result = dst;
				return true;
			}
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList src = (IList)value;
				IList dst = (IList)Activator.CreateInstance(vt);
				foreach (object item in src)
				{
					object v;
					dst.Add(CopyValue(item, map, fromAsset, depth + 1, out v) ? v : null);
				}
				result = dst;
				return true;
			}
			if (vt.IsDefined(typeof(SerializableAttribute), false) && !vt.Assembly.GetName().Name.StartsWith("System"))
			{
				object dst;
				try
				{
					dst = Activator.CreateInstance(vt, true);
				}
				catch (MissingMethodException)
				{
					dst = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(vt);
				}
				for (Type t = vt; t != null && t != typeof(object); t = t.BaseType)
				{
					// Every field of a nested [Serializable] class is copied here, including
					// private fields without [SerializeField]. Unity's serializer applies the same
					// public-or-[SerializeField] rule inside such classes as it does for scripts,
					// so it would leave those private fields as the constructor made them.
					foreach (FieldInfo f in t.GetFields(kFields))
					{
						if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
							continue;
						object v;
						if (CopyValue(f.GetValue(value), map, fromAsset, depth + 1, out v))
							f.SetValue(dst, v);
					}
				}
				result = dst;
				return true;
			}
			return false;
		}

		// Instantiate of a texture, material or other asset: a copy of its fields
		private static Object CloneAsset(Object original)
		{
			Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
			for (Type t = original.GetType(); t != null && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(kFields))
				{
					if (!f.IsInitOnly)
						f.SetValue(copy, f.GetValue(original));
				}
			}
			copy.name = original.name + "(Clone)";
			return copy;
		}

		private sealed class RefComparer : IEqualityComparer<Object>
		{
			public bool Equals(Object a, Object b) { return ReferenceEquals(a, b); }
			public int GetHashCode(Object o) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }
		}
	}
}
