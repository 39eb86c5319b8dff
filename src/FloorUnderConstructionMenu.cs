/*
 * Shows the hurry panel for a floor under construction, and also defines the lobby floor. The menu
 * constructor closes any hurry reminder slide-in, wires the hurry button, labels the target floor
 * and then calls Update. Each frame, Update refreshes the progress bar, the time text and the gem
 * price from the floor. A tap either spends gems at once or, when the balance is short, goes
 * through the currency popup; both paths set the floor's build time to zero so the floor finishes
 * itself on its own update. LobbyFloor spawns the princess, fills the castle banner and saves the
 * princess state behind a 1/0 flag.
 */
using UnityEngine;

public class FloorUnderConstructionMenu : BaseMenu
{
    private FloorUnderConstruction mFloor;
    private UIProgressBar mProgressBar;
    /// <summary>
    /// The last price shown; the cost text is rebuilt only when this changes, so a first cost of 0
    /// writes no text.
    /// </summary>
    private int mHurryCost;
    /// <summary>
    /// Starts at 0 so the first Update writes the time text at once.
    /// </summary>
    private float textUpdateTimer = 0;

    public FloorUnderConstructionMenu(FloorUnderConstruction floor)
    : base(UIHelper.MenuPrefab.FloorUnderConstruction)
    {
        mFloor = floor;
		
		// Closes any open hurry reminder slide-in before this menu appears.
		MenuManager.instance.RemoveSpecificSlideMenu(Popup.BannerMenuType.HurryConstruction);
		
        UIButton button = mPrefabSprite.ButtonEntry("Button");
        ((AutoSpriteControlBase)button).SetInputDelegate(InputDelegate_HurryButton);
        button.Text = GameText.GetString(GameText.ID.UnderConstructionHurry);
		Utils.ScaleSpriteText(button.spriteText);
		
		//Grab the floor type
		int floorType1 = (int)mFloor.GetFloorBuiltType();
		
		//Find the name I need for the built floor
		int floorName = floorType1 + (int)GameText.ID.FloorType0;
		string floorTypeName = GameText.GetString((GameText.ID)floorName);
		
		//Set the colors and the type
		mPrefabSprite.SetText("floorType", FloorData.instance.GetFloorTypeColor((int)mFloor.GetFloorBuiltType()) + floorTypeName);
		mPrefabSprite.SetText("ptitle", GameText.GetString(GameText.ID.UnderConstructionColon));

        mProgressBar = mPrefabSprite.mGob.GetComponentInChildren<UIProgressBar>();
		// Fills the bar, timer and cost right away instead of waiting a frame.
		Update();
    }
	
	public override void Update()
	{
		base.Update();
		
		// Once exiting, the floor's menu reference is cleared so OnPlayerSelected can open a new
		// one.
		if (mExitMenu)
		{
			mFloor.ClearHurryMenu();
			return;
		}
		
		// Flipped from remaining to built fraction, the same way as in the floor's UpdateFloor.
		float percent = mFloor.GetPercentBuilt();
		if (percent != 1)
			percent = 1 - percent;
		if(mProgressBar && mProgressBar.Value != percent)
			mProgressBar.Value = percent;
		
		//Update the timer text with a delay
		textUpdateTimer -= Time.deltaTime;
		if (textUpdateTimer <= 0)
		{
			// The time text refreshes every 50 seconds.
			textUpdateTimer = 50;
			mPrefabSprite.SetText("timer", Utils.TimeToString(mFloor.GetTimeLeft(), true));
		}
		
		//Update the purchase price
		int cost = mFloor.GetHurryCost(percent);
        if (cost != mHurryCost)
        {
            mHurryCost = cost;
            mPrefabSprite.SetText("Cost", Color.black + GameText.BuildString(GameText.ID.HurryConstruction, mHurryCost));
        }
	}
	
    public void InputDelegate_HurryButton(ref POINTER_INFO ptr)
    {
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
	    {
			// Ignores taps once the menu has started closing, which stops a second charge.
			if (mExitMenu)
				return;
	        AudioManager.PlayUIEvent("Accept");
	        int cost = mFloor.GetHurryCost(mFloor.GetPercentBuilt());
	        // When the balance is short, the currency popup, if created, carries the cost to
	        // OnPopupConfirmHurry.
	        if (cost > PlayerData.instance.HardMoney)
	        {
	            Popup popup;
	            if (PlayerData.instance.ValidateHardCurrencyPopup(out popup, cost,
	                GameText.BuildString(GameText.ID.HurryConstructionPopup, cost), OnPopupConfirmHurry))
	            {
	                popup.mPopupParameter = cost;
	            }
	        }
	        else
	        {
	            DoHurryConstruction(cost);
	        }
	    }
    }

    /// <summary>
    /// Charges the gems, then SetBuildTime(0) makes the floor due now; it completes on its next
    /// update when the camera is free.
    /// </summary>
    private void DoHurryConstruction(int cost)
    {
		PlayerData.instance.SubtractHardMoney(cost, "Hastened floor/stock/sell", "DEBIT_IN_APP_PURCHASE");
        mFloor.SetBuildTime(0);
		GameEventHandler.IntMsg intMessage = new GameEventHandler.IntMsg(GameEventHandler.MessageID.UsedGemsToHurryConstruction, cost);
		GameEventHandler.instance.HandleEvent(intMessage);
		if (mFloor.mHurryPRShown && mFloor.mHurryPRTimer > 0)
		{
			CFlurry.LogCustomEvent("PurchaseReminder", "Hurry Construction", cost, FloorManager.instance.GetFloorCount());
		}
		// On completion, the camera then pans straight to the floor without the general dialog.
		mFloor.ShowGeneralCompletionDialog(false);
        CloseMenu();


    }

