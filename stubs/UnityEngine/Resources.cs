// Stand-in for Unity's Resources (UnityEngine): loads from Engine.ResourcesFolder: <path>.txt as a
// TextAsset, <path>.prefab (a prefab view) as a prefab asset GameObject; anything else (missing art)
// is a blank placeholder of the asked type named after the path. Each path loads once.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public sealed class Resources
	{
		private static Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

		internal static void Reset() { s_loaded = new Dictionary<string, Object>(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = path + "|" + systemTypeInstance.FullName;
			Object found;
			if (s_loaded.TryGetValue(key, out found) && found != null)
				return found;
			found = LoadFile(path, systemTypeInstance) ?? Placeholder(path, systemTypeInstance);
			s_loaded[key] = found;
			return found;
		}

		private static Object LoadFile(string path, Type type)
		{
			string basePath = Path.Combine(Engine.ResourcesFolder, path.Replace('/', Path.DirectorySeparatorChar));
			if ((type == typeof(Object) || typeof(TextAsset).IsAssignableFrom(type)) && File.Exists(basePath + ".txt"))
			{
				TextAsset text = (TextAsset)Activator.CreateInstance(typeof(TextAsset), true);
				text.name = Path.GetFileName(path);
				text.mBytes = File.ReadAllBytes(basePath + ".txt");
				return text;
			}
			if ((type == typeof(Object) || type == typeof(GameObject)) && File.Exists(basePath + ".prefab"))
				return ViewFile.Build(File.ReadAllText(basePath + ".prefab"), path, true)[0];
			return null;
		}

		private static Object Placeholder(string path, Type type)
		{
			string name = Path.GetFileName(path);
			if (type == typeof(Object) || type == typeof(GameObject))
			{
				GameObject go = new GameObject(name, true);
				return go;
			}
			// text is data, not art: a missing text asset is null, as in Unity
			if (!typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || typeof(TextAsset).IsAssignableFrom(type))
				return null;
			if (type == typeof(Texture))
				type = typeof(Texture2D);
			Object o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			Material m = o as Material;
			if (m != null)
				m.mainTexture = (Texture)Placeholder(path, typeof(Texture2D));
			return o;
		}

		public static Object[] FindObjectsOfTypeAll(Type type) { return Engine.FindObjects(type, true, false); }

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(true); }
	}
}
