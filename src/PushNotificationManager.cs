/*
 * Keeps a registration flag on a scene component that is found on demand. Awake and Start reset
 * the flag to false, and only the two register methods change it after that.
 */
using UnityEngine;
using VoxelBusters.NativePlugins;

public class PushNotificationManager : MonoBehaviour
{
  bool m_registered;
  
  private static PushNotificationManager _instance;
  
  public static PushNotificationManager Instance
  {
    get {
      // The second test catches a destroyed Unity object, which the null check alone would miss.
      if (_instance == null || !_instance)
        _instance = FindObjectOfType( typeof( PushNotificationManager ) ) as PushNotificationManager;
      return _instance;
    }
  }
  
  void Awake()
  {
    Debug.Log("PushNotificationManager::Awake");
    _instance = Instance;

    m_registered = false;
  }
  
  void Start()
  {
    Debug.Log("PushNotificationManager::Start");
    m_registered = false;
  }
  
  public void RegisterForPushNotification()
  {
    m_registered = true;
  }
  
  public void UnRegisterForPushNotification()
  {
    m_registered = false;
  }
}
