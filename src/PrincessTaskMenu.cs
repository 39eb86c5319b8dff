/*
 * Drives the princess task dialog in two modes. Without results it is a proposal: Yes starts the
 * task, No or Escape ends it, and an emote sound plays once after a one-second delay. With results
 * it runs a timed state machine over ResultsState. Update moves to the next enum value when a
 * state's time runs out. ChangeState redirects some steps, plays each state's entry effects and
 * awards coins, gems or a collectible. The single visible button skips ahead through
 * HandlePrincessTaskMenuNo. mCollectionItemTran, mOrigCollectibleScale and mCollectibleMat carry
 * the animated sprites from one state to the next.
 */
using System;
using UnityEngine;

public class PrincessTaskMenu : BaseMenu
{
    public enum AwardType
    {
        Collectible,
        Gems,
        Coins,
        None
    }

    /// <summary>
    /// Frame indices into the collection-item sprite animation. Frames 0 to 49 are collectibles
    /// (set × 5 + item), 50 is the gem, 51 is the coin and 52 is the chest.
    /// </summary>
    public enum BonusIconIndex
    {
        CollectiblesStart,
        NumCollectibles = 50,
        GemIcon = 50,
        CoinIcon = 51,
        QuestionMarkChest = 52
    }

    /// <summary>
    /// Update advances by adding 1 to the current value, so the declared order is the playback
    /// order. ChangeState then reroutes some of those steps.
    /// </summary>
    public enum ResultsState
    {
        RewardRollUp,
        BonusSlowDown,
        BonusPause,
        CollectibleSlamIn,
        XSlamIn,
        None,
        CollectionCompleteFadeOut,
        SelfClose
    }

    private const float kProposalEmoteDelay = 1f;
    private const float kFastFrameTime = 0.1f;
    private const float kSlowFrameTime = 0.4f;
    private const float kRollUpTime = 3f;
    private const float kSlowDownTime = 2f;
    private const float kPauseTime = 1f;
    private const float kBounceTime = 0.2f;
    private const float kCollectibleBounceTime = 1f;
    private const float kCollectibleSlamInTime = 0.2f;
    private const float kCollectibleBounceMulti = 0.5f;
    private const float kCollectibleBounceMulti2 = 0.25f;
    private const float kCollectibleScaleMulti = 1.5f;

    private PrincessTask mPrincessTask;
    private AudioSource mLoopSound;
    private SpriteText mBonusTimeText;
    private PackedSprite mCollectionItem;
    private Transform[] mCollectionItemTran;
    private Vector3 mOrigCollectibleScale;
    /// <summary>
    /// Cycles through 0 to 3 in NextCollectionFrame to alternate the rolling icon between random
    /// collectibles, the gem and the coin.
    /// </summary>
    private int mBonusEarnedIconCounter;
    /// <summary>
    /// Frame index of the won reward. For a collectible it encodes set × 5 + item, so 17 means set
    /// 3, item 2.
    /// </summary>
    private int mBonusEarnedIconIndex;
    private PrincessTaskMenu.AwardType mAwardType = PrincessTaskMenu.AwardType.None;
    /// <summary>
    /// Seconds spent in the current results state. ChangeState resets it, and the None state wraps
    /// it every kCollectibleBounceTime.
    /// </summary>
    private float mStateTimer;
    private PrincessTaskMenu.ResultsState mResultsState = PrincessTaskMenu.ResultsState.None;
    private float mFrameCounter;
    /// <summary>
    /// Length of the current results state. In proposal mode it is instead a countdown to the emote
    /// sound.
    /// </summary>
    private float mStateTime;
    private bool mResults;
    private bool mCollectibleSetComplete;
    /// <summary>
    /// One material instance shared by every tray slot during the fade-out, so a single colour
    /// change fades them all together.
    /// </summary>
    private Material mCollectibleMat;

