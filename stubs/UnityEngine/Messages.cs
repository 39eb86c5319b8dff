// Stand-in for Unity's script message dispatch (UnityEngine, engine internals): finds a script's
// method by name (public or private, in its class or a base class) and calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		private const BindingFlags kFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_cache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		internal static MethodInfo Find(Type type, string name)
		{
			Dictionary<string, MethodInfo> methods;
			if (!s_cache.TryGetValue(type, out methods))
			{
				methods = new Dictionary<string, MethodInfo>();
				s_cache[type] = methods;
			}
			MethodInfo found;
			if (methods.TryGetValue(name, out found))
				return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(kFlags))
				{
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
					{
						if (found == null || (found.GetParameters().Length == 1 && m.GetParameters().Length == 0))
							found = m;
					}
				}
				if (found != null)
					break;
			}
			methods[name] = found;
			return found;
		}

		// calls the method; exceptions are logged as Unity does and the frame goes on
		internal static object Invoke(MonoBehaviour target, string name, object value)
		{
			MethodInfo m = Find(target.GetType(), name);
			if (m == null)
				return null;
			return Invoke(target, m, value);
		}

		internal static object Invoke(MonoBehaviour target, MethodInfo m, object value)
		{
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1)
			{
				Type pt = ps[0].ParameterType;
				if (value == null && pt.IsValueType)
					value = Activator.CreateInstance(pt);
				args = new object[] { value };
			}
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Engine.LogException(e.InnerException ?? e);
			}
			catch (ArgumentException e)
			{
				Engine.LogException(e);
			}
			return null;
		}

		// an engine message (Awake, Update, ...): a routine returned by it runs as a coroutine
		internal static void Call(MonoBehaviour target, string name)
		{
			MethodInfo m = Find(target.GetType(), name);
			if (m == null || m.GetParameters().Length != 0)
				return;
			object result = Invoke(target, m, null);
			if (result is IEnumerator && !target.mDestroyed)
				target.StartCoroutine((IEnumerator)result);
		}

		// SendMessage: every script on the object that has the method gets it
		internal static void Send(GameObject go, string name, object value)
		{
			bool received = false;
			if (go != null && !go.mDestroyed)
			{
				foreach (Component c in go.mComponents.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null || mb.mDestroyed)
						continue;
					MethodInfo m = Find(mb.GetType(), name);
					if (m == null)
						continue;
					received = true;
					object result = Invoke(mb, m, value);
					if (result is IEnumerator && !mb.mDestroyed)
						mb.StartCoroutine((IEnumerator)result);
				}
			}
			if (!received)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}
	}
}
