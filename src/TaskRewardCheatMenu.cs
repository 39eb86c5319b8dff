/*
 * Provides a debug menu that forces a chosen collectible type and piece as the reward for tasks,
 * and toggles a short delay between tasks. The choice sits in static fields so it outlasts the
 * menu, and other code can query it through isCheatActive and clear it with ResetCheat. Each tap
 * advances a selection, writes it to the static fields and redraws the label. The menu reuses the
 * build-floor cheat prefab.
 */
using UnityEngine;

public class TaskRewardCheatMenu : BaseMenu
{
  /// <summary>
  /// kMaxRewards means no forced type. Because it is a const, this initializer is always 10,
  /// whatever the declaration order.
  /// </summary>
  public static int mCheatCollectibleType = kMaxRewards;
  public static int mCheatCollectibleIndex = 0;
  private const int kMaxRewards = 10;

  public static void ResetCheat()
  {
    mCheatCollectibleType = kMaxRewards;
    mCheatCollectibleIndex = 0;
  }

  public static bool isCheatActive()
  {
    return mCheatCollectibleType < kMaxRewards;
  }

  private enum CheatButton
  {
    RewardType,
    RewardIndex,
    TimeBetweenTasks,

    Num
  }

  private int[] mCheatIndex = new int[(int)CheatButton.Num];

  public TaskRewardCheatMenu() : base( UIHelper.MenuPrefab.BuildFloorCheat )
  { 
    for( int i = 0; i < (int)CheatButton.Num; ++i )
    {
      UIButton button = mPrefabSprite.ButtonEntry("Menu" + i);
      button.AddInputDelegate( InputDelegate_CheatButton );
      button.Data = i;

      mCheatIndex[i] = 0;

      // The RewardType button starts from the stored type. The other two buttons start from the
      // stored piece index, and the TimeBetweenTasks label is taken from Princess rather than from
      // this value.
      if( i == (int)CheatButton.RewardType )
      {
        mCheatIndex[i] = mCheatCollectibleType;
      }
      else
      {
        mCheatIndex[i] = mCheatCollectibleIndex;
      }

      updateCheatButton((CheatButton)i);
    }
  }
    
  void updateCheatButton( CheatButton cheatButton )
  {
    int buttonIndex = (int)cheatButton;
    UIButton button = mPrefabSprite.ButtonEntry("Menu" + buttonIndex);
    if(button)
    {
      switch( cheatButton )
      {
      case CheatButton.RewardType:
        int index = mCheatIndex[(int)CheatButton.RewardType];
        if( index < kMaxRewards )
        {
          CollectibleManager.CollectibleType rewardType = CollectibleManager.CollectibleType.SmugglerDen;
          // Adds the index to SmugglerDen, which assumes the collectible types are consecutive
          // from it. Index 10 shows "None".
          rewardType += index;

          button.Text = rewardType.ToString();
        }
        else
        {
          button.Text = "None";
        }
        break;
      
      case CheatButton.RewardIndex:
        int rewardIndex = mCheatIndex[(int)CheatButton.RewardIndex];
        button.Text = "Piece: " + rewardIndex;
        break;

      case CheatButton.TimeBetweenTasks:
        if(Princess.instance != null)
        {
          // The exact float comparison matches because the toggle below stores the same 0.2f
          // literal.
          if(Princess.instance.TaskDelayPlayTimeMinutes == 0.2f)
          {
            button.Text = "Time - short";
          }
          else
          {
            button.Text = "Time - default";
          }
        }
        break;
      }
    }
  }
  
  void InputDelegate_CheatButton( ref POINTER_INFO ptr )
  {
    if( ptr.evt != POINTER_INFO.INPUT_EVENT.TAP )
      return;	
    
    AudioManager.PlayUIEvent( "Accept" );

    CheatButton cheatButton = (CheatButton)(int)ptr.targetObj.Data;
    switch( cheatButton )
    {
    case CheatButton.RewardType:
      int index = mCheatIndex[(int)CheatButton.RewardType] + 1;
      // Cycles from 0 to 10, where 10 turns the cheat off.
      if(index > kMaxRewards)
      {
        index = 0;
      }
      mCheatIndex[(int)CheatButton.RewardType] = index;
      mCheatCollectibleType = index;
      updateCheatButton( CheatButton.RewardType );
      break;
      
    case CheatButton.RewardIndex:
      int rewardIndex = mCheatIndex[(int)CheatButton.RewardIndex] + 1;
      // The piece index cycles from 0 to 4.
      if(rewardIndex > 4)
      {
        rewardIndex = 0;
      }
      mCheatIndex[(int)CheatButton.RewardIndex] = rewardIndex;
      mCheatCollectibleIndex = rewardIndex;
      updateCheatButton( CheatButton.RewardIndex );
      break;

    case CheatButton.TimeBetweenTasks:
      if(Princess.instance != null)
      {
        if(Princess.instance.TaskDelayPlayTimeMinutes == 0.2f)
        {
          // Passing -1 switches back from the short setting, and the label then reads "default".
          // If there is no Princess instance, the tap does nothing.
          Princess.instance.SetTaskTimes(-1f);
        }
        else
        {
          Princess.instance.SetTaskTimes(0.2f);
        }
        updateCheatButton( CheatButton.TimeBetweenTasks );
      }
      break;
    }
  }
}