    public PrincessTaskMenu(PrincessTask task, bool results = false)
        : base(UIHelper.MenuPrefab.PrincessTask)
    {
        this.mPrincessTask = task;
        this.mResults = results;
        this.mPrefabSprite.SetTextVisible("Bonus", false);
        this.mBonusTimeText = this.mPrefabSprite.SpriteTextEntry("BonusTime");
        string collectionItemName = "CollectionItem";
        this.mCollectionItem = this.mPrefabSprite.PackedSpriteEntry(ref collectionItemName);
        // Starts on frame 52, the chest, until a reward frame is chosen.
        this.mCollectionItem.PlayAnim(0);
        this.mCollectionItem.SetCurFrame(52);
        this.mPrefabSprite.SetButtonVisible("ElevatorButton", false);
        this.mPrefabSprite.SetTextVisible("ElevatorText", false);
        this.mPrefabSprite.SetTextVisible("TrayHeading", false);
        this.mPrefabSprite.SetTextVisible("GoThereText", false);
        this.mPrefabSprite.SetButtonVisible("GoThere", false);
        this.mPrefabSprite.SetPackedSpriteVisible("X", false);
        UIButton uIButton = this.mPrefabSprite.ButtonEntry("Yes");
        // In results mode the Yes button takes the No handler, so the one visible button skips or
        // closes through HandlePrincessTaskMenuNo.
        if (this.mResults)
        {
            uIButton.SetInputDelegate(new EZInputDelegate(this.InputDelegate_No));
            uIButton = this.mPrefabSprite.ButtonEntry("No");
            uIButton.Hide(true);
            this.ChangeState(PrincessTaskMenu.ResultsState.RewardRollUp);
            this.mPrefabSprite.SetText("Instruction", this.mPrincessTask.GetResultText());
        }
        else
        {
            uIButton.SetInputDelegate(new EZInputDelegate(this.InputDelegate_Yes));
            uIButton = this.mPrefabSprite.ButtonEntry("No");
            uIButton.SetInputDelegate(new EZInputDelegate(this.InputDelegate_No));
            this.mPrefabSprite.SetText("BonusTimeHeading", GameText.GetString(GameText.ID.TaskTimeHeading));
            // Bonus times under 10 get one decimal and larger ones none. For example, 7.46 shows
            // as "7.5" and 12.4 as "12".
            if (this.mPrincessTask.BonusTime < 10f)
            {
                this.mBonusTimeText.Text = GameText.BuildString(GameText.ID.TaskBonusTime, this.mPrincessTask.BonusTime.ToString("F1"));
            }
            else
            {
                this.mBonusTimeText.Text = GameText.BuildString(GameText.ID.TaskBonusTime, this.mPrincessTask.BonusTime.ToString("F0"));
            }
            GetDeviceLanguageSet.Language language = GetDeviceLanguageSet.getLanguage();
            // French and Italian add a space between the colour prefix and the footing text.
            if (language == GetDeviceLanguageSet.Language.French || language == GetDeviceLanguageSet.Language.Italian)
            {
                this.mPrefabSprite.SetText("BonusTimeFooting", Color.black + " " + GameText.GetString(GameText.ID.TaskStartFooting));
            }
            else
            {
                this.mPrefabSprite.SetText("BonusTimeFooting", Color.black + GameText.GetString(GameText.ID.TaskStartFooting));
            }
            this.mPrefabSprite.SetText("Instruction", this.mPrincessTask.GetMenuInstructionText());
            AudioManager.PlayThemeEvent("SFXTheme_Princess", "Task_PopUp", false);
            // Update counts this down and plays QuestProposalEmote once when it crosses zero.
            this.mStateTime = kProposalEmoteDelay;
        }
        this.mPrefabSprite.SetText("PrincessName", GameText.BuildString(GameText.ID.Princess, PlayerData.instance.PrincessName));
        GetDeviceLanguageSet.Language deviceLanguage = GetDeviceLanguageSet.getLanguage();
        if (deviceLanguage == GetDeviceLanguageSet.Language.French || deviceLanguage == GetDeviceLanguageSet.Language.Italian || deviceLanguage == GetDeviceLanguageSet.Language.InternationalEnglish)
        {
            this.mPrefabSprite.SetTextVisible("ElevatorText", false);
        }
        this.mPrefabSprite.SetPackedSpriteVisible("Tray", false);
        // Hides the five tray slots and their count labels. Only the collectible path shows them
        // again.
        for (int i = 0; i < 5; i++)
        {
            this.mPrefabSprite.SetPackedSpriteVisible("Item" + i, false);
            this.mPrefabSprite.SetTextVisible("Item" + i + "_count", false);
        }
        SimpleSprite searchIcon = this.mPrefabSprite.mGob.GetComponentInChildren<SimpleSprite>();
        SpriteAtlasManager.SetSpriteFrame(searchIcon, SpriteAtlasManager.Atlas.Main, this.mPrincessTask.SearchIcon);
    }

    private void KillLoopSound()
    {
        // Uses Unity's object truth test. Clearing the reference makes later calls do nothing.
        if (this.mLoopSound)
        {
            this.mLoopSound.Stop();
            this.mLoopSound = null;
        }
    }

