/*
 * Provides the main debug cheat menu: a fixed set of buttons shows a page of cheats from a longer
 * list, Next and Prev move between pages, and tapping a button runs that cheat. A cheat's number
 * is the page times kNumCheatsPerPage plus the button's own index, cast to CheatType. Some cheats
 * act at once on game singletons, such as currency, floors, creatures, collectibles and the store
 * test flags. Others open further cheat menus such as BuildFloorCheatMenu and TaskRewardCheatMenu.
 */
using UnityEngine;
//
// Cheat Menu
//
public class CheatMenu : BaseMenu
{
  /// <summary>
  /// Must equal the number of "Menu" buttons in the prefab, because the constructor and
  /// UpdateCheatsForPage look up "Menu0" through "Menu4".
  /// </summary>
  private const int kNumCheatsPerPage = 5;
  
  private enum CheatType
  {
    GiveSoftCurrency,
    GiveSoftCurrencySmall,
    GiveHardCurrency,
    RemoveCurrency,
    MoveResidentsIn,
    ToggleMemDisplay,
    StockAllFloors,
    TaskRewards,
    NextDoorKnocker,
    BuildMiniDungeon,
    BuildAllFloors,
    BuildFloor,
    SpawnPolkaDragon,
    SpawnFlywacket,
    SpawnUSAFlywacket,
    ResetGame,
    DumpAssets,
    OpenFeint,
    CheckForHardCodedStrings,
    LaunchTribute,
    StartCitizenThought,
    ResetGCAchievements,

    ActivateBundlePacks,

    GiveCollectibles,

    IAP_Purchase_Successful,
    IAP_Google_Cancelled,
    IAP_Google_Failed,

    Num
  };

  /// <summary>
  /// Button labels, indexed by CheatType value. The array must keep the enum's order and length, 27
  /// entries.
  /// </summary>
  private string[] s_Names =
  {
    "Give Soft Currency",
    "Give 1k Soft Currency",
    "Give Hard Currency",
    "Remove All Currency",
    "Move Residents In",
    "Toggle Mem Display",
    "Stock All Floors",
    "Task Cheats",
    "Next Door Knocker",
    "Build Mini Dungeon",
    "Build All Floors",
    "Build Floors",
    "Spawn Polka Dragon",
    "Spawn Flywacket",
    "Spawn USA Flywacket",
    "Reset Game",
    "Dump Assets",
    "Open Feint",
    "Toggle Check Strings",
    "Launch a Tribute",
    "Give Characters Thought",
    "Reset GC Achievements",
    "Activate BundlePacks",
    "Get Collectibles",
    "IAP Purchase Successful",
    "IAP Google Cancelled",
    "IAP Google Failed",
  };

  /// <summary>
  /// Starts at -1 so the constructor's call for page 0 is not skipped by the same-page check.
  /// </summary>
  int mCheatPage = -1;

  public CheatMenu() : base( UIHelper.MenuPrefab.Cheat )
  { 
    for( int i = 0; i < kNumCheatsPerPage; i++ )
    {
      UIButton button = mPrefabSprite.ButtonEntry("Menu" + i);
      button.AddInputDelegate( InputDelegate_CheatButton );
      button.Data = i;
    }

    mPrefabSprite.SetInputDelegate("Next", InputDelegate_CheatNext );
    mPrefabSprite.SetInputDelegate("Prev", InputDelegate_CheatPrev );
    if( Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android )
    {
      mPrefabSprite.SetText( "Date", BuildStamp.GetBuildStamp() );
    }
    UpdateCheatsForPage( 0 );
  }
      
  void UpdateCheatsForPage( int page )
  {
    if( mCheatPage == page )
      return;
    
    int baseCheat = page * kNumCheatsPerPage;
    for( int i = 0; i < kNumCheatsPerPage; i++ )
    {
      int cheat = baseCheat + i;
      // Buttons past the last cheat are hidden. With 27 cheats, page 5 shows cheats 25 and 26 and
      // hides the other three buttons.
      bool showButton = cheat < (int)CheatType.Num;
      
      UIButton button = mPrefabSprite.ButtonEntry("Menu" + i);
      if( showButton )
      {
        button.Text = s_Names[cheat];
      }

      mPrefabSprite.SetButtonVisible( button, showButton );
    }
    mCheatPage = page;
  }
  
  private void InputDelegate_CheatNext( ref POINTER_INFO ptr )
  {
    if( ptr.evt != POINTER_INFO.INPUT_EVENT.TAP )
      return;
    int page = mCheatPage + 1;
    // Stops at the last page that starts below Num. Going from page 5 to page 6 would start at 30,
    // which is at least 27, so the tap is ignored.
    if( kNumCheatsPerPage * page >= (int)CheatType.Num )
      return;
    
    UpdateCheatsForPage( page );
  }
  
  private void InputDelegate_CheatPrev( ref POINTER_INFO ptr )
  {
    if( ptr.evt != POINTER_INFO.INPUT_EVENT.TAP )
      return;

    if( mCheatPage == 0 )
      return;
    
    UpdateCheatsForPage( mCheatPage - 1 );
  }

