// Stand-in for Unity's AndroidJNI (UnityEngine): raw JNI calls into the Java side, which here is the set of
// Java stand-ins in JavaClasses. References are handles into a table; a class or method that is not there
// gives a zero handle, and a call through a zero handle does nothing.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class AndroidJNI
	{
		private static readonly List<object> s_refs = new List<object>();
		private static readonly Dictionary<object, IntPtr> s_stableRefs = new Dictionary<object, IntPtr>();

		public static IntPtr FindClass(string name)
		{
			Type javaClass = AndroidJava.JavaClasses.Find(name);
			if (javaClass == null)
			{
				Debug.Log("AndroidJNI: class not found: " + name);
				return IntPtr.Zero;
			}
			return StableRef(javaClass);
		}

		public static IntPtr GetStaticMethodID(IntPtr clazz, string name, string sig)
		{
			Type javaClass = Deref(clazz) as Type;
			if (javaClass == null)
			{
				return IntPtr.Zero;
			}
			foreach (MethodInfo method in javaClass.GetMethods(BindingFlags.Public | BindingFlags.Static))
			{
				if (method.Name == name && AndroidJava.JavaClasses.Signature(method) == sig)
				{
					return StableRef(method);
				}
			}
			Debug.Log("AndroidJNI: no static method " + name + sig + " in " + AndroidJava.JavaClasses.NameOf(javaClass));
			return IntPtr.Zero;
		}

		public static IntPtr NewStringUTF(string bytes)
		{
			return NewRef(bytes);
		}

		public static void CallStaticVoidMethod(IntPtr clazz, IntPtr methodID, jvalue[] args)
		{
			MethodInfo method = Deref(methodID) as MethodInfo;
			if (method == null || Deref(clazz) as Type != method.DeclaringType)
			{
				return;
			}
			ParameterInfo[] parameters = method.GetParameters();
			object[] values = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; ++i)
			{
				values[i] = (args != null && i < args.Length) ? Deref(args[i].l) : null;
			}
			method.Invoke(null, values);
		}

		// Handles here live as long as the program, so a global reference is the handle itself and
		// deleting a local one frees nothing.
		public static IntPtr NewGlobalRef(IntPtr obj)
		{
			return obj;
		}

		public static void DeleteLocalRef(IntPtr obj)
		{
		}

		// Classes and method IDs keep one handle each, as src caches them.
		private static IntPtr StableRef(object target)
		{
			IntPtr handle;
			if (!s_stableRefs.TryGetValue(target, out handle))
			{
				handle = NewRef(target);
				s_stableRefs[target] = handle;
			}
			return handle;
		}

		private static IntPtr NewRef(object target)
		{
			s_refs.Add(target);
			return new IntPtr(s_refs.Count);
		}

		private static object Deref(IntPtr handle)
		{
			long index = handle.ToInt64() - 1;
			if (index < 0 || index >= s_refs.Count)
			{
				return null;
			}
			return s_refs[(int)index];
		}
	}
}