    private void ChangeState(PrincessTaskMenu.ResultsState newState)
    {
        // This first switch reroutes a requested state. With no bonus, the roll-up becomes
        // XSlamIn. Without a collectible award, CollectibleSlamIn becomes None. XSlamIn reached by
        // stepping from CollectibleSlamIn becomes None. SelfClose ends the task and closes, and
        // returns before the state is stored.
        bool bonusEarned = this.mPrincessTask.BonusEarned();
        switch (newState)
        {
            case PrincessTaskMenu.ResultsState.RewardRollUp:
                if (!bonusEarned)
                {
                    newState = PrincessTaskMenu.ResultsState.XSlamIn;
                }
                break;
            case PrincessTaskMenu.ResultsState.CollectibleSlamIn:
                if (this.mAwardType != PrincessTaskMenu.AwardType.Collectible)
                {
                    newState = PrincessTaskMenu.ResultsState.None;
                }
                break;
            case PrincessTaskMenu.ResultsState.XSlamIn:
                newState = PrincessTaskMenu.ResultsState.None;
                break;
            case PrincessTaskMenu.ResultsState.SelfClose:
                this.mPrincessTask.EndTask();
                base.CloseMenu();
                return;
        }
        switch (newState)
        {
            case PrincessTaskMenu.ResultsState.RewardRollUp:
            {
                MusicManager.instance.PlayerStinger(MusicManager.StingerID.QuestComplete);
                AudioManager.PlayThemeEvent("SFXTheme_Princess", "QuestCompleteEmote", false);
                // Keeps the count-up loop sound so that KillLoopSound can stop it when
                // BonusSlowDown begins.
                this.mLoopSound = AudioManager.PlayThemeEvent("SFXTheme_Princess", "BonusMoney_Countup_LP", true);
                this.mPrefabSprite.SetText("BonusTimeHeading", GameText.GetString(GameText.ID.TaskRewardHeading));
                this.mPrefabSprite.SetTextVisible("BonusTimeFooting", false);
                this.mFrameCounter = kFastFrameTime;
                this.mStateTime = kRollUpTime;
                break;
            }
            case PrincessTaskMenu.ResultsState.BonusSlowDown:
                this.KillLoopSound();
                // The base coin reward is paid here on the bonus path and in XSlamIn on the
                // no-bonus path, so each path pays it once.
                PlayerData.instance.AddSoftMoney(this.mPrincessTask.CoinReward);
                AudioManager.PlayUIEvent("GainSoftCurrency");
                this.mBonusTimeText.Text = GameText.BuildString(GameText.ID.TaskRewardMenu, this.mPrincessTask.CoinReward.ToString());
                // The count is raised before it is read below, so the first bonus of the day uses
                // the case 1 weights.
                PlayerData.instance.NumTaskBonusesAwardedToday++;
                if (TaskRewardCheatMenu.isCheatActive())
                {
                    this.mAwardType = PrincessTaskMenu.AwardType.Collectible;
                }
                else
                {
                    // Weights are indexed the same way as AwardType: 0 for Collectible, 1 for Gems
                    // and 2 for Coins. Any daily count outside 1 to 5 keeps the defaults of 25, 5
                    // and 70.
                    int[] array = new int[]
                    {
                        25,
                        5,
                        70
                    };
                    switch (PlayerData.instance.NumTaskBonusesAwardedToday)
                    {
                        case 1:
                            array[0] = 60;
                            array[1] = 30;
                            array[2] = 10;
                            break;
                        case 2:
                            array[0] = 80;
                            array[1] = 10;
                            array[2] = 10;
                            break;
                        case 3:
                            array[0] = 60;
                            array[1] = 30;
                            array[2] = 10;
                            break;
                        case 4:
                            array[0] = 45;
                            array[1] = 30;
                            array[2] = 25;
                            break;
                        case 5:
                            array[0] = 25;
                            array[1] = 25;
                            array[2] = 45;
                            break;
                    }
                    // The chosen index is cast straight to AwardType, so the weight order above
                    // must match the enum order.
                    this.mAwardType = (PrincessTaskMenu.AwardType)RandomUtils.WeightedChoice(ref array);
                }
                this.mStateTime = kSlowDownTime;
                break;
            case PrincessTaskMenu.ResultsState.BonusPause:
                switch (this.mAwardType)
                {
                    case PrincessTaskMenu.AwardType.Collectible:
                        if (TaskRewardCheatMenu.isCheatActive())
                        {
                            // Builds the same set × 5 + item index that later states split with /
                            // 5 and % 5. For example, type 2, index 4 gives 14.
                            this.mBonusEarnedIconIndex = TaskRewardCheatMenu.mCheatCollectibleType * 5 + TaskRewardCheatMenu.mCheatCollectibleIndex;
                            TaskRewardCheatMenu.ResetCheat();
                        }
                        else
                        {
                            this.mBonusEarnedIconIndex = CollectibleManager.instance.RandomCollectible(CollectibleManager.RandomType.Risky);
                        }
                        break;
                    case PrincessTaskMenu.AwardType.Gems:
                        this.mBonusEarnedIconIndex = 50;
                        break;
                    case PrincessTaskMenu.AwardType.Coins:
                        this.mBonusEarnedIconIndex = 51;
                        break;
                }
                this.mCollectionItem.SetCurFrame(this.mBonusEarnedIconIndex);
                // Keeps the item's transform and its starting scale for the bounce in Update.
                this.mCollectionItemTran = new Transform[1];
                this.mCollectionItemTran[0] = this.mCollectionItem.transform;
                this.mOrigCollectibleScale = this.mCollectionItemTran[0].localScale;
                SpriteText spriteText = this.mPrefabSprite.SpriteTextEntry("BonusTimeFooting");
                if (spriteText != null)
                {
                    spriteText.Hide(false);
                    spriteText.Text = Color.black + GameText.GetString(GameText.ID.TaskBonusEarned);
                }
                AudioManager.PlayThemeEvent("SFXTheme_Princess", "WinCollectible", false);
                this.mStateTime = kPauseTime;
                break;
            case PrincessTaskMenu.ResultsState.CollectibleSlamIn:
            {
                this.mPrefabSprite.SetPackedSpriteVisible("BonusShadow", false);
                this.mPrefabSprite.SetPackedSpriteVisible("CollectionItem", false);
                this.mPrefabSprite.SetTextVisible("BonusTimeFooting", false);
                this.mPrefabSprite.SetTextVisible("Bonus", false);
                // Slots are numbered 0 to 4, so the won item's slot is the index modulo 5 and its
                // set is the index divided by 5.
                PlayerData.instance.NumTaskCollectiblesAwardedSinceBuiltFloor++;
                int collectionSetIndex = this.mBonusEarnedIconIndex / 5;
                int itemIndex = this.mBonusEarnedIconIndex % 5;
                CollectibleSet collectibleSet = CollectibleManager.instance.mCollectibleSets[collectionSetIndex];
                this.mPrefabSprite.SetPackedSpriteVisible("Tray", true);
                Color color = new Color(0.5f, 0.5f, 0.5f, 0.4f);
                // Each slot shows the set's frame. A slot with a count of 0, other than the won
                // one, is dimmed to translucent grey. Counts above 1 are shown as labels. These
                // counts are read before MarkCollectibleEarned runs in the None state.
                for (int i = 0; i < 5; i++)
                {
                    string text = "Item" + i;
                    PackedSprite packedSprite = this.mPrefabSprite.PackedSpriteEntry(ref text);
                    packedSprite.Hide(false);
                    packedSprite.PlayAnim(0);
                    packedSprite.SetCurFrame(collectionSetIndex);
                    int collectedCount = collectibleSet.mCollectedCount[i];
                    if (itemIndex == i)
                    {
                        this.mCollectionItem = packedSprite;
                        this.mCollectionItemTran = new Transform[1];
                        this.mCollectionItemTran[0] = packedSprite.transform;
                        this.mOrigCollectibleScale = this.mCollectionItemTran[0].localScale;
                        // Starts the won slot at 2.5 times its size. Update shrinks it to 1 times
                        // over kCollectibleSlamInTime.
                        this.mCollectionItemTran[0].localScale = this.mOrigCollectibleScale * 2.5f;
                    }
                    if (collectedCount <= 1)
                    {
                        if (collectedCount == 0 && itemIndex != i)
                        {
                            packedSprite.Color = color;
                        }
                    }
                    else
                    {
                        SpriteText countText = this.mPrefabSprite.SpriteTextEntry(text + "_count");
                        countText.Hide(false);
                        countText.Text = collectedCount.ToString();
                    }
                }
                this.mStateTime = kCollectibleSlamInTime;
                break;
            }
            case PrincessTaskMenu.ResultsState.CollectionCompleteFadeOut:
                // The first renderer's material is instanced and then assigned as the shared
                // material of every stored transform. This lets Update tint all five slots through
                // mCollectibleMat.
                for (int j = 0; j < this.mCollectionItemTran.Length; j++)
                {
                    Renderer component = this.mCollectionItemTran[j].GetComponent<Renderer>();
                    if (component)
                    {
                        if (this.mCollectibleMat == null)
                        {
                            this.mCollectibleMat = component.material;
                        }
                        component.sharedMaterial = this.mCollectibleMat;
                    }
                }
                this.mStateTime = 1f;
                break;
            case PrincessTaskMenu.ResultsState.XSlamIn:
            {
                // The upgrade button shows only below the top elevator level. Tapping it ends the
                // task and opens ElevatorMenu.
                if (PlayerData.instance.CurrentElevatorLevel != PlayerData.ElevatorLevel.Five)
                {
                    UIButton uIButton = this.mPrefabSprite.ButtonEntry("ElevatorButton");
                    if (uIButton != null)
                    {
                        uIButton.Hide(false);
                        uIButton.SetInputDelegate(new EZInputDelegate(this.InputDelegate_ElevatorUpgrade));
                        CourtYardFloor getCourtYardFloor = FloorManager.instance.GetCourtYardFloor;
                        if (getCourtYardFloor)
                        {
                            getCourtYardFloor.mUpgradeElevatorPRTimer = FloorManager.kPurchaseReminderTime;
                        }
                    }
                    this.mPrefabSprite.SetTextVisible("ElevatorText", true);
                    this.mPrefabSprite.SetPackedSpriteVisible("VisualAidFrame", false);
                }
                this.mPrefabSprite.SetText("BonusTimeHeading", GameText.GetString(GameText.ID.TaskRewardHeadingBad));
                PlayerData.instance.AddSoftMoney(this.mPrincessTask.CoinReward);
                AudioManager.PlayUIEvent("GainSoftCurrency");
                this.mBonusTimeText.Text = GameText.BuildString(GameText.ID.TaskRewardMenu, this.mPrincessTask.CoinReward.ToString());
                string portraitName = "Portrait";
                PackedSprite portrait = this.mPrefabSprite.PackedSpriteEntry(ref portraitName);
                portrait.PlayAnim(0);
                // Portrait frame 1 is used only on this no-bonus path.
                portrait.SetCurFrame(1);
                string xName = "X";
                PackedSprite xSprite = this.mPrefabSprite.PackedSpriteEntry(ref xName);
                xSprite.Hide(false);
                this.mCollectionItemTran = new Transform[1];
                this.mCollectionItemTran[0] = xSprite.transform;
                this.mOrigCollectibleScale = this.mCollectionItemTran[0].localScale;
                // Scales the X sprite to 2.5 times, and Update shrinks it back over the 0.2
                // seconds set below.
                this.mCollectionItemTran[0].localScale = this.mOrigCollectibleScale * 2.5f;
                this.mCollectionItem.SetCurFrame(CollectibleManager.instance.RandomCollectible(CollectibleManager.RandomType.Guaranteed));
                SpriteText footingText = this.mPrefabSprite.SpriteTextEntry("BonusTimeFooting");
                if (footingText != null)
                {
                    footingText.Hide(false);
                    footingText.Text = GameText.GetString(GameText.ID.TaskBonusLost);
                }
                this.mStateTime = 0.2f;
                break;
            }
            case PrincessTaskMenu.ResultsState.None:
            {
                // The entry effects here depend on the award. Because Update never advances out of
                // None, the dialog waits for input in this state.
                SpriteText bonusText = this.mPrefabSprite.SpriteTextEntry("Bonus");
                switch (this.mAwardType)
                {
                    case PrincessTaskMenu.AwardType.Collectible:
                    {
                        int setIndex = this.mBonusEarnedIconIndex / 5;
                        int itemIndex = this.mBonusEarnedIconIndex % 5;
                        // The completion flag decides whether a later No runs the fade-out or
                        // closes at once.
                        this.mCollectibleSetComplete = CollectibleManager.instance.MarkCollectibleEarned(setIndex, itemIndex);
                        CollectibleSet collectibleSet = CollectibleManager.instance.mCollectibleSets[setIndex];
                        SpriteText headingText = this.mPrefabSprite.SpriteTextEntry("TrayHeading");
                        if (headingText != null)
                        {
                            headingText.Hide(false);
                            if (this.mCollectibleSetComplete)
                            {
                                headingText.Text = Color.black + GameText.BuildString(GameText.ID.TaskCollectibleComplete, GameText.GetString(collectibleSet.mDisplayName));
                                // With the set complete, all five slots are tracked. The bounce in
                                // Update and the fade-out then act on the whole tray, using the
                                // won slot's original scale for each.
                                this.mCollectionItemTran = new Transform[5];
                                for (int i = 0; i < this.mCollectionItemTran.Length; i++)
                                {
                                    string name = "Item" + i;
                                    PackedSprite item = this.mPrefabSprite.PackedSpriteEntry(ref name);
                                    this.mCollectionItemTran[i] = item.transform;
                                }
                            }
                            else
                            {
                                headingText.Text = Color.black + GameText.BuildString(GameText.ID.TaskCollectibleIncomplete, GameText.GetString(collectibleSet.mDisplayName));
                                // Resets the slam-in scale on the won slot before the bounce
                                // starts.
                                this.mCollectionItemTran[0].localScale = this.mOrigCollectibleScale;
                            }
                        }
                        int collectedCount = collectibleSet.mCollectedCount[itemIndex];
                        if (collectedCount > 1)
                        {
                            SpriteText countText = this.mPrefabSprite.SpriteTextEntry("Item" + itemIndex + "_count");
                            countText.Hide(false);
                            countText.Text = collectedCount.ToString();
                        }
                        if (!this.mCollectibleSetComplete)
                        {
                            UIButton goThereButton = this.mPrefabSprite.ButtonEntry("GoThere");
                            goThereButton.Hide(false);
                            goThereButton.SetInputDelegate(new EZInputDelegate(this.InputDelegate_GoToCollections));
                            SpriteText goThereText = this.mPrefabSprite.SpriteTextEntry("GoThereText");
                            goThereText.Hide(false);
                            goThereText.Text = GameText.GetString(GameText.ID.TaskGoThere);
                            Utils.ScaleSpriteText(goThereText);
                        }
                        CFlurry.LogCustomEvent("TaskCompleted", "Collectible", 1, FloorManager.instance.GetFloorCount());
                        break;
                    }
                    case PrincessTaskMenu.AwardType.Gems:
                    {
                        // Unity's integer Random.Range excludes its upper bound, so this awards 1
                        // or 2 gems.
                        int gems = UnityEngine.Random.Range(1, 3);
                        PlayerData.instance.AddHardMoney(gems, PlayerData.HardMoneySource.Task, "Random loot from princess", "CREDIT_IN_GAME_AWARD");
                        if (bonusText != null)
                        {
                            bonusText.Hide(false);
                            bonusText.Text = gems.ToString();
                            if (GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.French)
                            {
                                // In French the bonus label moves to y = -0.06.
                                Transform transform = bonusText.transform;
                                Vector3 localPosition = transform.localPosition;
                                localPosition.y = -0.06f;
                                transform.localPosition = localPosition;
                            }
                        }
                        CFlurry.LogCustomEvent("TaskCompleted", gems + " Gems", 1, FloorManager.instance.GetFloorCount());
                        break;
                    }
                    case PrincessTaskMenu.AwardType.Coins:
                    {
                        // Pays between 2 and 3 times the coin reward, truncated. For example, a
                        // reward of 100 gives 200 to 300.
                        int coins = (int)(UnityEngine.Random.Range(2f, 3f) * this.mPrincessTask.CoinReward);
                        PlayerData.instance.AddSoftMoney(coins);
                        AudioManager.PlayUIEvent("GainSoftCurrency");
                        if (bonusText != null)
                        {
                            bonusText.Hide(false);
                            bonusText.Text = coins.ToString();
                            if (GetDeviceLanguageSet.getLanguage() == GetDeviceLanguageSet.Language.French)
                            {
                                Transform transform = bonusText.transform;
                                Vector3 localPosition = transform.localPosition;
                                localPosition.y = -0.06f;
                                transform.localPosition = localPosition;
                            }
                        }
                        CFlurry.LogCustomEvent("TaskCompleted", coins + " Coins", 1, FloorManager.instance.GetFloorCount());
                        break;
                    }
                    case PrincessTaskMenu.AwardType.None:
                        // On the no-bonus path this resets the X sprite left enlarged by XSlamIn.
                        this.mCollectionItemTran[0].localScale = this.mOrigCollectibleScale;
                        CFlurry.LogCustomEvent("TaskCompleted", string.Empty, 0, FloorManager.instance.GetFloorCount());
                        break;
                }
                if (this.mAwardType != PrincessTaskMenu.AwardType.None && FloorManager.instance.GetFloorCount() > 20)
                {
                    GrSingleton<Achievements>.instance.earn(Achievements.eType.CompleteTaskQuicklyWithMoreThan20Floors, false);
                }
                // None has no duration, and the check in Update keeps it from advancing by time.
                this.mStateTime = 0f;
                break;
            }
        }
        this.mStateTimer = 0f;
        this.mResultsState = newState;
    }

