/*
 * Forwards gameplay, purchase and settings events to CFlurry as named custom events. Most events
 * carry the current floor depth from FloorManager as their last number. init opens the session
 * and, unless the native checkDLFilePlan call answers "old", logs whether this launch is a first
 * install or an upgrade; handleDestroy stops the session. A few handlers also read or reset
 * timestamps kept on PlayerData, which other code sets.
 */
using UnityEngine;
using System;

public class GrFlurry : GrSingleton<GrFlurry>
{
    public void init()
    {
        CFlurry.StartSession("YOUR_FLURRY_API_KEY");
  
        // The answer is lower-cased before the comparison, so "Old" and "OLD" also skip the
        // install event; a null answer would throw at ToLower.
        string dlFilePlan = Main.utils.CallStatic<string>("checkDLFilePlan");
        Debug.Log("obb dl file plan " + dlFilePlan);
        if(!dlFilePlan.ToLower().Equals("old"))
        {
            // The first-launch flag is stored on Main.instance as well as used here, so other
            // readers of mPushSetFirstTime see the same answer.
            Main.instance.mPushSetFirstTime = Main.utils.CallStatic<bool>("isFirstLaunch");
            if (Main.instance.mPushSetFirstTime)
            {
                Debug.Log("obb first launch");
                // The plan string goes in as the event parameter, so install and upgrade counts
                // can be split by plan.
                CFlurry.LogCustomEvent("ANDROID_OBB_FIRST_TIME_INSTALL_SUCCEEDED", dlFilePlan);
            }
            else
            {
                Debug.Log("obb upgrade");
                CFlurry.LogCustomEvent("ANDROID_OBB_UPGRADE_SUCCEEDED", dlFilePlan);
            }
        }
    }

    public void handleDestroy()
    {
        CFlurry.StopSession();
    }

    #region PlayerData money transactions

    public void handleRealMoneyPurchase(GameEventHandler.IAPMsg purchaseMsg)
    {
        // rounding up since we currently put in 99 cents and int cast would turn this into 0
        float moneySpent = Convert.ToSingle( purchaseMsg.mMoneySpent );

        // Example: 0.99 plus 0.01 gives about 1.0, which the int cast logs as 1; an amount such as
        // 4.50 becomes 4.51 and still logs as 4, so only values within about a cent of the next
        // whole unit are lifted.
        moneySpent += .01f;

        // The third argument is the whole-unit amount and the fourth the current floor depth, the
        // same order every handler here uses.
        CFlurry.LogCustomEvent("InAppPurchase", purchaseMsg.mPurchaseDescription, (int)moneySpent, FloorManager.instance.GetFloorDepth());
    }

    public void HandleGemsSpent(GameEventHandler.GemPurchaseMsg purchaseMsg)
    {
        // The message already names the item, so it is logged directly without the label mapping
        // used by the overload below.
        CFlurry.LogCustomEvent("GemPurchase", purchaseMsg.mItemPurchased, purchaseMsg.mGemsSpent, FloorManager.instance.GetFloorDepth());
    }

    /// <summary>
    /// Maps a gem-spending message ID to a label and logs it under the shared GemPurchase event;
    /// IDs not listed are logged as "Unknown" with their gem count.
    /// </summary>
    public void HandleGemsSpent(GameEventHandler.MessageID messageID, int gemsSpent)
    {
        string eventID = "GemPurchase";
        string eventType;

        switch (messageID)
        {
            case GameEventHandler.MessageID.UsedGemsToHurryConstruction:
                eventType = "Hurry: FloorConstruction";
                break;
            case GameEventHandler.MessageID.UsedGemsToMoveInResident:
                eventType = "MoveResidentIn";
                break;
            case GameEventHandler.MessageID.UsedGemsToHurryEggIncubation:
                eventType = "Hurry: Incubation";
                break;
            case GameEventHandler.MessageID.UsedGemsToUpgradeFloor:
                eventType = "UpgradeFloor";
                break;
            case GameEventHandler.MessageID.UsedGemsToHurryStocking:
                eventType = "Hurry: Stock";
                break;
            case GameEventHandler.MessageID.UsedGemsToHurrySelling:
                eventType = "Hurry: Sell";
                break;
            case GameEventHandler.MessageID.UsedGemsToBuyGold:
                eventType = "BoughtGold";
                break;
            case GameEventHandler.MessageID.UpgradedElevator:
                eventType = "UpgradedElevator";
                // An elevator upgrade also logs a separate ElevatorUpgraded event carrying the new
                // elevator level, so this case sends two events.
                CFlurry.LogCustomEvent("ElevatorUpgraded", string.Empty, (int)PlayerData.instance.CurrentElevatorLevel, FloorManager.instance.GetFloorDepth());
                break;
            default:
                eventType = "Unknown";
                break;
        }

        CFlurry.LogCustomEvent(eventID, eventType, gemsSpent, FloorManager.instance.GetFloorDepth());
    }

