/*
 * Builds the main menu from its prefab, localizes and positions its labels, and sends button taps
 * through one delegate. The delegate reads the ButtonID stored on the button and opens the
 * matching menu. The constructor sets the initial sale and sticker state. After that, Update
 * refreshes the per-button starburst stickers every frame and reruns HandleMenuInfoSales only when
 * the dynamic sale event starts or ends, keeping mIsSaleGoingOn as the last state seen. Menu and
 * sticker data come from DynamicValueGrabber; with no menu info, the big starburst and timer are
 * left untouched.
 */
using UnityEngine;

public class MainMenu : BaseMenu
{
    /// <summary>
    /// Each name, via ToString, is the prefab button entry it binds to. Its numeric value is both
    /// the button's Data and the suffix of its sticker sprite and text keys, so reordering members
    /// changes those bindings. Num bounds the binding loop.
    /// </summary>
    public enum ButtonID
    {
        Gems,
        Bank,
        Gifts,
        Denzins,
        Collectibles,
        Elevator,
        Settings,
        Stats,
        Friends,
        MoreGames,
        FreeGems,
        Cheat,
        GiftCode,

        Num
    }

    public MainMenu()
        : base(UIHelper.MenuPrefab.Main)
    {
        // mMenuInfo can be null; then the sale flag is false, and HandleMenuInfoSales and the sale
        // part of Update do nothing.
        mMenuInfo = DynamicValueGrabber.instance.GetDynamicMenuInfo("MainMenuKey", "Menus", -1);
        mIsSaleGoingOn = mMenuInfo != null ? DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn(mMenuInfo.mSaleEventId) : false;

        UnityEngine.Object.Destroy(mPrefabSprite.ButtonEntry("Friends").gameObject);
        // Sets the starburst and timer to match the sale state before the first Update.
        HandleMenuInfoSales();
        UpdateStickers();

        //The following block of code assigns all of our OnClick delegates to the proper ButtonID
        for (ButtonID id = ButtonID.Gems; id < ButtonID.Num; id++)
        {
            UIButton button = mPrefabSprite.ButtonEntry(id.ToString());

            if (button != null)
            {
                if (id == ButtonID.MoreGames)
                {
                    // MoreGames is deactivated but still gets the delegate, which has no case for
                    // it.
                    button.gameObject.SetActiveRecursively(false);
                }

                button.SetInputDelegate(InputDelegate_MenuButton);
                button.Data = (int)id;
            }
        }

        SpriteText bankText = mPrefabSprite.SpriteTextEntry("BankText");
        if (bankText != null)
        {
            var japaneseSet = GetDeviceLanguageSet.getLanguage();
            switch (japaneseSet)
            {
                case GetDeviceLanguageSet.Language.JP:
                    // For Japanese, the bank label is built with a line break argument, moved down
                    // by 0.008, and its characters scaled to 85 percent.
                    bankText.Text = GameText.BuildString(GameText.ID.MM_GetGold, "\n");
                    Transform tempTR = bankText.transform;
                    Vector3 pos = tempTR.localPosition;
                    pos.y -= 0.008f;
                    tempTR.localPosition = pos;
                    bankText.SetCharacterSize(bankText.characterSize * 0.85f);
                    break;

                default:
                    bankText.Text = GameText.GetString(GameText.ID.MM_GetGold);
                    break;
            }
        }

        mPrefabSprite.SetText("CollectiblesCenterText", GameText.GetString(GameText.ID.MM_Collectibles));
        mPrefabSprite.SetText("DenzinsText", GameText.GetString(GameText.ID.MM_Citizens));
        mPrefabSprite.SetText("ElevatorText", GameText.GetString(GameText.ID.MM_Elevator));

        // The prefab is expected to contain FreeGems, since this lookup and the one below use the
        // result directly.
        var freeGemsButton = mPrefabSprite.ButtonEntry("FreeGems");
        freeGemsButton.height = 0.135f;
        freeGemsButton.width = 0.26f;
        freeGemsButton.gameObject.SetActiveRecursively(false);

        // Reuses bankText for the free gems label; only the Chinese variants shrink it, to 85
        // percent.
        bankText = mPrefabSprite.SpriteTextEntry("FreeGemsText");
        if (bankText != null)
        {
            bankText.Text = GameText.GetString(GameText.ID.MM_FreeGems);

            var japaneseSet = GetDeviceLanguageSet.getLanguage();
            switch (japaneseSet)
            {
                case GetDeviceLanguageSet.Language.TC:
                case GetDeviceLanguageSet.Language.SC:
                    bankText.SetCharacterSize(bankText.characterSize * 0.85f);
                    break;
            }
        }

        SpriteText freeGemsText = mPrefabSprite.ButtonEntry("FreeGems").transform.FindChild("FreeGemsText").GetComponent<SpriteText>();
        if (freeGemsText != null)
        {
            Vector3 changed = freeGemsText.transform.localPosition;
            // Shifts the label 0.010 to the left of its prefab position.
            float x = freeGemsText.transform.localPosition.x - 0.010f;
            changed.x = x;
            freeGemsText.transform.localPosition = changed;
        }

        var gemsButton = mPrefabSprite.ButtonEntry("Gems");
        SpriteText gemsText = gemsButton.transform.FindChild("GemsText").GetComponent<SpriteText>();
        gemsText.Text = GameText.GetString(GameText.ID.MM_GetGems);


        mPrefabSprite.SetText("ComingSoonText", GameText.GetString(GameText.ID.MM_QuestionMark));
        mPrefabSprite.SetText("GiftsText", GameText.GetString(GameText.ID.SM_BundlePackMenu));
        mPrefabSprite.SetText("MoreGamesText", GameText.GetString(GameText.ID.MM_MoreGames));
        mPrefabSprite.SetText("SettingsText", GameText.GetString(GameText.ID.MM_Settings));
        mPrefabSprite.SetText("StatsText", GameText.GetString(GameText.ID.MM_Stats));

        // The GGN button is loaded from Resources. Its world position and scale from before
        // reparenting are reapplied as local values under the menu root.
        GameObject GGNButtonGameObject = (GameObject.Instantiate(Resources.Load("Menus/GGN")) as GameObject);
        Vector3 pos2 = GGNButtonGameObject.transform.position;
        Vector3 scale = GGNButtonGameObject.transform.localScale;
        GGNButtonGameObject.transform.parent = mPrefabSprite.mGob.transform;
        GGNButtonGameObject.transform.localPosition = pos2;
        GGNButtonGameObject.transform.localScale = scale;
        UIButton GGNButton = GGNButtonGameObject.GetComponent<UIButton>();
        if (GGNButton != null)
        {
            GGNButton.SetInputDelegate(InputDelegate_MenuButton);
            GGNButton.data = ButtonID.GiftCode;
        }
        GGNButton.transform.FindChild("RedButton").gameObject.SetActiveRecursively(false);
        SpriteText GGNText = GGNButton.transform.FindChild("GGNText").GetComponent<SpriteText>();
        GGNText.Text = GameText.GetString(GameText.ID.DragonFirstNamesEnd);

        // Cheat had the delegate bound in the loop above, yet its object is destroyed here, and
        // its case in InputDelegate_MenuButton does nothing.
        UnityEngine.Object.Destroy(mPrefabSprite.ButtonEntry("MoreGamesBtn").gameObject);
        UnityEngine.Object.Destroy(mPrefabSprite.ButtonEntry("Cheat").gameObject);
    }

