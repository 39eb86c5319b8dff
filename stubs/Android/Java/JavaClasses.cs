// Stand-in for the Java side of the app as the Android bridge reaches it: the Java classes src names, by
// their full names, each written as a C# class with the Java method names.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace AndroidJava
{
	internal static class JavaClasses
	{
		private static readonly Dictionary<string, Type> s_classes = new Dictionary<string, Type>
		{
			{ "com.unity3d.player.UnityPlayer", typeof(UnityPlayer) },
			{ "com.zenmetor.unity.Utils", typeof(Utils) },
			{ "com.zenmetor.plugins.AUnityInstaller.UnityLauncherActivity", typeof(UnityLauncherActivity) },
			{ "com.zenmetor.android.zalvodorIAP.ZalvodorIAP", typeof(ZalvodorIAP) },
		};

		// Takes the dotted name or JNI's slashed one.
		public static Type Find(string name)
		{
			Type javaClass;
			s_classes.TryGetValue(name.Replace('/', '.'), out javaClass);
			return javaClass;
		}

		public static string NameOf(Type javaClass)
		{
			foreach (KeyValuePair<string, Type> entry in s_classes)
			{
				if (entry.Value == javaClass)
				{
					return entry.Key;
				}
			}
			return javaClass.Name;
		}

		// The JNI signature of a method, e.g. "(Ljava/lang/String;Ljava/lang/String;)V".
		public static string Signature(MethodInfo method)
		{
			StringBuilder sig = new StringBuilder("(");
			foreach (ParameterInfo parameter in method.GetParameters())
			{
				sig.Append(TypeCode(parameter.ParameterType));
			}
			sig.Append(')').Append(TypeCode(method.ReturnType));
			return sig.ToString();
		}

		private static string TypeCode(Type type)
		{
			if (type == typeof(void)) return "V";
			if (type == typeof(bool)) return "Z";
			if (type == typeof(int)) return "I";
			if (type == typeof(long)) return "J";
			if (type == typeof(float)) return "F";
			if (type == typeof(string)) return "Ljava/lang/String;";
			return "L" + NameOf(type).Replace('.', '/') + ";";
		}
	}
}