    public override void Update()
    {
        // Escape behaves like No, but only when no popup menu is active.
        if (Input.GetKeyDown(KeyCode.Escape) && !MenuManager.IsMenuPopupActive() && this.mPrincessTask != null)
        {
            this.HandlePrincessTaskMenuNo();
        }
        base.Update();
        if (this.mResults)
        {
            this.mStateTimer += Time.deltaTime;
            if (this.mStateTimer >= this.mStateTime && this.mResultsState != PrincessTaskMenu.ResultsState.None)
            {
                // The state advances before progress is computed, so on a transition frame
                // progress is read against the new state's reset timer.
                this.ChangeState(this.mResultsState + 1);
            }
            float progress = this.mStateTimer / this.mStateTime;
            switch (this.mResultsState)
            {
                case PrincessTaskMenu.ResultsState.RewardRollUp:
                {
                    // Counts the shown coins up in step with time. A reward of 100 shows 50 at 1.5
                    // seconds of the 3-second roll-up.
                    int coins = (int)(this.mPrincessTask.CoinReward * progress);
                    this.mBonusTimeText.Text = GameText.BuildString(GameText.ID.TaskRewardMenu, coins.ToString());
                    this.mFrameCounter -= Time.deltaTime;
                    if (this.mFrameCounter <= 0f)
                    {
                        // Adds to the counter rather than resetting it, so overshoot carries over
                        // and the icon flips about every 0.1 seconds.
                        this.mFrameCounter += kFastFrameTime;
                        this.NextCollectionFrame();
                    }
                    break;
                }
                case PrincessTaskMenu.ResultsState.BonusSlowDown:
                    this.mFrameCounter -= Time.deltaTime;
                    if (this.mFrameCounter <= 0f)
                    {
                        // The flip interval grows with progress, from 0.1 seconds to 0.5 seconds.
                        // At progress 0.5 it is 0.3 seconds.
                        this.mFrameCounter += kFastFrameTime + kSlowFrameTime * progress;
                        this.NextCollectionFrame();
                        AudioManager.PlayThemeEvent("SFXTheme_Princess", "BonusTime_CountUpOS", false);
                    }
                    break;
                case PrincessTaskMenu.ResultsState.BonusPause:
                {
                    float scale = 1f;
                    if (this.mStateTimer <= kBounceTime)
                    {
                        // A single half-sine pop over the first 0.2 seconds peaks at 1.5 times
                        // scale at 0.1 seconds, then holds at 1.
                        scale += Mathf.Sin(this.mStateTimer / kBounceTime * Mathf.PI) * kCollectibleBounceMulti;
                    }
                    this.mCollectionItemTran[0].localScale = this.mOrigCollectibleScale * scale;
                    break;
                }
                case PrincessTaskMenu.ResultsState.CollectibleSlamIn:
                {
                    // Shrinks from 2.5 times at progress 0 to 1 times at progress 1.
                    float scale = 1f + (1f - progress) * kCollectibleScaleMulti;
                    this.mCollectionItemTran[0].localScale = this.mOrigCollectibleScale * scale;
                    break;
                }
                case PrincessTaskMenu.ResultsState.CollectionCompleteFadeOut:
                {
                    // Over one second the shared material goes from grey 0.5 to 1 while alpha
                    // drops from 1 to 0, and the slots grow from 1 times to 2.5 times. At progress
                    // 0.5 this gives grey 0.75, alpha 0.5 and scale 1.75.
                    float grey = 0.5f + 0.5f * progress;
                    Color color = this.mCollectibleMat.color;
                    color.a = 1f - progress;
                    color.r = grey;
                    color.g = grey;
                    color.b = grey;
                    this.mCollectibleMat.color = color;
                    float scale = 1f + progress * kCollectibleScaleMulti;
                    for (int i = 0; i < this.mCollectionItemTran.Length; i++)
                    {
                        this.mCollectionItemTran[i].localScale = this.mOrigCollectibleScale * scale;
                    }
                    break;
                }
                case PrincessTaskMenu.ResultsState.XSlamIn:
                {
                    float scale = 1f + (1f - progress) * kCollectibleScaleMulti;
                    this.mCollectionItemTran[0].localScale = this.mOrigCollectibleScale * scale;
                    break;
                }
                case PrincessTaskMenu.ResultsState.None:
                    if (this.mAwardType == PrincessTaskMenu.AwardType.Collectible)
                    {
                        // Wraps the timer so the bounce repeats every second. Scale follows 1 +
                        // sin(t·π)·0.25, peaking at 1.25 at 0.5 seconds.
                        if (this.mStateTimer >= kCollectibleBounceTime)
                        {
                            this.mStateTimer -= kCollectibleBounceTime;
                        }
                        float scale = 1f + Mathf.Sin(this.mStateTimer / kCollectibleBounceTime * Mathf.PI) * kCollectibleBounceMulti2;
                        for (int j = 0; j < this.mCollectionItemTran.Length; j++)
                        {
                            this.mCollectionItemTran[j].localScale = this.mOrigCollectibleScale * scale;
                        }
                    }
                    break;
            }
        }
        else if (this.mStateTime > 0f)
        {
            this.mStateTime -= Time.deltaTime;
            if (this.mStateTime <= 0f)
            {
                AudioManager.PlayThemeEvent("SFXTheme_Princess", "QuestProposalEmote", false);
            }
        }
    }

