// Stand-in for Unity's Java class com.unity3d.player.UnityPlayer: the current activity, and
// UnitySendMessage, by which Java code answers a GameObject (by name) in a later frame.
using UnityEngine;

namespace AndroidJava
{
	internal static class UnityPlayer
	{
		private static readonly Activity s_activity = new Activity();

		public static Activity currentActivity
		{
			get { return s_activity; }
		}

		public static void UnitySendMessage(string gameObjectName, string methodName, string message)
		{
			NativeSession.Post(() =>
			{
				GameObject receiver = GameObject.Find(gameObjectName);
				if (receiver == null)
				{
					Debug.Log("UnitySendMessage: object " + gameObjectName + " not found for " + methodName);
					return;
				}
				receiver.SendMessage(methodName, message);
			});
		}
	}
}
