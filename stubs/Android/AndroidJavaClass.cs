// Stand-in for Unity's AndroidJavaClass (UnityEngine): a Java class by its full name, among the Java
// stand-ins in JavaClasses; an unknown name fails as Unity's does, with a ClassNotFoundException.
namespace UnityEngine
{
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(FindClass(className))
		{
		}

		private static System.Type FindClass(string className)
		{
			System.Type javaClass = AndroidJava.JavaClasses.Find(className);
			if (javaClass == null)
			{
				throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
			}
			return javaClass;
		}
	}
}
