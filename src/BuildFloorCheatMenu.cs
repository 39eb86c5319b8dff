/*
 * Provides a debug menu for building one chosen floor: one button cycles the floor type, another
 * cycles the floor within that type, and the third builds it. The two selections live in
 * mCheatIndex; each tap advances a selection, and updateCheatButton then rebuilds the affected
 * labels from FloorData. The floor type is chosen before the floor within it, so changing the type
 * resets the floor selection.
 */
using UnityEngine;

public class BuildFloorCheatMenu : BaseMenu
{
  private enum CheatButton
  {
    FloorType,
    FloorName,
    BuildFloor,

    Num
  }

  /// <summary>
  /// Current selection per button, indexed by CheatButton. Only the FloorType and FloorName slots
  /// are read.
  /// </summary>
  private int[] mCheatIndex = new int[(int)CheatButton.Num];

  public BuildFloorCheatMenu() : base( UIHelper.MenuPrefab.BuildFloorCheat )
  { 
    for( int i = 0; i < (int)CheatButton.Num; i++ )
    {
      UIButton button = mPrefabSprite.ButtonEntry("Menu" + i);
      button.AddInputDelegate( InputDelegate_CheatButton );
      button.Data = i;
      
      mCheatIndex[i] = 0;
      updateCheatButton((CheatButton)i);
    }
  }

  /// <summary>
  /// Maps the type selection to a floor type. Values 0 to 5 are cast directly, and 6, the highest
  /// the tap handler allows, becomes Special.
  /// </summary>
  Floor.FloorType CurrentFloorType
  {
    get
    {
      Floor.FloorType type = (Floor.FloorType)mCheatIndex[(int)CheatButton.FloorType];
      if( (int)type > 5 )
      {
        type = Floor.FloorType.Special;
      }

      return type;
    }
  }
    
  void updateCheatButton( CheatButton cheatButton )
  {
    int buttonIndex = (int)cheatButton;
    UIButton button = mPrefabSprite.ButtonEntry("Menu" + buttonIndex);
    if(button)
    {
      Floor.FloorType floorType = CurrentFloorType;
      int floorIndex = mCheatIndex[(int)CheatButton.FloorName];
      switch( cheatButton )
      {
      case CheatButton.FloorType:
        // Assumes the floor type text IDs run consecutively from FloorType0 in floor type order.
        // The text is prefixed with that type's color string.
        int floorTypeTextIndex = (int)GameText.ID.FloorType0 + (int)floorType;
        button.Text = FloorData.instance.GetFloorTypeColor((int)floorType) + GameText.GetString( (GameText.ID)floorTypeTextIndex );
        break;

      case CheatButton.FloorName:
        // The label reads "name index/last", so with 4 floors of the type and index 2 it shows
        // "name 2/3".
        string floorName = FloorData.instance.GetFloorEntry( floorType, floorIndex ).Name + " " + floorIndex + "/" + (FloorData.instance.NumFloorsOfType(floorType) - 1);
        if( FloorData.instance.HasFloorBeenBuilt(floorType, floorIndex) )
          floorName += " [X]";
        button.Text = floorName;
        break;

      case CheatButton.BuildFloor:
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
    case CheatButton.FloorType:
      int newIndex = mCheatIndex[0] + 1;
      if(newIndex > 6)
      {
        newIndex = 0;
      }
      mCheatIndex[0] = newIndex;
      // The floor selection goes back to 0 because the new type may have fewer floors than the old
      // index.
      mCheatIndex[1] = 0;
      updateCheatButton( cheatButton );
      updateCheatButton( CheatButton.FloorName );
      break;

    case CheatButton.FloorName:
      newIndex = mCheatIndex[1] + 1;
      // Wraps after the last floor of the type. If the type has no floors, the limit is -1 and the
      // index always returns to 0.
      if(newIndex > (FloorData.instance.NumFloorsOfType(CurrentFloorType)-1))
      {
        newIndex = 0;
      }
      mCheatIndex[1] = newIndex;
      updateCheatButton( CheatButton.FloorName );
      break;

    case CheatButton.BuildFloor:
      // The FloorName label is not refreshed here, so its "[X]" built marker appears only after a
      // later tap on FloorName or FloorType.
      FloorManager.instance.CreateFloor( CurrentFloorType, mCheatIndex[1] );
      break;
    }
  }
}
