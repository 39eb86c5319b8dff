/*
 * Shows a hatchery floor's incubation status two ways: as HUD notifications and as a sprite icon
 * attached to the floor. IncubatorFloorStatusMgr turns an incubator state into a notification
 * type. It swaps the floor's HUD notification when that type changes and then passes the type to
 * IncubatorStatusIcon. The icon builds its stocking box, progress bar, text and picture once,
 * starting hidden. It then shows or hides those parts by the last notification type, so
 * SetIconState must store that type before showing anything.
 */
using UnityEngine;

public class IncubatorFloorStatusMgr
{
    public IncubatorStatusIcon mIcon; // shows stocking status while incubating

    private IncubatorFloor mFloor;

    /// <summary>
    /// FLOOR STATUS CALL BACKS
    /// </summary>
    public IncubatorFloorStatusMgr(IncubatorFloor floor)
    {
        mFloor = floor;
        mIcon = new IncubatorStatusIcon(floor, 0);
    }

    public void SetState(Incubator.IncubatorState state, bool isInView)
    {
        // Num means no notification. It covers any state not handled below.
        HudNotificationManager.NotificationType notify = HudNotificationManager.NotificationType.Num;
        switch( state )
        {
        case Incubator.IncubatorState.Incubating: notify = HudNotificationManager.NotificationType.IncubatingEgg; break;
        case Incubator.IncubatorState.ReadyToHatch: 
            {
                switch(mFloor.GetSpecialFloorType)
                {
                case SpecialFloor.SpecialFloorType.UnicornHatchery: notify = HudNotificationManager.NotificationType.ReadyToHatchUnicorn; break;
                default: notify = HudNotificationManager.NotificationType.ReadyToHatchEgg; break;
                }
                break;
            }
        case Incubator.IncubatorState.Empty: notify = HudNotificationManager.NotificationType.NoFloorStock; break;
        }
    
        // Manage Hud notifications
        if (mIcon.mNotifyType != notify)
        {
            if (mIcon.mNotifyType != HudNotificationManager.NotificationType.Num)
            {
                Hud.instance.RemoveNotification(mIcon.mNotifyType, mFloor.GetFloorNumber);
            }
            // An incubating egg has no HUD notification; its progress appears only on the floor
            // icon.
            if (notify != HudNotificationManager.NotificationType.Num && notify != HudNotificationManager.NotificationType.IncubatingEgg)
            {
                Hud.instance.AddNotification(notify, mFloor.GetFloorNumber);
            }
        }

        mIcon.SetIconState( notify, mFloor.GetSpecialFloorType, isInView );
    }

    public bool Visible
    {
        set {
            // The visibility setter decides which parts to show from the stored notification type.
            mIcon.Visible = value;
        }
    }
}

public class IncubatorStatusIcon
{
    public PackedSprite mStockingBox = null;
    public UIProgressBar mBar = null;
    public SpriteText mStockingBoxText = null;
    public SimpleSprite mIcon = null;
    /// <summary>
    /// Set last in SetIconState. The Visible setter reads it to choose which parts to show or hide.
    /// </summary>
    public HudNotificationManager.NotificationType mNotifyType = HudNotificationManager.NotificationType.Num;

    public bool Visible {
        set{
            // Hide takes true to hide, so the requested visibility is inverted.
            bool showing = !value;

            mStockingBox.Hide(showing);
            // The stocking box is always toggled. The picture is toggled for the ready and
            // incubating types, and the text and bar only for incubating, so NoFloorStock shows
            // just the box.
            switch(mNotifyType)
            {
            case HudNotificationManager.NotificationType.ReadyToHatchUnicorn:
            case HudNotificationManager.NotificationType.ReadyToHatchEgg:
                mIcon.Hide(showing);
                break;
            case HudNotificationManager.NotificationType.IncubatingEgg:
                {
                    mStockingBoxText.Hide(showing);
                    mBar.Hide(showing);
                    mIcon.Hide(showing);
                    break;
                }
            }
        }
    }

