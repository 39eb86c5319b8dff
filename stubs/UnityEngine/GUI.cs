// Stand-in for Unity's immediate-mode GUI (UnityEngine): GUI, GUILayout, GUISkin, GUIStyle. Nothing is
// drawn; a skin keeps one style per name, and a style and GUI keep what is set on them.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperRight = 2
	}

	public sealed class GUIStyle
	{
		public TextAnchor alignment;
	}

	public sealed class GUISkin : Object
	{
		private readonly Dictionary<string, GUIStyle> mStyles = new Dictionary<string, GUIStyle>();

		public GUIStyle GetStyle(string styleName)
		{
			GUIStyle s;
			if (!mStyles.TryGetValue(styleName, out s))
			{
				s = new GUIStyle();
				mStyles[styleName] = s;
			}
			return s;
		}
	}

	public sealed class GUILayoutOption
	{
		internal GUILayoutOption() { }
	}

	public class GUI
	{
		private static GUISkin s_skin;

		public static Color contentColor = Color.white;

		public static GUISkin skin
		{
			get
			{
				if (s_skin == null)
					s_skin = new GUISkin();
				return s_skin;
			}
		}

		public static void BeginGroup(Rect position) { }

		public static void EndGroup() { }
	}

	public class GUILayout
	{
		public static void BeginArea(Rect screenRect) { }

		public static void EndArea() { }

		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }

		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }
		public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(); }
	}
}
