/*
 * Static bridge from Unity to Java code on Android using raw JNI calls. Most commands look up a
 * launcher activity class by name on every call and invoke its static two-string method with a
 * command name and an argument. A purchase with extra parameters uses a three-string method
 * instead. ViewMoreGame, ExitGame and CheckBgMusic use a second class whose global reference
 * GetIAPPtr caches in m_AndroidClass.
 */
using UnityEngine;
using System;

public class CZalvodorIAPInterface {

	/// <summary>
	/// Zero until the first GetIAPPtr call, then a global JNI reference that later calls reuse.
	/// </summary>
	public static IntPtr m_AndroidClass = IntPtr.Zero;

	/// <summary>
	/// Caches the ZalvodorIAP class reference on first use; later calls reuse it.
	/// </summary>
	public static IntPtr GetIAPPtr() {
		if( IntPtr.Zero == m_AndroidClass ) {
			IntPtr localClass = AndroidJNI.FindClass("com.zenmetor.android.zalvodorIAP.ZalvodorIAP");
			// JNI local references stop being valid once the native frame returns, so a global
			// reference is kept and the local one is released at once.
			m_AndroidClass = AndroidJNI.NewGlobalRef(localClass);
			AndroidJNI.DeleteLocalRef(localClass);
		}
		return m_AndroidClass;
	}

	public static void BuyProduct( string pruductId ) {
		Debug.Log("[j.doe] buy product " + pruductId );
		IntPtr iaphelper;
		IntPtr startvideo;
		// Element 0 holds the command name and element 1 its argument, matching the (String,
		// String) void signature.
		jvalue[] jniArgs = new jvalue[2];
		iaphelper = AndroidJNI.FindClass("com.zenmetor.plugins.AUnityInstaller.UnityLauncherActivity");
		startvideo = AndroidJNI.GetStaticMethodID(iaphelper, "InCommand",
			                                      "(Ljava/lang/String;Ljava/lang/String;)V");
		jniArgs[0].l = AndroidJNI.NewStringUTF("BuyProduct");
		jniArgs[1].l = AndroidJNI.NewStringUTF(pruductId);
		AndroidJNI.CallStaticVoidMethod(iaphelper, startvideo, jniArgs);
	}

	public static void BuyProduct( string pruductId , string strHc , string strSc) {

		// Product id first, then the two extra strings, in the order the three-String signature
		// expects.
		jvalue[] jniArgs = new jvalue[3];
		jniArgs[0].l = AndroidJNI.NewStringUTF( pruductId );
		jniArgs[1].l = AndroidJNI.NewStringUTF( strHc );
		jniArgs[2].l = AndroidJNI.NewStringUTF( strSc );

		IntPtr iaphelper = AndroidJNI.FindClass("com.zenmetor.plugins.AUnityInstaller.UnityLauncherActivity");
		IntPtr startvideo = AndroidJNI.GetStaticMethodID(iaphelper, "BuyDynamicProduct",
			                                      "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V");
		AndroidJNI.CallStaticVoidMethod(iaphelper, startvideo, jniArgs);
	}

	/// <summary>
	/// Uses the cached ZalvodorIAP class, unlike the InCommand calls on the launcher activity.
	/// </summary>
	public static void ViewMoreGame() {
		IntPtr iapHelper = GetIAPPtr();
		IntPtr ptrInit = AndroidJNI.GetStaticMethodID(iapHelper, "ViewMoreGame", "()V");
		// An empty argument array matches the no-argument ()V signature.
		jvalue[] jniArgs = new jvalue[0];
		AndroidJNI.CallStaticVoidMethod(iapHelper, ptrInit, jniArgs);
	}

	public static void GiftRequest() {
		IntPtr iaphelper;
		IntPtr startvideo;
		jvalue[] jniArgs = new jvalue[2];
		iaphelper = AndroidJNI.FindClass("com.zenmetor.plugins.AUnityInstaller.UnityLauncherActivity");
		startvideo = AndroidJNI.GetStaticMethodID(iaphelper, "InCommand",
			"(Ljava/lang/String;Ljava/lang/String;)V");
		jniArgs[0].l = AndroidJNI.NewStringUTF("StartSendGoods");
		// This command takes no argument, so an empty string fills the second slot of the
		// signature.
		jniArgs[1].l = AndroidJNI.NewStringUTF("");
		AndroidJNI.CallStaticVoidMethod(iaphelper, startvideo, jniArgs);
	}

	public static void ExitGame()
	{
		IntPtr iapHelper = GetIAPPtr();
		IntPtr ptrInit = AndroidJNI.GetStaticMethodID(iapHelper, "ExitGame", "()V");
		jvalue[] jniArgs = new jvalue[0];
		AndroidJNI.CallStaticVoidMethod(iapHelper, ptrInit, jniArgs);
	}

	public static void CheckBgMusic()
	{
		IntPtr iapHelper = GetIAPPtr();
		IntPtr ptrInit = AndroidJNI.GetStaticMethodID(iapHelper, "CheckSDKBeginMusicSeting", "()V");
		jvalue[] jniArgs = new jvalue[0];
		AndroidJNI.CallStaticVoidMethod(iapHelper, ptrInit, jniArgs);
	}

	public static void PopupFriends() {
		IntPtr iaphelper;
		IntPtr startvideo;
		jvalue[] jniArgs = new jvalue[2];
		iaphelper = AndroidJNI.FindClass("com.zenmetor.plugins.AUnityInstaller.UnityLauncherActivity");
		startvideo = AndroidJNI.GetStaticMethodID(iaphelper, "InCommand",
			"(Ljava/lang/String;Ljava/lang/String;)V");
		jniArgs[0].l = AndroidJNI.NewStringUTF("PopupFriends");
		// An empty string fills the second slot for this argument-less command.
		jniArgs[1].l = AndroidJNI.NewStringUTF("");
		AndroidJNI.CallStaticVoidMethod(iaphelper, startvideo, jniArgs);
	}

	public static void sendMyFriends(string str) {
		IntPtr iaphelper;
		IntPtr startvideo;
		jvalue[] jniArgs = new jvalue[2];
		iaphelper = AndroidJNI.FindClass("com.zenmetor.plugins.AUnityInstaller.UnityLauncherActivity");
		startvideo = AndroidJNI.GetStaticMethodID(iaphelper, "InCommand",
			"(Ljava/lang/String;Ljava/lang/String;)V");
		jniArgs[0].l = AndroidJNI.NewStringUTF("ReadFriendRecv");
		// str is forwarded unchanged as the command's argument.
		jniArgs[1].l = AndroidJNI.NewStringUTF(str);
		AndroidJNI.CallStaticVoidMethod(iaphelper, startvideo, jniArgs);
	}

	public static void searchProduct() {
		IntPtr iaphelper;
		IntPtr startvideo;
		jvalue[] jniArgs = new jvalue[2];
		iaphelper = AndroidJNI.FindClass("com.zenmetor.plugins.AUnityInstaller.UnityLauncherActivity");
		startvideo = AndroidJNI.GetStaticMethodID(iaphelper, "InCommand",
			"(Ljava/lang/String;Ljava/lang/String;)V");
		jniArgs[0].l = AndroidJNI.NewStringUTF("seachProduct");
		// Like the other argument-less commands, an empty string fills the second slot.
		jniArgs[1].l = AndroidJNI.NewStringUTF("");
		AndroidJNI.CallStaticVoidMethod(iaphelper, startvideo, jniArgs);
	}
}
