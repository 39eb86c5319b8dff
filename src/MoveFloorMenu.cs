/*
 * Lets the player reorder floors by stepping one floor up or down a slot at a time. Each tap swaps
 * it with its neighbour through FloorManager and scrolls the camera to follow it. The swaps take
 * effect at once, so confirming only closes the menu. Closing schedules an autosave and brings
 * back the HUD that was hidden on open.
 */
using UnityEngine;


public class MoveFloorMenu : BaseMenu 
{
    private Floor           mFloor      = null;
    /// <summary>
    /// Holds the moved floor's current slot and changes with every successful swap; mFloor is read
    /// only for its name in the confirm popup.
    /// </summary>
    private int             mCurrentFloorNumber;
    CameraScroll            mCamScroll  = null;
    
    
    public MoveFloorMenu( Floor floorToMove ) 
        : base( UIHelper.MenuPrefab.MoveFloor )
    {
        mFloor = floorToMove;
        
        mCurrentFloorNumber = floorToMove.GetFloorNumber;
        mCamScroll = UIHelper.instance.GetCameraScroll;
        // Camera height is the floor number times the negative floor offset; a duration of 0 snaps
        // there at once, while button moves animate over 0.4 seconds.
        mCamScroll.GoToHeight( mCurrentFloorNumber * -FloorManager.kFloorYOffset, 0 );
        
        mPrefabSprite.SetInputDelegate( "Confirm", InputDelegate_Confirm );
        mPrefabSprite.SetInputDelegate( "ElevatorUp", InputDelegate_UpButton );
        mPrefabSprite.SetInputDelegate( "ElevatorDown", InputDelegate_DownButton );
        
        // CloseMenu is where the HUD is shown again.
        Hud.instance.SetVisible( false );
    }
    
    public override void CloseMenu()
    {
        base.CloseMenu();
        SaveManager.ScheduleAutoSave();    // save the player data
        
        Hud.instance.SetVisible( true );
    }
    
    private void InputDelegate_Confirm( ref POINTER_INFO ptr )
    {
        if ( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP )
        {
            // Only a yes callback is given, so answering no leaves the menu open with the floors
            // already in their new order.
            Popup.CreateYesNo( GameText.BuildString( GameText.ID.Move_Floor_Confirm, mFloor.GetFloorName ), OnPopupYes_Confirm, null );
        }
    }
    
    private void OnPopupYes_Confirm( Popup popup )
    {
        CloseMenu();
    }
    
    private void InputDelegate_UpButton( ref POINTER_INFO ptr )
    {
        if ( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP )
        {
            // A floor can't be moved above slot kUserFloorStart; at that limit the tap only plays
            // the Back sound.
            if ( mCurrentFloorNumber > FloorManager.kUserFloorStart )
            {
                AudioManager.PlayUIEvent( "Select" );
                // Decrementing before the swap makes (new, new+1) the old slot and the one above
                // it; e.g. from 4 the floor moves to 3 by swapping 3 and 4.
                mCurrentFloorNumber--;
            
                FloorManager.instance.SwapFloors( mCurrentFloorNumber, mCurrentFloorNumber + 1 );
                mCamScroll.GoToHeight( mCurrentFloorNumber * -FloorManager.kFloorYOffset, 0.4f );
            }
            else
            {
                AudioManager.PlayUIEvent( "Back" );                
            }
        }
    }
    
    private void InputDelegate_DownButton( ref POINTER_INFO ptr )
    {
        if ( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP )
        {
            if ( mCurrentFloorNumber < ( FloorManager.instance.GetFloorCount() - 1 ) )
            {
                AudioManager.PlayUIEvent( "Select" );
                // Swapping before incrementing mirrors the up button; e.g. with 7 floors, from 4
                // it swaps 4 and 5 and ends at 5, and slot 6 is the last it can reach.
                FloorManager.instance.SwapFloors( mCurrentFloorNumber, mCurrentFloorNumber + 1 );
                
                mCurrentFloorNumber++;
                mCamScroll.GoToHeight( mCurrentFloorNumber * -FloorManager.kFloorYOffset, 0.4f );
            }
            else
            {
                AudioManager.PlayUIEvent( "Back" );
            }
        }
    }
}
