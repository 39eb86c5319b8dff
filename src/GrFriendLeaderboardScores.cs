/*
 * Gathers friends' leaderboard scores into a list of DungeonFriend entries, using one of two
 * online services. The abstract base holds the list and a load state. A subclass's LoadScores
 * clears the list, then either marks the state Unavailable when offline or sets Loading and sends
 * a request. The service's result then either fills the list, makes sure the local player is
 * present and sets Done, or sets Failed. Callers poll IsLoading, DoneLoading and HasFriends to
 * know when the list can be used.
 */
using UnityEngine;
using System.Collections.Generic;
using VoxelBusters.NativePlugins;

using System;

public class DungeonFriend
{
  /// <summary>
  /// The ref parameters are only read, so callers must pass fields or variables.
  /// </summary>
  public DungeonFriend(ref string friendName, ref string friendUserId, int friendFloorCount)
  {
    name = friendName;
    userId = friendUserId;
    floorCount = friendFloorCount;
  }

  public string name;
  public string userId;
  public int floorCount;
  public bool isGameCenterFriend;
  public bool isLocalPlayer;
} // End class : DungeonFriend

public abstract class FriendLeaderboardScores
{
  public abstract void Destroy();
  public abstract void LoadScores();
  public abstract bool IsOnline();
  public abstract bool IsAvailable();
  public abstract void PromptLogin();

  public enum State
  {
    /// <summary>
    /// The order matters: DoneLoading compares with &gt;=, so Done and Unavailable both count as
    /// finished while Failed does not.
    /// </summary>
    None, Loading, Failed, Done, Unavailable
  }
  public State mState = State.None;

  protected List<DungeonFriend> mFriendList = new List<DungeonFriend>();

  public List<DungeonFriend> GetFriends
  {
    get { return mFriendList; }
  }

  public bool HasFriends()
  {
    // An Unavailable load leaves the list empty after the clear in LoadScores, so this returns
    // false in that case too.
    if (DoneLoading && mFriendList.Count > 0)
      return true;
    return false;
  }
  
  public bool IsLoading
  {
    get { return mState == State.Loading; }
  }
  
  public bool DoneLoading
  {
    get { return mState >= State.Done; }
  }

  public bool IsDoneUnavailable
  {
    get { return mState == State.Unavailable; }
  }

  public bool DidFail
  {
    get { return mState == State.Failed; }
  }

  /// <summary>
  /// When called from the subclasses, the score argument holds the number of completed floors.
  /// </summary>
  protected void AddLocalPlayer(string name, string userId, int score)
  {
    DungeonFriend df = new DungeonFriend(ref name, ref userId, score);
    df.isLocalPlayer = true;
    mFriendList.Add(df);
  }
} // End class : FriendLeaderboardScores

public class OpenFeintFriendLeaderboardScores : FriendLeaderboardScores
{
  //=================================
  public OpenFeintFriendLeaderboardScores()
  {
  }

  //=================================
  public override void Destroy()
  {
    OpenFeint.ClearDownloadScoresDelegate();
  }

  //=================================
  public override bool IsOnline()
  {
    return GrOpenFeint.instance.IsOnline;
  }

  //=================================
  public override bool IsAvailable()
  {
    return OpenFeint.hasUserApprovedFeint;
  }

  //=================================
  public override void PromptLogin()
  {
    GrOpenFeint.instance.showDash();
  }

  //=================================
  public override void LoadScores()
  {
    // A repeat call during a load is ignored, so the list isn't cleared while a callback is still
    // pending.
    if (IsLoading)  return;
    mFriendList.Clear();  
    
    if (!IsOnline()) {
        mState = State.Unavailable;
    } else {
        mState = State.Loading;

        OpenFeint.DownloadScores(GrOpenFeint.kHighScroreLeaderboardID, FriendScoresCallback);
    }
    
  }