    public IncubatorStatusIcon(Floor floor, int productIndex)
    {
        // Picture: 98, 099

        // Create Effect and Attach
        GameObject newStockingBox = Object.Instantiate( UIHelper.instance[UIHelper.SpritePrefab.ProductStocking]) as GameObject;
        mStockingBox = newStockingBox.GetComponent<PackedSprite>();
        mStockingBox.PlayAnim(0);
        mStockingBox.SetCurFrame(0);

        // Create progress bar
        mBar = mStockingBox.GetComponentInChildren<UIProgressBar>();
        mBar.Value = 0;

        // Create stocking text
        mStockingBoxText = newStockingBox.GetComponentInChildren<SpriteText>();
        mStockingBoxText.Color = FloorData.instance.GetFloorTypeColor(10);

        // Create background picture of product
        mIcon = SpriteAtlasManager.CreateSimpleSprite(new Vector3(0, 0, 0), SpriteAtlasManager.Atlas.Main, 98 );
        mIcon.transform.parent = mStockingBox.transform;
        // Sits just in front of the box on z.
        mIcon.transform.localPosition = new Vector3(0.0f, 0.0f, -0.1f); // close to underlying sprite letting the background show through
        mIcon.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        // Set position
        FloorStatusSprites floorParent = floor.GetFloorStatusSprites;
        newStockingBox.transform.parent = floorParent.mSpriteGob.transform;
        // The box is moved only when the floor has at least one status text. Its x is a
        // camera-space position offset by that text's world x; otherwise it keeps the prefab's
        // local position.
        if(floorParent.mSpriteText != null && floorParent.mSpriteText.Length >= 1)
        {
            float screenPos = Utils.ScreenXToOrthoCamX(Screen.width - mStockingBox.width * 0.8f * Screen.width);

            Vector3 newPos = new Vector3(screenPos - floorParent.mSpriteText[0].transform.position.x, 0, 0);
            newStockingBox.transform.localPosition = newPos;
        }

        // Starts hidden; SetIconState shows it once a state applies and the floor is in view.
        Visible = false;
    }

    public void SetIconState(HudNotificationManager.NotificationType notifyType, SpecialFloor.SpecialFloorType specialFloorType, bool isInView)
    {
        if (notifyType == HudNotificationManager.NotificationType.Num)
        {
            // No notification hides every part.
            Visible = false;
        }
        else
        {
            switch( notifyType )
            {
            case HudNotificationManager.NotificationType.IncubatingEgg:
                {
                    mStockingBox.SetCurFrame(0);
                    // Each new incubation restarts the bar at 0; IncubatorFloor.UpdateFloor then
                    // fills it.
                    mBar.Value = 0;

                    switch(specialFloorType)
                    {
                    case SpecialFloor.SpecialFloorType.DragonHatchery:
                        {
                            mIcon.SetUVs(SpriteAtlasManager.GetSpriteFrame(SpriteAtlasManager.Atlas.Main, 98 ));
                            break;
                        }
                    case SpecialFloor.SpecialFloorType.UnicornHatchery:
                        {
                            mIcon.SetUVs(SpriteAtlasManager.GetSpriteFrame(SpriteAtlasManager.Atlas.Main, 191 ));
                            break;
                        }
                    }
                    break;
                }
            case HudNotificationManager.NotificationType.ReadyToHatchUnicorn:
            case HudNotificationManager.NotificationType.ReadyToHatchEgg:
                {
                    mStockingBox.SetCurFrame(0);
                    // Bar and text are hidden directly, and the Visible setter does not re-show
                    // them for ready types.
                    mBar.Hide(true);
                    mStockingBoxText.Hide(true);
                    switch(specialFloorType)
                    {
                    case SpecialFloor.SpecialFloorType.DragonHatchery:
                        {
                            mIcon.SetUVs(SpriteAtlasManager.GetSpriteFrame(SpriteAtlasManager.Atlas.Main, 99 ));
                            break;
                        }
                    case SpecialFloor.SpecialFloorType.UnicornHatchery:
                        {
                            mIcon.SetUVs(SpriteAtlasManager.GetSpriteFrame(SpriteAtlasManager.Atlas.Main, 192 ));
                            break;
                        }
                    }
                    break;
                }
            case HudNotificationManager.NotificationType.NoFloorStock:
                {
                    // An empty incubator shows only the box, on frame 1, with all other parts
                    // hidden.
                    mStockingBox.SetCurFrame(1);
                    mStockingBoxText.Hide(true);
                    mBar.Hide(true);
                    mIcon.Hide(true);
                    break;
                }
            }
        }

        mNotifyType = notifyType;

        // Showing is done after mNotifyType is stored so the setter unhides only that type's
        // parts.
        if(isInView && notifyType != HudNotificationManager.NotificationType.Num)
        {
            Visible = true;
        }
    }
}
