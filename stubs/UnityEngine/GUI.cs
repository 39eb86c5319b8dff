// Stand-in for Unity's immediate-mode GUI (UnityEngine): GUI, GUILayout, GUISkin, GUIStyle. Nothing is
// drawn; the calls keep their state (colour, style, group nesting, last label).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}

	public sealed class GUIStyle
	{
		public string name = "";
		public TextAnchor alignment = TextAnchor.UpperLeft;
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
				s.name = styleName;
				mStyles[styleName] = s;
			}
			return s;
		}
	}

	public sealed class GUILayoutOption
	{
		internal readonly string mKind;
		internal readonly object mValue;

		internal GUILayoutOption(string kind, object value) { mKind = kind; mValue = value; }
	}

	public class GUI
	{
		private static GUISkin s_skin;
		private static readonly Stack<Rect> s_groups = new Stack<Rect>();

		public static Color contentColor = Color.white;

		public static GUISkin skin
		{
			get
			{
				if (s_skin == null)
					s_skin = new GUISkin();
				return s_skin;
			}
			set { s_skin = value; }
		}

		public static void BeginGroup(Rect position) { s_groups.Push(position); }

		public static void EndGroup()
		{
			if (s_groups.Count > 0)
				s_groups.Pop();
		}
	}

	public class GUILayout
	{
		private static readonly Stack<Rect> s_areas = new Stack<Rect>();

		// the text of the last label (nothing is drawn)
		internal static string s_lastLabel;

		public static void BeginArea(Rect screenRect) { s_areas.Push(screenRect); }

		public static void EndArea()
		{
			if (s_areas.Count > 0)
				s_areas.Pop();
		}

		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { s_lastLabel = text; }

		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption("ExpandWidth", expand); }
		public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption("ExpandHeight", expand); }
	}
}
