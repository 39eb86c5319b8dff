// Stand-in for Unity's AndroidJavaObject (UnityEngine): a Java object reached by name through the Java
// stand-ins in JavaClasses; methods and static fields are found by their Java names.
using System;
using System.Reflection;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		// The Java object, or null when this stands for a class.
		internal object mJavaObject;
		internal Type mJavaClass;

		internal AndroidJavaObject(object javaObject)
		{
			mJavaObject = javaObject;
			mJavaClass = javaObject.GetType();
		}

		protected AndroidJavaObject(Type javaClass)
		{
			mJavaClass = javaClass;
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			return Convert<ReturnType>(Invoke(mJavaObject, BindingFlags.Instance, methodName, args));
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			return Convert<ReturnType>(Invoke(null, BindingFlags.Static, methodName, args));
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			PropertyInfo property = mJavaClass.GetProperty(fieldName, BindingFlags.Public | BindingFlags.Static);
			if (property == null)
			{
				throw new AndroidJavaException("java.lang.NoSuchFieldError: " + fieldName);
			}
			return Convert<FieldType>(property.GetValue(null));
		}

		public void Dispose()
		{
			mJavaObject = null;
		}

		private object Invoke(object target, BindingFlags binding, string methodName, object[] args)
		{
			foreach (MethodInfo method in mJavaClass.GetMethods(BindingFlags.Public | binding))
			{
				// First public method with this name and argument count wins, argument types
				// ignored, unlike Unity, which matches a signature built from them.
				if (method.Name == methodName && method.GetParameters().Length == args.Length)
				{
					return method.Invoke(target, args);
				}
			}
			throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
		}

		private static T Convert<T>(object value)
		{
			if (typeof(T) == typeof(AndroidJavaObject))
			{
				return (T)(object)(value == null ? null : new AndroidJavaObject(value));
			}
			return (T)value;
		}
	}

	internal class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message)
		{
		}
	}
}