    /// <summary>
    /// Charges and completes like DoHurryConstruction, using the cost stored on the popup, but this
    /// path leaves the general completion dialog enabled.
    /// </summary>
    private void OnPopupConfirmHurry(Popup popup)
    {
        if (popup != null)
        {
            int cost = (int) popup.mPopupParameter;
			PlayerData.instance.SubtractHardMoney(cost, "Hastened floor/stock/sell", "DEBIT_IN_APP_PURCHASE");
            mFloor.SetBuildTime(0);
			GameEventHandler.IntMsg intMessage = new GameEventHandler.IntMsg(GameEventHandler.MessageID.UsedGemsToHurryConstruction, cost);
			GameEventHandler.instance.HandleEvent(intMessage);
			if (mFloor.mHurryPRShown && mFloor.mHurryPRTimer > 0)
			{
				CFlurry.LogCustomEvent("PurchaseReminder", "Hurry Construction", cost, FloorManager.instance.GetFloorCount());
			}
            CloseMenu();
        }
    }
}


public class LobbyFloor : Floor
{
	public const int kLobbyFloorNumber = 0;
	
	private CitizenController mPrincessController = null;
	
	// Core gameplay
	public Princess mPrincess = null;
	
	// Properties
	public CitizenController PrincessController { get { return mPrincessController; } }
	
	/// <summary>
	/// InitPrincess must run before the lookup so the princess prefab is already a child of this
	/// floor. The controller found gets a new Princess citizen placed on this floor before it
	/// starts wandering.
	/// </summary>
	public override void InitFloor(Floor.FloorType floorType, int floorNumber, FloorData.FloorDetails details)
	{
		base.InitFloor(floorType, floorNumber, details);
		
		//Create a princess
		InitPrincess();
		
		//Set up the banner
		UpdateBannerText();
		
		//Start the princess wandering
		{
			mPrincessController = GetComponentInChildren<CitizenController>();
			if(mPrincessController)
			{
				Citizen c = new Citizen(mPrincessController, CitizenManager.CitizenType.Princess);
				c.CurrentFloor = this;
				mPrincessController.Citizen = c;
				mPrincessController.WanderPrincess();
			}
		}
	}
	
	// Initialize the princess
	private void InitPrincess()
	{
		// Loaded from Resources and parented under this floor's transform.
		string constString = "Princess/Princess";
		GameObject prefabPrin = Resources.Load(constString, typeof(GameObject)) as GameObject;
		GameObject go = Instantiate(prefabPrin) as GameObject;
		go.transform.parent = mTransform;
	}
	
	public void UpdateBannerText()
	{
			// With neither a castle nor a princess name the banner is hidden. Otherwise it is
			// shown: a missing castle name leaves that line blank, and a missing princess name
			// shows the welcome text.
			if (PlayerData.instance.CastleName == string.Empty && PlayerData.instance.PrincessName == string.Empty)
			{
				Transform bannerC = mTransform.Find("BannerCastle");
				if (bannerC)
				{
					bannerC.gameObject.SetActiveRecursively(false);
				}
			}
			else
			{
				Transform bannerC = mTransform.Find("BannerCastle");
				if (bannerC)
				{
					bannerC.gameObject.SetActiveRecursively(true);
			
					Transform obj = bannerC.Find("CastleName");
					if (obj)
					{
						SpriteText text = obj.gameObject.GetComponent<SpriteText>();
						if (text)
						{
							if (PlayerData.instance.CastleName == string.Empty)
								text.Text = string.Empty;
							else
								text.Text = GameText.BuildString(GameText.ID.Castle, PlayerData.instance.CastleName);
						}
					}
			
					obj = bannerC.Find("PrincessName");
					if (obj)
					{
						SpriteText text = obj.gameObject.GetComponent<SpriteText>();
						if (text)
						{
							if (PlayerData.instance.PrincessName == string.Empty)
								text.Text = GameText.GetString(GameText.ID.Welcome);
							else
								text.Text = GameText.BuildString(GameText.ID.Princess, PlayerData.instance.PrincessName);
						}
					}
				}
			}
	}

	
  	public override void UpdateFloor(bool isVisible)
	{
		base.UpdateFloor(isVisible);
		// Skipped while mPrincess is null.
		if (mPrincess != null)
		{
			mPrincess.UpdatePrincess();
		}
	}
	
	public override void OnPlayerSelected()
	{
	
	}
	
	public override void Save(SaveData saveData, int floorIndex)
	{
		// A 1/0 flag per floor index tells LoadFromPlayerPrefs whether princess data follows.
		if (mPrincess == null)
		{
			PlayerPrefs.SetInt("FloorLobbyLoadPrincessAtFloorIndex_" + floorIndex, 0);
		}
		else
		{
			PlayerPrefs.SetInt("FloorLobbyLoadPrincessAtFloorIndex_" + floorIndex, 1);
			mPrincess.Save(saveData, floorIndex);
		}
	}
	
	public override void LoadFromPlayerPrefs(SaveData saveData, int floorIndex)
	{
		if (PlayerPrefs.GetInt("FloorLobbyLoadPrincessAtFloorIndex_" + floorIndex) == 1)
			mPrincess.LoadFromPlayerPrefs(saveData, floorIndex);
		
		UpdateBannerText();
	}
	
	public override void Load(SaveData saveData)
	{
		// The stream's first int is the same presence flag; princess data is read only when it is
		// 1.
		if (saveData.ReadData_Int() == 1)
			mPrincess.Load(saveData);
		
		UpdateBannerText();
	}
}
