// Stand-in for Unity's jvalue (UnityEngine): one argument of a JNI call; src passes object references only.
using System;

namespace UnityEngine
{
	// Unity's own (lower-case) name.
#pragma warning disable CS8981
	public struct jvalue
#pragma warning restore CS8981
	{
		public IntPtr l;
	}
}
