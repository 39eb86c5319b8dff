// Stand-in for Unity's PlayerPrefs (UnityEngine): key/value settings kept in the file playerprefs.txt
// in the data folder (one "kind key=value" per line), read on first use and written on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public sealed class PlayerPrefs
	{
		private static Dictionary<string, object> s_values;

		internal static void Reset() { s_values = null; }

		private static string FilePath { get { return Path.Combine(Engine.DataFolder, "playerprefs.txt"); } }

		private static Dictionary<string, object> Values
		{
			get
			{
				if (s_values == null)
				{
					s_values = new Dictionary<string, object>();
					if (File.Exists(FilePath))
					{
						foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
						{
							int space = line.IndexOf(' ');
							int eq = line.IndexOf('=');
							if (space < 0 || eq < space)
								continue;
							string kind = line.Substring(0, space);
							string key = Unescape(line.Substring(space + 1, eq - space - 1));
							string value = line.Substring(eq + 1);
							if (kind == "int")
								s_values[key] = int.Parse(value, CultureInfo.InvariantCulture);
							else if (kind == "float")
								s_values[key] = float.Parse(value, CultureInfo.InvariantCulture);
							else
								s_values[key] = Unescape(value);
						}
					}
				}
				return s_values;
			}
		}

		private static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("=", "\\e"); }

		private static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length)
				{
					i++;
					sb.Append(s[i] == 'n' ? '\n' : s[i] == 'e' ? '=' : s[i]);
				}
				else
					sb.Append(s[i]);
			}
			return sb.ToString();
		}

		public static void Save()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> p in Values)
			{
				string kind = p.Value is int ? "int" : p.Value is float ? "float" : "string";
				string value = p.Value is float ? ((float)p.Value).ToString("R", CultureInfo.InvariantCulture)
					: p.Value is int ? ((int)p.Value).ToString(CultureInfo.InvariantCulture) : Escape((string)p.Value);
				sb.Append(kind).Append(' ').Append(Escape(p.Key)).Append('=').Append(value).Append('\n');
			}
			File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
		}

		private static void Set(string key, object value)
		{
			Values[key] = value;
			// Every change is written to the file at once here, whereas Unity keeps changes in
			// memory until Save is called or the application quits.
			Save();
		}

		private static T Get<T>(string key, T defaultValue)
		{
			object v;
			if (Values.TryGetValue(key, out v) && v is T)
				return (T)v;
			return defaultValue;
		}

		public static void SetInt(string key, int value) { Set(key, value); }
		public static int GetInt(string key) { return Get(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static float GetFloat(string key) { return Get(key, 0f); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }
		public static string GetString(string key) { return Get(key, ""); }
	}
}