    /// <summary>
    /// The constructor does all the setup, so the new instance is not kept.
    /// </summary>
    public static void SpawnMainMenu()
    {
        new MainMenu();
    }

    //This is an example of a method that is called when a button is pressed.
    private void InputDelegate_SettingsButton(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            new SettingsMenu();
        }
    }

    /// <summary>
    /// Stickers are refreshed every frame, while HandleMenuInfoSales runs only when the sale state
    /// changes. The timer text alone is rewritten each frame during a sale that shows a timer.
    /// </summary>
    public override void Update()
    {
        base.Update();

        UpdateStickers();

        if (mMenuInfo != null)
        {
            bool tempState = DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn(mMenuInfo.mSaleEventId);

            if(tempState != mIsSaleGoingOn)
            {
                mIsSaleGoingOn = tempState;
                HandleMenuInfoSales();
            }

            
            if (tempState && mMenuInfo.mShowTimer)
            {
                mPrefabSprite.SetText("TimerText", DynamicValueGrabber.instance.GetTimeLeftText(mMenuInfo.mSaleEventId));
            }
        }
    }

    /// <summary>
    /// During a sale, the big starburst shows only when the menu info gives non-empty text, and the
    /// timer only when mShowTimer is set. Outside a sale, both are hidden and their texts cleared.
    /// Missing sprites or buttons are skipped through Unity's implicit null test.
    /// </summary>
    private void HandleMenuInfoSales()
    {
        if(mMenuInfo != null)
        {
            string key = "MenuStarburstBig";
            
            PackedSprite starburst = mPrefabSprite.PackedSpriteEntry(ref key);

            UIButton timer = mPrefabSprite.ButtonEntry("timer");

            string starburstText = mMenuInfo.GetStarburstText();

            if(mIsSaleGoingOn)
            {
                if(starburst)
                {
                    if(starburstText.Length > 0)
                    {
                        starburst.Hide(false);
                        mPrefabSprite.SetText("starburstBig", starburstText);
                    }
                    else
                    {
                        starburst.Hide(true);
                        mPrefabSprite.SetText("starburstBig", string.Empty);
                    }
                }

                if(timer)
                {
                    if (mMenuInfo.mShowTimer == true)
                    {
                        timer.Hide(false);
                        mPrefabSprite.SetText("TimerText", DynamicValueGrabber.instance.GetTimeLeftText(mMenuInfo.mSaleEventId));
                    }
                    else
                    {
                        timer.Hide(true);
                        mPrefabSprite.SetText("TimerText", string.Empty);
                    }
                }
            }
            else
            {
                if(starburst)
                {
                    mPrefabSprite.HideWithParticle(starburst, true);
                }

                if(timer)
                {
                    timer.Hide(true);
                }

                mPrefabSprite.SetText("starburstBig", string.Empty);
                mPrefabSprite.SetText("TimerText", string.Empty);
            }
        }
    }

    private void UpdateStickers()
    {
        ButtonStickerInfo tempInfo = null;
        PackedSprite starburst = null;

        string buttonID = null;

        // Covers ids from Gems up to but not including MoreGames, values 0 to 8. The sprite key is
        // MenuStarburst plus the number and the text key is starburst plus the number, so Elevator
        // gives MenuStarburst5 and starburst5. Ids with no sprite are skipped.
        for (ButtonID id = ButtonID.Gems; id < ButtonID.MoreGames; id++)
        {
            buttonID = "MenuStarburst" + (int)id;
            starburst = mPrefabSprite.PackedSpriteEntry(ref buttonID);

            if (starburst == null)
            {
                continue;
            }

            tempInfo = DynamicValueGrabber.instance.GetStickerInfo("MainMenuSticker", "MainMenu", (int)id);

            // A sticker shows only when its info exists, its sale event is active and its text is
            // non-empty. If any check fails, it is hidden with the particle effect and its text
            // cleared.
            if(tempInfo == null || !DynamicValueGrabber.instance.IsDynamicSalesEventGoingOn(tempInfo.mSaleEventId) || tempInfo.GetStarburstText().Length <= 0)
            {
                // hide it
                mPrefabSprite.HideWithParticle(starburst, true);
                mPrefabSprite.SetText("starburst" + (int)id, string.Empty);
            }
            else
            {
                // show it
                mPrefabSprite.HideWithParticle(starburst, false);
                mPrefabSprite.SetText("starburst" + (int)id, tempInfo.GetStarburstText());
            }
        }
    }

    public override void CloseMenu()
    {
        base.CloseMenu();
    }

    /// <summary>
    /// Restoring or hiding the menu needs no extra work here.
    /// </summary>
    public override void OnMenuRestore() { }
    public override void OnMenuHide() { }

    private void InputDelegate_MenuButton(ref POINTER_INFO ptr)
    {
        // Only taps act. Each tap plays the select sound before the id is resolved, even for ids
        // with no case, such as MoreGames and FreeGems.
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            AudioManager.PlayUIEvent("Select");

            switch ((ButtonID)(int)ptr.targetObj.Data)
            {
                case ButtonID.Bank:
                    new BankMenu();
                    break;
                case ButtonID.Cheat:
                    break;
                case ButtonID.Denzins:
                    new DenzinMenu();
                    break;
                case ButtonID.Elevator:
                    new ElevatorMenu();
                    break;
                case ButtonID.Friends:
                    new OpenFeintGameCenterMenu(OpenFeintGameCenterMenu.Mode.Friends);
                    break;
                case ButtonID.Collectibles:
                    new CollectibleMenu();
                    break;
                case ButtonID.Gems:
                    new StoreMenu();
                    break;
                case ButtonID.Gifts:
                    // Gifts opens the bundle menu only when packs are available; otherwise it
                    // shows the SM_BundlePackMenu_None text in an OK popup.
                    if (BundlePackManager.instance.BundlePacksAvailable())
                    {
                        new BundlePackMenu();
                    }
                    else
                    {
                        Popup.CreateOK(GameText.GetString(GameText.ID.SM_BundlePackMenu_None), null, false);
                    }
                    break;
                case ButtonID.Settings:
                    new SettingsMenu();
                    break;
                case ButtonID.Stats:
                    new StatsMenu();
                    break;
                case ButtonID.GiftCode:
                    OnGiftCodeButtonSelected();
                    break;
            }
        }
    }

    private void OnMoreGamesButtonSelected()
    {
    }

    private void OnFreeGemsButtonSelected()
    {
    }
    
    private void OnGiftCodeButtonSelected()
    {
        CZalvodorIAPInterface.GiftRequest();
    }


    /// <summary>
    /// Returns false until the plugins are initialized. Otherwise any points the server reports are
    /// consumed. Only if that succeeds are they credited one to one as hard money, announced in a
    /// popup and auto-saved; true means points were credited.
    /// </summary>
    private bool CheckForTapJoyGems()
    {
        if (ApplicationUtilities.instance.PluginsInitialized == false)
        {
            return false;
        }

        uint AmountEarned = TapjoyInterface.GetServerTapjoyPoints();

        if (AmountEarned > 0)
        {
            if (TapjoyInterface.ConsumeServerTapjoyPoints(AmountEarned) == true)
            {
                uint CurrencyEarned = AmountEarned;

                Popup.CreateOK(GameText.BuildString(GameText.ID.TapJoyConvertPoints, CurrencyEarned), null, false);
                PlayerData.instance.AddHardMoney((int)CurrencyEarned, PlayerData.HardMoneySource.TapJoy, "Tapjoy", "CREDIT_TAPJOY_AWARD");
                SaveManager.AutoSave(false);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Null when no dynamic menu info exists; mIsSaleGoingOn holds the sale state last handled by
    /// HandleMenuInfoSales.
    /// </summary>
    private MenuInfo mMenuInfo;
    private bool mIsSaleGoingOn;

    private const float kMainMenuSettingsX = -0.085f;
    private const float kMainMenuStatsX = 0.085f;

    private bool mTapJoyActivated = false;
    private float mTapJoyServerWait = 0.0f;
    private int mTapJoyServerRetry = 0;

    private float mMusicVolume = 0.0f;
    private float mSoundVolume = 0.0f;
}
