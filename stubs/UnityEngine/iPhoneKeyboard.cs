// Stand-in for Unity's on-screen keyboard (UnityEngine iPhoneKeyboard, used on Android too): Open
// shows a keyboard that stays active until the host types into it (host API HostType) or the game
// closes it.
using System;

namespace UnityEngine
{
	public enum iPhoneKeyboardType
	{
		Default = 0
	}

	public sealed class iPhoneKeyboard
	{
		private static iPhoneKeyboard s_current;

		private string mText;
		private bool mActive = true;
		private bool mDone;

		private iPhoneKeyboard(string text)
		{
			mText = text ?? "";
		}

		internal static void Reset() { s_current = null; }

		// host API: the keyboard that is open now (null when none)
		public static iPhoneKeyboard Current
		{
			get { return s_current != null && s_current.mActive && !s_current.mDone ? s_current : null; }
		}

		// host API: types `text` into the open keyboard and closes it as done; false when none is open
		public static bool HostType(string text)
		{
			iPhoneKeyboard k = Current;
			if (k == null)
				return false;
			k.mText = text ?? "";
			k.mDone = true;
			k.mActive = false;
			return true;
		}

		public static iPhoneKeyboard Open(string text, iPhoneKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
		{
			s_current = new iPhoneKeyboard(text);
			return s_current;
		}


		public string text { get { return mText; } set { mText = value ?? ""; } }
		public bool done { get { return mDone; } }

		public bool active
		{
			get { return mActive; }
			set { mActive = value; }
		}
	}
}
