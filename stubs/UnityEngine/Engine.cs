// Stand-in for Unity's player loop (UnityEngine, host API): the object registry, the frame loop that
// sends Start/Update/LateUpdate and runs coroutines, end-of-frame Destroy, scene loading and the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		private static List<GameObject> s_objects = new List<GameObject>();
		private static List<GameObject> s_assets = new List<GameObject>();
		private static List<WeakReference<Object>> s_otherObjects = new List<WeakReference<Object>>();
		private static List<KeyValuePair<Object, float>> s_pendingDestroy = new List<KeyValuePair<Object, float>>();
		private static string s_dataFolder;
		private static string s_resourcesFolder;
		private static bool s_quitRequested;
		private static List<Exception> s_scriptExceptions = new List<Exception>();
		private static List<KeyValuePair<Func<bool>, Action>> s_waiting = new List<KeyValuePair<Func<bool>, Action>>();
		private static string s_pendingLevel;
		private static AsyncOperation s_pendingLevelOp;

		public static string DataFolder
		{
			get
			{
				if (s_dataFolder == null)
				{
					string env = Environment.GetEnvironmentVariable("GAME_DATA");
					s_dataFolder = Path.GetFullPath(string.IsNullOrEmpty(env) ? "./data" : env);
				}
				Directory.CreateDirectory(s_dataFolder);
				return s_dataFolder;
			}
		}

		public static string ResourcesFolder
		{
			get
			{
				if (s_resourcesFolder == null)
					s_resourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
				return s_resourcesFolder;
			}
			set { s_resourcesFolder = value; }
		}

		// the app package's assets (jar:file://...!/assets/<path> in WWW): Resources/StreamingAssets
		public static string StreamingAssetsFolder { get { return Path.Combine(ResourcesFolder, "StreamingAssets"); } }

		public static bool QuitRequested { get { return s_quitRequested; } }

		// host helper: exceptions thrown by scripts (Unity logs them and goes on); Reset clears the list
		public static List<Exception> ScriptExceptions { get { return s_scriptExceptions; } }

		// drops every object, coroutine, cache and clock; a null folder keeps the env/default data folder
		public static void Reset(string dataFolder)
		{
			foreach (GameObject go in s_objects.ToArray())
			{
				if (!go.mDestroyed && go.mTransform.mParent == null)
					Lifecycle.DestroyGameObject(go);
			}
			foreach (GameObject go in s_objects.ToArray())
				Lifecycle.DestroyGameObject(go);
			foreach (GameObject go in s_assets)
			{
				foreach (Component c in go.mComponents)
					c.mDestroyed = true;
				go.mDestroyed = true;
			}
			s_objects = new List<GameObject>();
			s_assets = new List<GameObject>();
			s_otherObjects = new List<WeakReference<Object>>();
			s_pendingDestroy = new List<KeyValuePair<Object, float>>();
			s_scriptExceptions = new List<Exception>();
			s_waiting = new List<KeyValuePair<Func<bool>, Action>>();
			s_pendingLevel = null;
			s_pendingLevelOp = null;
			Coroutines.Reset();
			Resources.Reset();
			PlayerPrefs.Reset();
			Time.Reset();
			Input.Reset();
			Application.Reset();
			iPhoneKeyboard.Reset();
			Lifecycle.s_holdAwake = false;
			s_quitRequested = false;
			if (dataFolder != null)
				s_dataFolder = Path.GetFullPath(dataFolder);
		}

		// one frame: Time, Start, FixedUpdate, Update, coroutines, LateUpdate, OnGUI, end of frame, Destroy
		public static void RunFrame()
		{
			Time.Step();
			Input.BeginFrame();

			RunStarts();
			// FixedUpdate is sent exactly once per frame here, and its coroutine phase runs once
			// with it. Unity runs the fixed step on its own timestep, so a frame there can have no
			// FixedUpdate or several.
			SendUpdate("FixedUpdate");
			Coroutines.Run(Coroutines.Phase.FixedUpdate);
			SendUpdate("Update");
			Coroutines.Run(Coroutines.Phase.Update);
			RunWaiting();
			SendUpdate("LateUpdate");
			// OnGUI is called once per frame here, with no GUI event behind it. Unity can call it
			// several times a frame, once per GUI event such as layout, repaint or input.
			SendUpdate("OnGUI");
			Coroutines.Run(Coroutines.Phase.EndOfFrame);
			RunDestroys();
			RunPendingLevel();

			Input.EndFrame();
		}

		// an engine action that waits for a condition (checked each frame after Update)
		internal static void WhenDone(Func<bool> condition, Action action)
		{
			s_waiting.Add(new KeyValuePair<Func<bool>, Action>(condition, action));
		}

		private static void RunWaiting()
		{
			foreach (KeyValuePair<Func<bool>, Action> w in s_waiting.ToArray())
			{
				if (w.Key())
				{
					s_waiting.Remove(w);
					w.Value();
				}
			}
		}

		// Application.LoadLevel*: the level is the scene view Resources/Scenes/<name>.scene
		internal static void LoadLevel(string name, bool additive)
		{
			if (!additive)
			{
				foreach (GameObject go in s_objects.ToArray())
				{
					if (!go.mDestroyed && go.mTransform.mParent == null && !go.mDontDestroyOnLoad)
						Lifecycle.DestroyGameObject(go);
				}
			}
			LoadScene("Scenes/" + name);
		}

		internal static AsyncOperation LoadLevelLater(string name)
		{
			s_pendingLevel = name;
			s_pendingLevelOp = new AsyncOperation(false);
			return s_pendingLevelOp;
		}

		private static void RunPendingLevel()
		{
			if (s_pendingLevel == null)
				return;
			string name = s_pendingLevel;
			AsyncOperation op = s_pendingLevelOp;
			s_pendingLevel = null;
			s_pendingLevelOp = null;
			LoadLevel(name, false);
			op.mDone = true;
		}

		public static GameObject[] LoadScene(string path)
		{
			string file = Path.Combine(ResourcesFolder, path + ".scene");
			if (!File.Exists(file))
			{
				Debug.LogError("Engine.LoadScene: no scene " + file);
				return new GameObject[0];
			}
			return ViewFile.Build(File.ReadAllText(file), path, false).ToArray();
		}

		public static List<GameObject> AllGameObjects()
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in s_objects)
			{
				if (!go.mDestroyed)
					list.Add(go);
			}
			return list;
		}

		// host API: the message Unity sends to every script when the app is paused or resumed
		public static void SendApplicationPause(bool paused)
		{
			SendToAll("OnApplicationPause", paused);
		}

		internal static void RequestQuit()
		{
			SendToAll("OnApplicationQuit", null);
			s_quitRequested = true;
		}

		internal static void LogException(Exception e)
		{
			s_scriptExceptions.Add(e);
			Debug.LogException(e);
		}

		internal static void Register(GameObject go)
		{
			if (go.mIsAsset)
				s_assets.Add(go);
			else
				s_objects.Add(go);
		}

		internal static void Unregister(GameObject go)
		{
			if (go.mIsAsset)
				s_assets.Remove(go);
			else
				s_objects.Remove(go);
		}

		// textures, clips, materials and other objects that are not part of a GameObject
		internal static void RegisterOther(Object o)
		{
			if (s_otherObjects.Count >= 4096 && (s_otherObjects.Count & 1023) == 0)
			{
				Object dummy;
				s_otherObjects.RemoveAll(w => !w.TryGetTarget(out dummy));
			}
			s_otherObjects.Add(new WeakReference<Object>(o));
		}

		private static List<MonoBehaviour> LiveScripts()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in s_objects.ToArray())
			{
				if (go.mDestroyed || !go.mActive)
					continue;
				foreach (Component c in go.mComponents)
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && !mb.mDestroyed)
						list.Add(mb);
				}
			}
			return list;
		}

		// a per-frame message: only to started, enabled scripts of active objects
		private static void SendUpdate(string message)
		{
			foreach (MonoBehaviour mb in LiveScripts())
			{
				if (!mb.mDestroyed && mb.mGameObject.mActive && mb.mAwoken && mb.mEnabled && mb.mStarted)
					Messages.Call(mb, message);
			}
		}

		// an engine message (with its argument) to every live script of an active object
		private static void SendToAll(string message, object arg)
		{
			foreach (MonoBehaviour mb in LiveScripts())
			{
				if (mb.mDestroyed || !mb.mGameObject.mActive || !mb.mAwoken)
					continue;
				MethodInfo m = Messages.Find(mb.GetType(), message);
				if (m != null)
					Messages.Invoke(mb, m, arg);
			}
		}

		private static void RunStarts()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				bool any = false;
				foreach (MonoBehaviour mb in LiveScripts())
				{
					if (mb.mStarted || !mb.mAwoken || !mb.mEnabled || mb.mDestroyed || !mb.mGameObject.mActive)
						continue;
					mb.mStarted = true;
					any = true;
					Messages.Call(mb, "Start");
				}
				if (!any)
					break;
			}
		}

		internal static void DestroyLater(Object obj, float delay)
		{
			if ((object)obj == null || obj.mDestroyed)
				return;
			s_pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		private static void RunDestroys()
		{
			List<KeyValuePair<Object, float>> due = s_pendingDestroy.FindAll(p => p.Value <= Time.time);
			s_pendingDestroy.RemoveAll(p => p.Value <= Time.time);
			foreach (KeyValuePair<Object, float> p in due)
				DestroyNow(p.Key);
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.mDestroyed)
				return;
			if (obj is GameObject)
				Lifecycle.DestroyGameObject((GameObject)obj);
			else if (obj is Transform)
				Debug.LogError("Destroying the transform component is not allowed.");
			else if (obj is Component)
				Lifecycle.DestroyComponent((Component)obj);
			else
				obj.mDestroyed = true;
		}

		// FindObjectOfType(s) (active scene objects) and Resources.FindObjectsOfTypeAll (everything)
		internal static Object[] FindObjects(Type type, bool all, bool firstOnly)
		{
			List<Object> list = new List<Object>();
			List<GameObject> gos = new List<GameObject>(s_objects);
			if (all)
				gos.AddRange(s_assets);
			foreach (GameObject go in gos)
			{
				if (go.mDestroyed || (!all && !go.mActive))
					continue;
				if (type.IsInstanceOfType(go))
					list.Add(go);
				foreach (Component c in go.mComponents)
				{
					if (!c.mDestroyed && type.IsInstanceOfType(c))
						list.Add(c);
				}
				if (firstOnly && list.Count > 0)
					break;
			}
			if (all || !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
			{
				foreach (WeakReference<Object> w in s_otherObjects)
				{
					Object o;
					if (w.TryGetTarget(out o) && !o.mDestroyed && type.IsInstanceOfType(o))
						list.Add(o);
				}
			}
			Array typed = Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), list.Count);
			for (int i = 0; i < list.Count; i++)
				typed.SetValue(list[i], i);
			return (Object[])typed;
		}

		// GameObject.Find: an active object by name, or by path "a/b" from a root ("/a/b" too)
		internal static GameObject FindGameObject(string name)
		{
			if (name == null)
				return null;
			if (name.Contains("/"))
			{
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string rootName = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject go in s_objects)
				{
					if (go.mDestroyed || go.mTransform.mParent != null || go.name != rootName)
						continue;
					Transform t = slash < 0 ? go.mTransform : go.mTransform.Find(path.Substring(slash + 1));
					if (t != null && t.mGameObject.mActive)
						return t.mGameObject;
				}
				return null;
			}
			foreach (GameObject go in s_objects)
			{
				if (!go.mDestroyed && go.mActive && go.name == name)
					return go;
			}
			return null;
		}

		private static bool s_triedGameAssembly;
		private static readonly Dictionary<string, Type> s_typeCache = new Dictionary<string, Type>();

		// a class by simple name in every loaded assembly (scripts, stand-ins)
		internal static Type FindType(string name)
		{
			Type found;
			if (s_typeCache.TryGetValue(name, out found))
				return found;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = a.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				catch (Exception)
				{
					continue;
				}
				foreach (Type t in types)
				{
					if (t != null && (t.Name == name || t.FullName == name) && typeof(Object).IsAssignableFrom(t))
					{
						found = t;
						break;
					}
				}
				if (found != null)
					break;
			}
			if (found == null && !s_triedGameAssembly)
			{
				// the scripts' assembly may not be loaded yet when the first view is read
				s_triedGameAssembly = true;
				try
				{
					Assembly.Load("Game");
					return FindType(name);
				}
				catch (Exception)
				{
				}
			}
			if (found != null)
				s_typeCache[name] = found;
			return found;
		}

		internal static Component[] ToArray(List<Component> list, Type type)
		{
			Array typed = Array.CreateInstance(typeof(Component).IsAssignableFrom(type) ? type : typeof(Component), list.Count);
			for (int i = 0; i < list.Count; i++)
				typed.SetValue(list[i], i);
			return (Component[])typed;
		}
	}
}
