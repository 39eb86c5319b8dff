// Stand-in for Unity's Object (UnityEngine): base of every engine object, with Unity's null rule
// (a destroyed object compares equal to null and is false as a bool), Instantiate, Destroy and Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		private static int s_nextInstanceID = 1;

		private int mInstanceID;
		private string mName;
		internal bool mDestroyed;

		public Object()
		{
			mInstanceID = s_nextInstanceID++;
		}

		public virtual string name
		{
			get { return mName; }
			set { mName = value; }
		}

		public int GetInstanceID() { return mInstanceID; }

		public override bool Equals(object o) { return CompareBaseObjects(this, o as Object); }
		public override int GetHashCode() { return mInstanceID; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		private static bool CompareBaseObjects(Object lhs, Object rhs)
		{
			bool lhsNull = (object)lhs == null || lhs.mDestroyed;
			bool rhsNull = (object)rhs == null || rhs.mDestroyed;
			if (lhsNull && rhsNull)
				return true;
			if (lhsNull || rhsNull)
				return false;
			return ReferenceEquals(lhs, rhs);
		}

		public static bool operator ==(Object x, Object y) { return CompareBaseObjects(x, y); }
		public static bool operator !=(Object x, Object y) { return !CompareBaseObjects(x, y); }
		public static implicit operator bool(Object exists) { return !CompareBaseObjects(exists, null); }

		public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Instantiate(original, position, rotation); }

		public static void Destroy(Object obj) { Engine.DestroyLater(obj, 0f); }
		public static void Destroy(Object obj, float t) { Engine.DestroyLater(obj, t); }
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
		/// <summary>
		/// The allowDestroyingAssets flag is ignored here, so both DestroyImmediate overloads do
		/// the same thing; in Unity, an asset is destroyed only when this flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { Engine.DestroyNow(obj); }

		// the object's root stays when Application.LoadLevel replaces the scene
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component)
				go = ((Component)target).gameObject;
			if (go != null)
				go.transform.root.gameObject.mDontDestroyOnLoad = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] found = Engine.FindObjects(type, false, true);
			return found.Length > 0 ? found[0] : null;
		}

		public static Object[] FindObjectsOfType(Type type) { return Engine.FindObjects(type, false, false); }
	}
}
