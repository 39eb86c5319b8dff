/*
 * Shows castle statistics: one coloured row per floor type with its demand bar and built count,
 * plus the castle and princess names with rename buttons. A rename tap opens the on-screen
 * keyboard and records which name is being edited. Update then copies the keyboard text into
 * PlayerData every frame, cut to a per-language character limit and restored to the starting name
 * when empty. Exit closes any open keyboard and refreshes the lobby banner so the new names
 * appear.
 */
using UnityEngine;

public class StatsMenu : BaseMenu
{
	public StatsMenu() : base(UIHelper.MenuPrefab.Stats)
	{
		// Progress bars are matched to rows by their order among the prefab's children, so the
		// prefab must hold at least seven.
		UIProgressBar[] componentsInChildren = this.mPrefabSprite.mGob.GetComponentsInChildren<UIProgressBar>();
		this.mPrefabSprite.SetText("Title", GameText.GetString(GameText.ID.SM_Title));
		this.mPrefabSprite.SetText("MostWantedText", GameText.GetString(GameText.ID.SM_Wanted));
		this.mPrefabSprite.SetTextVisible("GameCenterText", false);
		this.mPrefabSprite.SetButtonVisible("GameCenter", false);
		// Seven rows; any index past Restaurant is shown as Special, and row texts use ids from
		// FoodAbbr upward.
		for (int i = 0; i < 7; i++)
		{
			Floor.FloorType floorType = (Floor.FloorType)i;
			if (floorType > Floor.FloorType.Restaurant)
			{
				floorType = Floor.FloorType.Special;
			}
			Color floorTypeColor = FloorData.instance.GetFloorTypeColor((int)floorType);
			int id = (int)GameText.ID.FoodAbbr + i;
			string floorTypeName = GameText.GetString((GameText.ID)id);
			// The row label and the count are both prefixed with the floor type's colour.
			this.mPrefabSprite.SetText("text" + i, floorTypeColor + floorTypeName);
			float value = FloorManager.instance.FloorDemand(floorType);
			componentsInChildren[i].Value = value;
			componentsInChildren[i].Color = floorTypeColor;
			int floorCount = FloorManager.instance.NumberOfBuiltFloorType(floorType, false);
			if (floorType == Floor.FloorType.Special)
			{
				// Special rows show how many of the four special floors are already taken. For
				// example, one still available shows 3.
				floorCount = 4 - FloorData.instance.GetNumSpecialFloorsAvailable();
			}
			this.mPrefabSprite.SetText("num" + i, floorTypeColor + floorCount.ToString());
		}
		UIButton renameButton = this.mPrefabSprite.ButtonEntry("RenameCastle");
		if (renameButton)
		{
			renameButton.SetInputDelegate(new EZInputDelegate(this.InputDelegate_RenameCastle));
			renameButton.Text = GameText.GetString(GameText.ID.RenameCastle);
			Utils.ScaleSpriteText(renameButton.spriteText);
			Vector3 position = renameButton.transform.position;
			position.x = this.mPrefabSprite.mGob.transform.position.x;
			renameButton.transform.position = position;
		}
		this.mCastleNameSprite = this.mPrefabSprite.SpriteTextEntry("CastleName");
		if (this.mCastleNameSprite)
		{
			this.mCastleNameSprite.Text = PlayerData.instance.CastleName;
		}
		renameButton = this.mPrefabSprite.ButtonEntry("RenamePrincess");
		if (renameButton)
		{
			renameButton.SetInputDelegate(new EZInputDelegate(this.InputDelegate_RenamePrincess));
			renameButton.Text = GameText.GetString(GameText.ID.RenamePrincess);
			Utils.ScaleSpriteText(renameButton.spriteText);
			Vector3 position = renameButton.transform.position;
			position.x = this.mPrefabSprite.mGob.transform.position.x;
			renameButton.transform.position = position;
		}
		this.mPrincessNameSprite = this.mPrefabSprite.SpriteTextEntry("PrincessName");
		if (this.mPrincessNameSprite)
		{
			this.mPrincessNameSprite.Text = PlayerData.instance.PrincessName;
		}
		this.mPrefabSprite.SetInputDelegate("Exit", new EZInputDelegate(this.InputDelegate_Exit));
		// The starting names are offered as the keyboard's initial text and restored when the
		// player clears the field.
		this.mStartCastleName = PlayerData.instance.CastleName;
		this.mStartPrincessName = PlayerData.instance.PrincessName;
		// Japanese names are capped at 8 characters, and every other language at 10.
		switch (GetDeviceLanguageSet.getLanguage())
		{
		case GetDeviceLanguageSet.Language.Japanese:
			this.mCharLimit = 8;
			break;
		default:
			this.mCharLimit = 10;
			break;
		}
	}