  private void InputDelegate_CheatButton( ref POINTER_INFO ptr )
  {
    if( ptr.evt != POINTER_INFO.INPUT_EVENT.TAP )
      return;
    
    AudioManager.PlayUIEvent( "Accept" );

    // For example, button 3 on page 2 gives cheat 13, SpawnFlywacket.
    int cheat = (mCheatPage*kNumCheatsPerPage) + (int)ptr.targetObj.Data;

    switch( (CheatType)cheat )
    {
    case CheatType.GiveSoftCurrency:
      PlayerData.instance.AddSoftMoney( 25000 );
      break;
      
    case CheatType.GiveSoftCurrencySmall:
      PlayerData.instance.AddSoftMoney( 1000 );
      break;

    case CheatType.GiveHardCurrency:
      PlayerData.instance.AddHardMoney( 25, PlayerData.HardMoneySource.Unspecified, "Cheats", "CREDIT_IN_GAME_AWARD" );
      break;
      
    case CheatType.RemoveCurrency:
      PlayerData.instance.SubtractSoftMoney( PlayerData.instance.SoftMoney );
      PlayerData.instance.SubtractHardMoney( PlayerData.instance.HardMoney, "unknown", "DEBIT_IN_APP_PURCHASE" );
      break;

    case CheatType.MoveResidentsIn:
      FloorManager.instance.Debug_PopulateFloors();
      break;

    case CheatType.ToggleMemDisplay:
      // Flips bit 0 of the first cheat flag on each tap.
      Cheat.mFlags[0] ^= 1;
      break;

    case CheatType.StockAllFloors:
      // would be weird to make these cheat-abusable.  Just make them show off their stuff
      System.Collections.Generic.List<Floor> floors = FloorManager.instance.GetProductFloors();
      foreach( Floor floor in floors )
      {
        // Casts every product floor to ProductFloor, so a floor of another class in that list
        // would throw.
        ProductFloor prodFloor = (ProductFloor)floor;
        prodFloor.Debug_StockProducts();
      }
      break;
      
    case CheatType.TaskRewards:
      new TaskRewardCheatMenu();
      break;
    
    case CheatType.NextDoorKnocker:
      new NextDoorKnockerCheatMenu();
      break;    

    case CheatType.BuildMiniDungeon:    
      // Builds one randomly chosen floor of each of the types 0 to 4 that still has one available,
      // then up to two Residential floors. Each build is checked separately.
      for( int i = 0; i < 5; ++i )
      {
        if( FloorData.instance.GetNumRandomlyBuildableFloorsAvailable( (Floor.FloorType)i ) > 0 )
          FloorManager.instance.CreateFloor( (Floor.FloorType)i, -1 );
      }

      if( FloorData.instance.GetNumRandomlyBuildableFloorsAvailable( Floor.FloorType.Residential ) > 0 )
        FloorManager.instance.CreateFloor( Floor.FloorType.Residential, -1 );

      if( FloorData.instance.GetNumRandomlyBuildableFloorsAvailable( Floor.FloorType.Residential ) > 0 )
        FloorManager.instance.CreateFloor( Floor.FloorType.Residential, -1 );

      // The Hud is told a floor was built, because these builds bypass the normal flow.
      Hud.instance.HandleGameEvent( new GameEventHandler.GameMessageBase(GameEventHandler.MessageID.BuiltAFloor) );
      break;

    case CheatType.BuildAllFloors:
      Utils.CreateGameObject<BuildAllFloorsCheat>();
      break;

    case CheatType.BuildFloor:
      new BuildFloorCheatMenu();
      break;
      
    case CheatType.OpenFeint:
      new OpenFeintCheatMenu();
      break;
      
    case CheatType.CheckForHardCodedStrings:
      break;

    case CheatType.LaunchTribute:
      new TributeCheatMenu();
      break;
    
    case CheatType.StartCitizenThought:
      CitizenManager.instance.StartCitizenThought();
      break;
      
    case CheatType.IAP_Purchase_Successful:
      ZenmetorIap.handlePurchaseSuccessfulCheat = true;
      break;

    case CheatType.IAP_Google_Cancelled:
      ZenmetorIap.handlePurchaseCancelledCheat = true;
      break;

    case CheatType.IAP_Google_Failed:
      ZenmetorIap.handlePurchaseFailedCheat = true;
      break;

    case CheatType.ResetGame:
      PlayerData.ResetGame();
      // Menus close after the reset so that none stay open over the fresh game state.
      MenuManager.instance.CloseAllMenus();
      break;

    case CheatType.DumpAssets:
      Utils.Debug_DumpAssets();
      break;
      
    case CheatType.ResetGCAchievements:
      GameCenterBinding.resetAchievements();
      break;

    case CheatType.SpawnPolkaDragon:
      FloorManager.instance.GetCourtYardFloor.CreatePolkaDragon();
      break;

    case CheatType.SpawnFlywacket:
      // Spawns two flywackets, with the arguments 0 and 5.
      FloorManager.instance.GetCourtYardFloor.CreateFlywacket(0);
      FloorManager.instance.GetCourtYardFloor.CreateFlywacket(5);
      break;

    case CheatType.SpawnUSAFlywacket:
      FloorManager.instance.GetCourtYardFloor.CreateFlywacket(1);
      break;

    case CheatType.ActivateBundlePacks:
      BundlePackManager.instance.Cheat_ActivateBundlePacks();
      break;
    
    case CheatType.GiveCollectibles:
      // Marks IDs i*5 + j for j from 0 to 3: 0–3, 5–8, and so on up to 45–48. IDs ending in 4 or 9
      // are skipped, and each ID is marked 20 times.
      for(int i = 0; i < 10; ++i)
      {
        for(int j = 0; j < 4; ++j)
        {
          for(int k = 0; k < 20; ++k)
          {
            CollectibleManager.instance.MarkCollectibleEarned((i*5) + j);
          }
        }
      }
      break;
  }
}

}