    /// <summary>
    /// Logs gold spending under GoldPurchase; buying a floor also logs NumberOfFloors with the time
    /// since the previous floor was built.
    /// </summary>
    public void HandleGoldSpent(GameEventHandler.GoldPurchaseMsg goldMsg)
    {
        string eventID = "GoldPurchase";
        string eventType;

        switch (goldMsg.mID)
        {
            case GameEventHandler.MessageID.PurchaseNewFloor:
                eventType = "BoughtFloor";

                // DateTime.MinValue marks that no earlier floor time is known; this branch leaves
                // the stored time unchanged, so later purchases land here too until other code
                // sets mLastFloorBuiltTime.
                if (PlayerData.instance.mLastFloorBuiltTime == DateTime.MinValue)
                {
                    CFlurry.LogCustomEvent("NumberOfFloors", "No valid time data", FloorManager.instance.GetFloorDepth(), 0);
                }
                else
                {
                    // Example: a floor bought at 10:00 and the next at 10:45 logs "Time since last
                    // floor built: 00:45:00" plus any fractional seconds, then stores 10:45 as the
                    // start of the next interval.
                    TimeSpan timeBetweenFloors = DateTime.Now - PlayerData.instance.mLastFloorBuiltTime;
                    PlayerData.instance.mLastFloorBuiltTime = DateTime.Now;

                    string extraInfo = "Time since last floor built: " + timeBetweenFloors.ToString();

                    CFlurry.LogCustomEvent("NumberOfFloors", extraInfo, FloorManager.instance.GetFloorDepth(), 0);
                }

                break;
            case GameEventHandler.MessageID.PurchasedStock:
                eventType = "PurchasedStock/Tier " + goldMsg.mStockTier.ToString();
                break;
            default:
                eventType = "Unknown";
                break;
        }

        // mValue is logged as the amount in every branch, including "Unknown".
        CFlurry.LogCustomEvent(eventID, eventType, goldMsg.mValue, FloorManager.instance.GetFloorDepth());
    }

    #endregion PlayerData money transactions

    #region Open Feint and Social stuff

    public void HandleOpenFeintLogIn()
    {
    }

    #endregion Open Feint and Social stuff

    #region SpecialFloor related messages
    public void HandleEggPlaced(SpecialFloor.SpecialFloorType floorType)
    {
    }

    public void HandleEggTapped(bool eggHeated)
    {
    }
    public void HandleEggHatched(SpecialFloor.SpecialFloorType floorType)
    {
    }
    #endregion SpecialFloor related messages

    #region Miscellaneous Gameplay - Not Elevator UpgradeSet related
    public void VisitedFriend(string friendName)
    {
        // The friend's name is the event parameter and the count is fixed at 0.
        CFlurry.LogCustomEvent("VisitFriend", friendName, 0, FloorManager.instance.GetFloorDepth());
    }

    public void ComparedDungeons(int numFriends)
    {
        // The number of friends compared is logged as the count, with no parameter text.
        CFlurry.LogCustomEvent("CheckFriends", string.Empty, numFriends, FloorManager.instance.GetFloorDepth());
    }
    #endregion Miscellaneous Gameplay - Not Elevator UpgradeSet related

    #region Denizen related messages

    /// <summary>
    /// The numeric value of this enum is what DenizenPlaced logs (Elevator 0, Purchased 1, Champion
    /// 2, ViaPurchaseReminder 3), so reordering the members changes the logged numbers.
    /// </summary>
    public enum DenizenDropOffMethod
    {
        Elevator,
        Purchased,
        Champion,
        ViaPurchaseReminder
    }