  void FriendScoresCallback(bool success, OpenFeint.Score[] scores)
  {
    if(!success)
    {
      // The list stays as LoadScores cleared it, so a failed load shows no entries.
      mState = State.Failed;
      return;
    }
    
    bool bFoundLocalScore = false;
    string localPlayerId = GrOpenFeint.instance.UserID;
    if( scores != null && scores.Length > 0 )
    {
      foreach( OpenFeint.Score score in scores )
      {
        DungeonFriend df = new DungeonFriend(ref score.name, ref score.userId, Convert.ToInt32(score.score));
        // UserID reads "none" while logged out, so no entry matches then and the fallback below
        // adds the local player.
        df.isLocalPlayer = (localPlayerId == score.userId);
        if (df.isLocalPlayer)
          bFoundLocalScore = true;
        mFriendList.Add(df);
      }
    }
    // In the unlikely event there are no friends or the local user has no score, add the local we will be surr that it's there.
    if (!bFoundLocalScore)
      AddLocalPlayer(GrOpenFeint.instance.UserName, localPlayerId, FloorManager.instance.NumberOfCompletedFloors());
    
    mState = State.Done;
  }
} // End class : OpenFeintFriendLeaderboardScores

public class GameCenterFriendLeaderboardScores : FriendLeaderboardScores
{
  //=================================
  public GameCenterFriendLeaderboardScores()
  {
    // These events are static, so Destroy must be called to unsubscribe; otherwise this instance
    // keeps receiving results.
    GameCenterManager.retrieveScoresFailed += RetrieveScoresFailed;
    GameCenterManager.scoresLoaded += LoadScores;
  }
  
  //=================================
  public override void Destroy()
  {
    GameCenterManager.retrieveScoresFailed -= RetrieveScoresFailed;
    GameCenterManager.scoresLoaded -= LoadScores;
  }
  
  //=================================
  public override bool IsOnline()
  {
    return ApplicationUtilities.instance.GameCenterIsLoggedIn;
  }
  
  //=================================
  public override bool IsAvailable()
  {
    return GameCenterBinding.isGameCenterAvailable();
  }
  
  //=================================
  public override void PromptLogin()
  {
    ApplicationUtilities.instance.PromptGameCenterLogin();
  }
  
  //=================================
  public override void LoadScores()
  {
    if (IsLoading)  return;
    mFriendList.Clear();    
    
    if (!IsOnline()) {
      mState = State.Unavailable;
    } else {
      mState = State.Loading;

      // Results come back through the scoresLoaded or retrieveScoresFailed events hooked up in the
      // constructor.
      GameCenterBinding.retrieveScores(true, GameCenterLeaderboardTimeScope.AllTime, 1, 100, ApplicationUtilities.kGameCenterFloorLeaderBoard);
    }
  }

  void RetrieveScoresFailed(string error)
  {
    mState = State.Failed;
    return;
  }
   
  /// <summary>
  /// Handler for scoresLoaded. It appends to the list that the parameterless LoadScores cleared
  /// before sending the request.
  /// </summary>
  void LoadScores(List<GameCenterScore> list)
  {
    bool bFoundLocalScore = false;
    string localPlayerId = GameCenterBinding.playerIdentifier();
    foreach( GameCenterScore score in list )
    {
      DungeonFriend df = new DungeonFriend(ref score.alias, ref score.playerId, score.value);
      df.isGameCenterFriend = true;
      df.isLocalPlayer = (localPlayerId == score.playerId);
      if (df.isLocalPlayer)
        bFoundLocalScore = true;
      mFriendList.Add(df);
    }
    // In the unlikely event there are no friends or the local user has no score, add the local we will be surr that it's there.
    if (!bFoundLocalScore)
      AddLocalPlayer(GameCenterBinding.playerIdentifier(), localPlayerId, FloorManager.instance.NumberOfCompletedFloors());
    
    mState = State.Done;
  }
} // End class : GameCenterFriendLeaderboardScores
