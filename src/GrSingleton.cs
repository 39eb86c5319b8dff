//
// This Singleton abandons the evil singleton implimentation of old using statics as stand
// alone singletons.  This code provides a singleton that wraps around a class to allow
// session control on the management and behavior of that class
//
public class GrSingleton<T> where T: new()
{
  private static T sInstance = default(T);

  /// <summary>
  /// Creates the instance of the singleton. 
  /// </summary>
  /// 
  /// @returns nothing.  Use getInstance() to retrieve the instance after creating it.
  /// 
  public static void create()
  {
    // Calling create again replaces the existing instance.
    GrSingleton<T>.sInstance = new T();
  }

  public static void destroy()
  {
    // For reference types this sets the instance to null, so exists returns false afterwards.
    GrSingleton<T>.sInstance = default(T);
  }

  public static bool exists()
  {
    if( null == GrSingleton<T>.sInstance )
    {
      return false;
    }
    return true;
  }

  public static T getInstance()
  {
    return GrSingleton<T>.sInstance;
  }

  public static T instance
  {
      get { return GrSingleton<T>.sInstance; }
  }
} // End of Class : GrSingleton