    private void NextCollectionFrame()
    {
        this.mBonusEarnedIconCounter++;
        // The counter runs 1, 2, 3, 0, which shows the gem, a random collectible, the coin, and
        // another random collectible.
        if (this.mBonusEarnedIconCounter == 4)
        {
            this.mBonusEarnedIconCounter = 0;
        }
        switch (this.mBonusEarnedIconCounter)
        {
            case 0:
            case 2:
                // The integer Random.Range excludes 50, so only collectible frames 0 to 49 are
                // picked.
                this.mCollectionItem.SetCurFrame(UnityEngine.Random.Range(0, 50));
                break;
            case 1:
                this.mCollectionItem.SetCurFrame(50);
                break;
            case 3:
                this.mCollectionItem.SetCurFrame(51);
                break;
        }
    }

    private void InputDelegate_Yes(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && this.mPrincessTask != null)
        {
            this.mPrincessTask.StartTask();
            base.CloseMenu();
        }
    }

    private void InputDelegate_No(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && this.mPrincessTask != null)
        {
            this.HandlePrincessTaskMenuNo();
        }
    }

    public void HandlePrincessTaskMenuNo()
    {
        // In proposal mode the state is still None and no set is complete, so No ends the task and
        // closes.
        switch (this.mResultsState)
        {
            case PrincessTaskMenu.ResultsState.None:
                // A completed set first plays the fade-out. Update then steps into SelfClose,
                // which ends the task and closes.
                if (this.mCollectibleSetComplete)
                {
                    this.ChangeState(PrincessTaskMenu.ResultsState.CollectionCompleteFadeOut);
                }
                else
                {
                    this.mPrincessTask.EndTask();
                    base.CloseMenu();
                }
                break;
            case PrincessTaskMenu.ResultsState.RewardRollUp:
                // Skipping the roll-up passes through BonusSlowDown, which kills the loop sound,
                // pays coins and picks the award, and then goes on to BonusPause.
                this.ChangeState(this.mResultsState + 1);
                this.ChangeState(this.mResultsState + 1);
                break;
            case PrincessTaskMenu.ResultsState.CollectionCompleteFadeOut:
                // Input is ignored while the fade-out plays, so the close happens only through
                // SelfClose.
                break;
            default:
                // Any other state skips ahead one step, with the same rerouting that ChangeState
                // applies to timed advances.
                this.ChangeState(this.mResultsState + 1);
                break;
        }
    }

    private void InputDelegate_ElevatorUpgrade(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && this.mPrincessTask != null)
        {
            // Ends the task and closes before opening the elevator menu.
            // InputDelegate_GoToCollections does the same for the collectible menu.
            this.mPrincessTask.EndTask();
            base.CloseMenu();
            new ElevatorMenu();
        }
    }

    private void InputDelegate_GoToCollections(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && this.mPrincessTask != null)
        {
            this.mPrincessTask.EndTask();
            base.CloseMenu();
            new CollectibleMenu();
        }
    }
}
