// Stand-in for Unity's prefab and scene files (UnityEngine, engine internals): reads the plain view
// format of Resources/<path>.prefab and .scene (one object per line: "<objpath>: <Type> {json}, ...")
// and builds the objects, their components and the listed field values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	internal static class ViewFile
	{
		private sealed class Entry
		{
			public string ObjPath;
			public int Line;
			public List<KeyValuePair<string, string>> Components = new List<KeyValuePair<string, string>>();
		}

		private sealed class Context
		{
			public string File;
			public bool Asset;
			public Dictionary<string, GameObject> Objects = new Dictionary<string, GameObject>();
			public List<GameObject> Roots = new List<GameObject>();
		}

		// a prefab: the returned list holds its root (named after the file); a scene: every root, awakened
		internal static List<GameObject> Build(string text, string path, bool asset)
		{
			Context ctx = new Context();
			ctx.File = path;
			ctx.Asset = asset;
			List<Entry> entries = Parse(text, path);
			if (asset)
			{
				GameObject root = new GameObject(System.IO.Path.GetFileName(path), true);
				ctx.Objects["."] = root;
				ctx.Roots.Add(root);
			}

			bool hold = Lifecycle.s_holdAwake;
			Lifecycle.s_holdAwake = true;
			List<KeyValuePair<Component, string>> fields = new List<KeyValuePair<Component, string>>();
			List<GameObject> order = new List<GameObject>();
			try
			{
				foreach (Entry e in entries)
				{
					GameObject go = Ensure(ctx, e.ObjPath);
					order.Add(go);
					List<Component> claimed = new List<Component>();
					foreach (KeyValuePair<string, string> c in e.Components)
					{
						Type type = Engine.FindType(c.Key);
						if (type == null || !typeof(Component).IsAssignableFrom(type))
						{
							Debug.LogError(path + ":" + e.Line + ": no component type " + c.Key);
							continue;
						}
						Component comp = null;
						foreach (Component existing in go.mComponents)
						{
							if (existing.GetType() == type && !claimed.Contains(existing))
							{
								comp = existing;
								break;
							}
						}
						if (comp == null)
							comp = Lifecycle.AddComponent(go, type);
						claimed.Add(comp);
						if (c.Value != null)
							fields.Add(new KeyValuePair<Component, string>(comp, c.Value));
					}
				}
				foreach (KeyValuePair<Component, string> f in fields)
					SetFields(ctx, f.Key, f.Value);
			}
			finally
			{
				Lifecycle.s_holdAwake = hold;
			}
			if (!asset)
			{
				foreach (GameObject go in order)
				{
					foreach (Component c in go.mComponents.ToArray())
						Lifecycle.Awake(c);
				}
			}
			return ctx.Roots;
		}

		private static GameObject Ensure(Context ctx, string objPath)
		{
			GameObject go;
			if (ctx.Objects.TryGetValue(objPath, out go))
				return go;
			int slash = objPath.LastIndexOf('/');
			string name = slash < 0 ? objPath : objPath.Substring(slash + 1);
			go = new GameObject(name, ctx.Asset);
			ctx.Objects[objPath] = go;
			GameObject parent = null;
			if (slash >= 0)
				parent = Ensure(ctx, objPath.Substring(0, slash));
			else if (ctx.Asset)
				parent = ctx.Objects["."];
			if (parent != null)
				go.mTransform.SetParent(parent.mTransform, false);
			else
				ctx.Roots.Add(go);
			return go;
		}

		private static List<Entry> Parse(string text, string file)
		{
			List<Entry> entries = new List<Entry>();
			string[] lines = text.Replace("\r", "").Split('\n');
			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i].Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				int colon = line.IndexOf(':');
				if (colon < 0)
				{
					Debug.LogError(file + ":" + (i + 1) + ": expected '<objpath>: <components>'");
					continue;
				}
				Entry e = new Entry();
				e.ObjPath = line.Substring(0, colon).Trim();
				e.Line = i + 1;
				string rest = line.Substring(colon + 1);
				int pos = 0;
				while (true)
				{
					while (pos < rest.Length && (rest[pos] == ' ' || rest[pos] == '\t' || rest[pos] == ','))
						pos++;
					if (pos >= rest.Length)
						break;
					int start = pos;
					while (pos < rest.Length && rest[pos] != ' ' && rest[pos] != '\t' && rest[pos] != ',' && rest[pos] != '{')
						pos++;
					string type = rest.Substring(start, pos - start);
					while (pos < rest.Length && (rest[pos] == ' ' || rest[pos] == '\t'))
						pos++;
					string json = null;
					if (pos < rest.Length && rest[pos] == '{')
					{
						int end = JsonEnd(rest, pos);
						json = rest.Substring(pos, end - pos);
						pos = end;
					}
					if (type.Length > 0)
						e.Components.Add(new KeyValuePair<string, string>(type, json));
				}
				entries.Add(e);
			}
			return entries;
		}

		// index after the JSON object that starts at `start`
		private static int JsonEnd(string s, int start)
		{
			int depth = 0;
			bool inString = false;
			for (int i = start; i < s.Length; i++)
			{
				char c = s[i];
				if (inString)
				{
					if (c == '\\')
						i++;
					else if (c == '"')
						inString = false;
				}
				else if (c == '"')
					inString = true;
				else if (c == '{' || c == '[')
					depth++;
				else if (c == '}' || c == ']')
				{
					depth--;
					if (depth == 0)
						return i + 1;
				}
			}
			return s.Length;
		}

		private const BindingFlags kFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		private static FieldInfo FindField(Type type, string name)
		{
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, kFields | BindingFlags.DeclaredOnly);
				if (f != null)
					return f;
			}
			return null;
		}

		private static void SetFields(Context ctx, object target, string json)
		{
			JsonDocument doc;
			try
			{
				doc = JsonDocument.Parse(json);
			}
			catch (JsonException e)
			{
				Debug.LogError(ctx.File + ": bad JSON for " + target.GetType().Name + ": " + e.Message);
				return;
			}
			using (doc)
				SetFields(ctx, target, doc.RootElement);
		}

		private static void SetFields(Context ctx, object target, JsonElement obj)
		{
			foreach (JsonProperty p in obj.EnumerateObject())
			{
				FieldInfo f = FindField(target.GetType(), p.Name);
				if (f == null)
				{
					Debug.LogError(ctx.File + ": " + target.GetType().Name + " has no field " + p.Name);
					continue;
				}
				try
				{
					f.SetValue(target, Convert(ctx, p.Value, f.FieldType));
				}
				catch (Exception e)
				{
					Debug.LogError(ctx.File + ": " + target.GetType().Name + "." + p.Name + ": " + e.Message);
				}
			}
		}

		private static float F(JsonElement e, int i) { return e.GetArrayLength() > i ? (float)e[i].GetDouble() : 0f; }

		private static object Convert(Context ctx, JsonElement e, Type t)
		{
			if (e.ValueKind == JsonValueKind.Null)
				return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string))
				return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			if (t == typeof(bool))
				return e.GetBoolean();
			if (t.IsEnum)
			{
				if (e.ValueKind == JsonValueKind.Number)
					return Enum.ToObject(t, e.GetInt64());
				return Enum.Parse(t, e.GetString());
			}
			if (t.IsPrimitive || t == typeof(decimal))
				return System.Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture);
			if (t == typeof(Vector3))
				return new Vector3(F(e, 0), F(e, 1), F(e, 2));
			if (t == typeof(Vector2))
				return new Vector2(F(e, 0), F(e, 1));
			if (t == typeof(Color))
				return new Color(F(e, 0), F(e, 1), F(e, 2), e.GetArrayLength() > 3 ? F(e, 3) : 1f);
			if (t == typeof(Rect))
				return new Rect(F(e, 0), F(e, 1), F(e, 2), F(e, 3));
			if (t == typeof(Quaternion))
				return e.GetArrayLength() == 3 ? Quaternion.Euler(F(e, 0), F(e, 1), F(e, 2)) : new Quaternion(F(e, 0), F(e, 1), F(e, 2), F(e, 3));
			if (typeof(Object).IsAssignableFrom(t))
				return Reference(ctx, e.GetString(), t);
			if (t.IsArray)
			{
				Type et = t.GetElementType();
				Array a = Array.CreateInstance(et, e.GetArrayLength());
				int i = 0;
				foreach (JsonElement item in e.EnumerateArray())
					a.SetValue(Convert(ctx, item, et), i++);
				return a;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type et = t.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(t);
				foreach (JsonElement item in e.EnumerateArray())
					list.Add(Convert(ctx, item, et));
				return list;
			}
			// as Unity's serializer, a class without a parameterless constructor is made without one
			object o = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			SetFields(ctx, o, e);
			return o;
		}

		// "@Res/Path": a resource; "#objpath": an object or component in the same file
		private static object Reference(Context ctx, string s, Type t)
		{
			if (string.IsNullOrEmpty(s))
				return null;
			GameObject go = null;
			if (s[0] == '@')
			{
				bool isComponent = typeof(Component).IsAssignableFrom(t);
				Object res = Resources.Load(s.Substring(1), isComponent ? typeof(GameObject) : t);
				if (!isComponent)
					return res;
				go = res as GameObject;
			}
			else if (s[0] == '#')
			{
				if (!ctx.Objects.TryGetValue(s.Substring(1), out go))
					throw new ArgumentException("no object " + s + " in the file");
			}
			else
				throw new ArgumentException("an object reference starts with @ or #: " + s);
			if (go == null || t.IsAssignableFrom(typeof(GameObject)))
				return go;
			Component c = go.GetComponent(t);
			if (c == null)
				throw new ArgumentException(s + " has no " + t.Name);
			return c;
		}
	}
}