    public void HandleCitizenAddedToFloor(GameEventHandler.CitizenAddedMsg citizenAddedMsg)
    {
        string workerType = citizenAddedMsg.mCitizen.WorkerType.ToString();

        // don't know what other floors need to be tracked
        if (citizenAddedMsg.mFloor.GetFloorType == Floor.FloorType.Residential)
        {
            // Elevator is the default for any add method not matched below.
            DenizenDropOffMethod dropOffMethod = DenizenDropOffMethod.Elevator;
            
            switch (citizenAddedMsg.mAddMethod)
            {
                case Floor.CitizenAddedMethod.ChampionDropOff:
                    dropOffMethod = DenizenDropOffMethod.Champion;
                    break;
                case Floor.CitizenAddedMethod.PaidToJoinFloor:
                    dropOffMethod = DenizenDropOffMethod.Purchased;
                    break;
                case Floor.CitizenAddedMethod.ViaPurchaseReminder:
                    dropOffMethod = DenizenDropOffMethod.ViaPurchaseReminder;
                    break;
            }

            // Example: a citizen who paid to join a residential floor logs DenizenPlaced with its
            // worker type and the value 1; citizens added to other floor types log nothing.
            CFlurry.LogCustomEvent("DenizenPlaced", workerType, (int)dropOffMethod, FloorManager.instance.GetFloorDepth());
        }
    }
    #endregion

    #region Denizen & Egg related messages
    public void HandleCitizenEvicted(Citizen citizen)
    {
    }

    public void HandleIncubatorObjectCreated(Citizen citizen)
    {
    }
    #endregion Egg related messages

    #region Elevator related messages
    public void HandleElevatorUsed(System.TimeSpan tripTime)
    {
        CFlurry.LogCustomEvent("ElevatorTime", tripTime.Seconds.ToString(), (int)PlayerData.instance.CurrentElevatorLevel, FloorManager.instance.GetFloorDepth());
        // The start time is cleared once this trip has been reported.
        PlayerData.instance.mElevatorStartTime = System.DateTime.MinValue; // reset the value
    }

    public void HandleDoorOpened(System.TimeSpan knockTime)
    {
        CFlurry.LogCustomEvent("KnockTime", knockTime.Seconds.ToString(), 0, FloorManager.instance.GetFloorDepth());
        // The knock start time is cleared the same way once the knock has been reported.
        PlayerData.instance.mDoorKnockStartTime = System.DateTime.MinValue; // reset the value
    }

    #endregion Elevator related messages

    #region Floor type selected messages
    public void HandleFloorTypeSelected(GameEventHandler.FloorTypeMsg floorSelectedMsg)
    {
        Debug.Log("GrFlurry::HandleFloorTypeSelected enter");

        // Special floors are labelled by their special type, power floors by "Power: " plus the
        // floor type, and others by the floor type alone; the Special test comes first, so a
        // special floor never gets the power label.
        string eventType = floorSelectedMsg.mType == Floor.FloorType.Special ? "Special: " + floorSelectedMsg.mSpecialType.ToString() :
            floorSelectedMsg.mIsPowerFloor ? "Power: " + floorSelectedMsg.mType.ToString() : floorSelectedMsg.mType.ToString();

        CFlurry.LogCustomEvent("FloorType", eventType, 0, FloorManager.instance.GetFloorDepth());

        Debug.Log("GrFlurry::HandleFloorTypeSelected done");
    }
    #endregion Floor type selected messages

    #region Settings Menu Events
    /// <summary>
    /// The settings events carry neither an amount nor a floor depth, so both numbers are 0.
    /// </summary>
    public void HandleMusicChange(bool turnedOn)
    {
        if (turnedOn)
        {
            CFlurry.LogCustomEvent("MusicTurnedOff", string.Empty, 0, 0);
        }
        else
        {
            CFlurry.LogCustomEvent("MusicTurnedOn", string.Empty, 0, 0);
        }
    }

    public void HandleSFXChange(bool turnedOn)
    {
        if (turnedOn)
        {
            CFlurry.LogCustomEvent("SFXTurnedOff", string.Empty, 0, 0);
        }
        else
        {
            CFlurry.LogCustomEvent("SFXTurnedOn", string.Empty, 0, 0);
        }
    }
    #endregion Settings Menu Events

    public enum eventType
    {
        InAppPurchase,
        GemPurchase,
        GoldPurchase,
        /// <summary>
        /// Count equals the number of members before it, 3.
        /// </summary>
        Count
    }
}
