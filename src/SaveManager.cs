/*
 * Coordinates saving the game to files under Main.SaveFilePath: an autosave, a backup that is
 * written first, and a visiting save whose path is only exposed here. AutoSave writes through
 * TrySaveGame while saves are enabled and no saved game is loading. An optional iCloud upload of
 * the autosave bytes runs once per registered completion callback, and CloudBlobHeader builds a
 * header string for cloud blobs.
 */
using UnityEngine;
using System.IO;
using System;

public static class SaveManager
{
  public const int kCloudBlobHeaderVersion = 1;
  static bool mEnableICloudSave = false;
  static bool mLoadingSavedGame = false;
  static bool mLoadFailed = false;
  /// <summary>
  /// Starts as true, so nothing is saved until some caller sets DisableSaves to false.
  /// </summary>
  static bool mDisableSaves = true;
  static float mAutoSaveTimer = 0;
  static float mLastSaveTime = 0;
  static string mAutoSavePath;
  static string mVisitSavePath;
  static string mBackupSavePath;
  static Action mOnICloudSaveComplete;
  static int mLastFloorCount = -1;
  static int kBaught = -1;
  static public int IsBaught
  {
    get { return kBaught; }
    set { kBaught = value;}
  }
  //=================================
  static public bool IsLoadingSavedGame
  {
    get { return mLoadingSavedGame; }
    set { mLoadingSavedGame = value; }
  }

  //=================================
  static public bool DidLoadFail
  {
    get { return mLoadFailed; }
    set { mLoadFailed = value; }
  }

  //=================================
  static public bool DisableSaves
  {
    get { return mDisableSaves; }
    set { mDisableSaves = value; }
  }

  //=================================
  static public bool ShouldLoad
  {
    get 
    { 
      return true; 
    }
  }
  
  //=================================
  static public bool ShouldSave
  {
    get 
    { 
      if(mDisableSaves == false)
      {
        // Allows a save only if more than one second of real time has passed since AutoSave last
        // saved. For example, a save at 10.0s allows the next one only after 11.0s.
        if((Time.realtimeSinceStartup - mLastSaveTime) > 1)
          return true;
      }
      return false; 
    }
  }

  //=================================
  public static bool AutoSaveExists
  {
    get { return File.Exists(mAutoSavePath); }
  }

  //=================================
  public static string AutoSavePath
  {
    get { return mAutoSavePath; }
  }

  //=================================
  public static string BackupSavePath
  {
    get { return mBackupSavePath; }
  }

  //=================================
  public static bool VisitingSaveExists
  {
    get { return File.Exists(mVisitSavePath); }
  }

  //=================================
  public static string VisitingSavePath
  {
    get { return mVisitSavePath; }
  }


  //===============================
  static SaveManager()
  {
    mLastSaveTime = Time.realtimeSinceStartup;
    mAutoSavePath = Main.SaveFilePath+"/autosave";
    mVisitSavePath = Main.SaveFilePath+"/visiting";
    mBackupSavePath = Main.SaveFilePath+"/backupsave";
  }

  //===============================
  public static void ScheduleAutoSave()
  {
    // Saves at once rather than arming mAutoSaveTimer.
    AutoSave();
  }

  //===============================
  public static void ClearScheduledAutoSave()
  {
    mAutoSaveTimer = 0;
  }

  //===============================
  public static void Update()
  {
    // A timer of zero means no save is pending; a positive value is a real-time deadline.
    if(mAutoSaveTimer > 0 && mAutoSaveTimer < Time.realtimeSinceStartup)
      AutoSave();
  }

  //=================================
  public static void AutoSave(bool isPaused = false)
  {
    if(mDisableSaves == false && mLoadingSavedGame == false)
    {
      mAutoSaveTimer = 0;
      mLastSaveTime = Time.realtimeSinceStartup;
      // Only one thread at a time runs the save body, by locking on lockObject.
      lock(lockObject)
      {
        TrySaveGame(isPaused);
      }
    }
  }
  
  //=================================
  public static void DeleteAutoSave()
  {
    ClearScheduledAutoSave();
    // File.Delete raises no error for a missing file, so this works when either file is absent.
    File.Delete(mAutoSavePath);
    File.Delete(mBackupSavePath);
  }
  
  //=================================
  static void TrySaveGame(bool isPaused)
  {
    // Saves are switched off during the write so a nested AutoSave is skipped. The finally block
    // switches them back on even if the copy throws.
    mDisableSaves = true;
    GameObject go = new GameObject("SaveData");
    var saveData = go.AddComponent<SaveData>();
    bool didFail = false;
    try
    {
      // The game is written to the backup path first, so a failed write leaves the existing
      // autosave file untouched.
      saveData.SaveGame(ref mBackupSavePath);
    }
    catch (Exception e)
    {
      didFail = true;
      Debug.Log("ERROR: Save failed!");
      Debug.Log(e);
    }
    // The temporary SaveData object is destroyed whether or not the write succeeded.
    GameObject.Destroy(go);
    try
    {
      int numCompFloors = FloorManager.instance.NumberOfCompletedFloors();
      if (!didFail)
      {
        // The backup should be functional at this point.  Now copy it to the normal autosave.
        if (File.Exists(mBackupSavePath))
          File.Copy(mBackupSavePath, mAutoSavePath, true);
      }
    }
    finally
    {
      mDisableSaves = false;
    }
  }

  // --------------------------------------------------------------
  // iCloud
  // --------------------------------------------------------------

  public static bool EnableICloudSave
  {
    get { return mEnableICloudSave; }
    set { mEnableICloudSave = value; }
  }

  public static void SetICloudSaveCompleteCallback(Action onComplete)
  {
    mEnableICloudSave = true;
    mOnICloudSaveComplete = onComplete;
  }

  public static void ICloudSave(byte[] bytes)
  {
    if (mEnableICloudSave && FileManager.CloudStorageAvailable)
    {
      string cloudPath = FileManager.ConvertLocalPathToCloudPath(mAutoSavePath);
      // A null or empty cloud path skips the upload, and the completion callback then does not
      // run.
      if (!string.IsNullOrEmpty(cloudPath))
        FileManager.SaveFile(cloudPath, bytes, iCloudSaveOnComplete);
    }
  }

  private static void iCloudSaveOnComplete(FileData fileData)
  {
    fileData.Data = null;
    fileData = null;
    // iCloud saving switches off after each completion, so every upload needs a fresh
    // SetICloudSaveCompleteCallback or EnableICloudSave.
    mEnableICloudSave = false;
    if (mOnICloudSaveComplete != null)
    {
      mOnICloudSaveComplete();
      mOnICloudSaveComplete = null;
    }
  }

  // ===================== CLOUD BLOB INFO ============

  public static string CloudBlobHeader()
  {
    // The fields are separated by semicolons: UTC ticks, header version, completed floors. With 12
    // floors, for example, the string ends in ";1;12".
    string header =  DateTime.UtcNow.Ticks.ToString() + ";" + kCloudBlobHeaderVersion.ToString() + ";" + FloorManager.instance.NumberOfCompletedFloors();
    return header;
  }

  static UnityEngine.Object lockObject = new UnityEngine.Object();
}