	private void InputDelegate_Exit(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			// Any open keyboard is closed so it does not keep feeding names after the menu is
			// gone.
			if (this.mKeyboard != null)
			{
				this.mKeyboard.active = false;
				this.mKeyboard = null;
			}
			// Floor 0 is taken to be the lobby. Its banner text is refreshed so it shows the
			// edited names.
			LobbyFloor lobbyFloor = FloorManager.instance.GetFloor(0) as LobbyFloor;
			if (lobbyFloor)
			{
				lobbyFloor.UpdateBannerText();
			}
			AudioManager.PlayUIEvent("Back");
			this.CloseMenu();
		}
	}

	private void InputDelegate_RenameCastle(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && !this.IsMenuClosing)
		{
			// Only one keyboard is open at a time. Opening a second rename closes the first.
			if (this.mKeyboard != null)
			{
				this.mKeyboard.active = false;
				this.mKeyboard = null;
			}
			// This flag is set before the keyboard opens because Update uses it to pick which name
			// the typed text goes to.
			this.mRenameCastle = true;
			UnityEngine.iPhoneKeyboardType keyboardType = UnityEngine.iPhoneKeyboardType.Default;
			this.mKeyboard = iPhoneKeyboard.Open(string.Empty, keyboardType, false, false, false, false, this.mStartCastleName);
		}
	}

	private void InputDelegate_RenamePrincess(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && !this.IsMenuClosing)
		{
			if (this.mKeyboard != null)
			{
				this.mKeyboard.active = false;
				this.mKeyboard = null;
			}
			this.mRenameCastle = false;
			UnityEngine.iPhoneKeyboardType keyboardType = UnityEngine.iPhoneKeyboardType.Default;
			this.mKeyboard = iPhoneKeyboard.Open(string.Empty, keyboardType, false, false, false, false, this.mStartPrincessName);
		}
	}

	private void InputDelegate_Achievements(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && !this.IsMenuClosing)
		{
			if (this.mKeyboard != null)
			{
				this.mKeyboard.active = false;
				this.mKeyboard = null;
			}
			new OpenFeintGameCenterMenu(OpenFeintGameCenterMenu.Mode.Achievements);
		}
	}

	public override void Update()
	{
		base.Update();
		if (this.mKeyboard != null)
		{
			string text = this.mKeyboard.text;
			// Text over the limit is cut, for example from 12 characters to the first 10. The cut
			// text is pushed back into the keyboard except for Japanese, where only the saved name
			// is cut.
			if (text.Length > this.mCharLimit)
			{
				text = text.Remove(this.mCharLimit);
				if (GetDeviceLanguageSet.getLanguage() != GetDeviceLanguageSet.Language.Japanese)
				{
					this.mKeyboard.text = text;
				}
			}
			else if (text.Length == 0)
			{
				if (this.mRenameCastle)
				{
					text = this.mStartCastleName;
				}
				else
				{
					text = this.mStartPrincessName;
				}
			}
			// The name is written to PlayerData on every frame while the keyboard is open, so
			// edits apply as the player types. The label is only reassigned when it differs.
			if (this.mRenameCastle)
			{
				PlayerData.instance.CastleName = text;
				if (this.mCastleNameSprite && this.mCastleNameSprite.Text != PlayerData.instance.CastleName)
				{
					this.mCastleNameSprite.Text = PlayerData.instance.CastleName;
				}
			}
			else
			{
				PlayerData.instance.PrincessName = text;
				if (this.mPrincessNameSprite && this.mPrincessNameSprite.Text != PlayerData.instance.PrincessName)
				{
					this.mPrincessNameSprite.Text = PlayerData.instance.PrincessName;
				}
			}
			// Once the keyboard reports done, the reference is dropped and the last text stays
			// saved.
			if (this.mKeyboard.done)
			{
				this.mKeyboard = null;
			}
		}
	}

	/// <summary>
	/// Matches the seven rows filled by the constructor loop.
	/// </summary>
	private const int kNumStandardFloors = 7;

	private bool mRenameCastle;

	private iPhoneKeyboard mKeyboard;

	private SpriteText mCastleNameSprite;

	private SpriteText mPrincessNameSprite;

	private string mStartCastleName;

	private string mStartPrincessName;

	private int mCharLimit;
}
