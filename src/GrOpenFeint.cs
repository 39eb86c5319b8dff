/*
 * Holds the OpenFeint session. A single instance, created lazily, adds the OpenFeint component to
 * a new GameObject and listens for login and logout to cache the user's id and name. It also wraps
 * the dashboard, score and achievement calls. The dashboard calls need the instance to be marked
 * initialised, and the constructor does that only for English device language with OpenFeint
 * enabled.
 */
using UnityEngine;
using VoxelBusters.NativePlugins;

public class GrOpenFeint
{
  public enum eFile
  {
    PlayerProfile,
  }

  public const string kHighScroreLeaderboardID = "955136";
  public const string kVisitingLeaderboardID = "955126";  

  /// <summary>
  /// Null while logged out. The UserID and UserName getters then return "none", and IsOnline
  /// returns false.
  /// </summary>
  private string mUserId = null;
  private string mUserName = null;
  private bool mInited = false;

  public GrOpenFeint()
  {
		GameObject gob = new GameObject("OpenFeint");
		OpenFeint opf = gob.AddComponent<OpenFeint>();

    OpenFeint.OnUserLoggedIn += onUserLoggedIn;
    OpenFeint.OnUserLoggedOut += onUserLoggedOut;
    if(GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.English && Main.instance.OpenFeintEnabled == true)
    {
  		Init();
    }
  }
  
  //===============================
  private static GrOpenFeint s_instance = null;
  //===============================
  private void Init()
  {
    if(mInited == false)
    {
      mInited = true;
    }
  }

  //===============================
  public bool IsOFInitialized()
  {
    return true; 
  }

  //===============================
  public void showDash()
  {
    // When not yet initialised, this call only marks the instance initialised and opens nothing;
    // the next call opens the dashboard. The two methods below follow the same pattern.
    if (mInited == false)
      Init();
    else
      OpenFeint.LaunchDashboard();
  }
  
  //===============================
  public void showLeaderboards()
  {
    if (mInited == false)
      Init();
    else
    {
      OpenFeint.LaunchDashboardWithLeaderboardID(kHighScroreLeaderboardID);
    }
  }
  
  //===============================
  public void showAchievements()
  {
    if (mInited == false)
      Init();
    else
      OpenFeint.LaunchDashboard(OpenFeint.eDashboardPage.Achievements);
  }
  
  //===============================
  public void SetScore(int score)
  {
    // The score is sent both as a number and as its decimal string.
    OpenFeint.SubmitHighScore(score, score.ToString(), kHighScroreLeaderboardID);
  }

  //===============================
  public void unlockAchievement(string achievement)
  {
    OpenFeint.UnlockAchievement(achievement);
  }

  //===============================
  public string UserID
  {
    get
    {
      return mUserId == null ? "none" : mUserId;
    }
  }
  
  //===============================
  public string UserName
  {
    get
    {
      return mUserName == null ? "none" : mUserName;
    }
  }
  
  //===============================
  public bool IsOnline
  {
    get
    {
      if (mUserId == null)
        return false;
      if (OpenFeint.isOnline == false)
        return false;
      return true;
    }
  }
  
  //===============================
  public static GrOpenFeint instance
  {
    get 
    {
      // Built on first access, which also runs the constructor's GameObject and event setup.
      if (s_instance == null)
        s_instance = new GrOpenFeint();
      return s_instance;
    }
  }

	//=================================
	private void onUserLoggedIn(string userId)
	{
    mUserId = userId;
    mUserName = OpenFeint.localUserName;
    // GrFlurry is notified only if its GrSingleton has been created.
    if (GrSingleton<GrFlurry>.instance != null)
      GrSingleton<GrFlurry>.instance.HandleOpenFeintLogIn();

    PlayerData.instance.OnOpenFeintLogin();
  }

	//=================================
	private void onUserLoggedOut(string userId)
	{
    mUserId = null;
    mUserName = null;
  }

} // End class : GrOpenFeint
