/*
 * Builds the collectibles screen. It clones the prefab's first list row for each set not hidden,
 * in a fixed display order, fills each clone from its set, then destroys the template. The second
 * prefab row becomes a bundle-pack offer inserted at the top when a pack is active; otherwise it
 * is destroyed. Update drops that row once the pack's Update returns true, and CloseMenu stops
 * purchasing and clears the purchase callback.
 */
using UnityEngine;

public class CollectibleMenu : BaseMenu
{
	private UIScrollList mScrollList;
	private MenuBundlePack mMenuBundlePack;
	
	public CollectibleMenu () : base(UIHelper.MenuPrefab.Collectible)
	{
		// Dismisses the collectibles banner that the first-collectible tutorial raises.
		MenuManager.instance.RemoveSpecificSlideMenu(Popup.BannerMenuType.Collectibles);
		
		mPrefabSprite.SetText("TitleText", GameText.GetString(GameText.ID.MM_Collectibles));
		
		mScrollList = mPrefabSprite.mGob.GetComponentInChildren<UIScrollList>();
		
		// This relies on prefab order: items[0] is the row template and items[1] is the
		// bundle-pack row.
		UIListItemContainer[] items = mPrefabSprite.mGob.GetComponentsInChildren<UIListItemContainer>();
		
		// The first entry is made of prefab
		GameObject entry1 = items[0].gameObject;
		
		int numSets = CollectibleManager.instance.mCollectibleSets.Length;
		// This is the display order by set index, and it must contain every set index. The loop
		// walks it in order, so visibleOrder[0] ends up as the first row.
		int[] visibleOrder = { 0, 3, 4, 1, 2, 5, 6, 7, 8, 9 };
		for (int u=0; u<numSets; u++)
		{
			int i = visibleOrder[u];
			if (!CollectibleManager.instance.mCollectibleSets[i].mHideOnMenu)
			{
				UIListItemContainer item = (UIListItemContainer)mScrollList.CreateItem(entry1);
				InitEntry(item, i);
			}
		}
		// The template is destroyed only after every clone has been made from it.
		Object.Destroy(entry1);
		
		BundlePack.BundleItem bundleType = BundlePack.BundleItem.Collectible;
		ActiveBundlePack pack = BundlePackManager.instance.GetActiveBundlePack(bundleType);
		if (pack == null)
		{
			Object.DestroyImmediate(items[1].gameObject);
		}
		else
		{
			mMenuBundlePack = new MenuBundlePack(pack);
			mMenuBundlePack.InitBudlePackEntry(items[1].gameObject, false);

			mScrollList.InsertItem(items[1].gameObject.GetComponent(typeof(IUIListObject)) as IUIListObject, 0);
		}
	}
	
	/// <summary>
	/// Child order is fixed: sprites[1] is the reward icon and sprites[3..7] are the slot icons;
	/// textFields[0] is the reward text, [1] the name, [2] the caption and [3..7] the slot counts.
	/// By default the frame and text ID are offsets by set index, so set 3 uses frame 3 and
	/// RewardSmugglers + 3. Coin and gem rewards switch to the shared frames 10 and 11.
	/// </summary>
	private void InitEntry(UIListItemContainer item, int collectibleIndex)
	{
		PackedSprite[] sprites = item.gameObject.GetComponentsInChildren<PackedSprite>();
		SpriteText[] textFields = item.gameObject.GetComponentsInChildren<SpriteText>();
		
		CollectibleSet set = CollectibleManager.instance.mCollectibleSets[collectibleIndex];
		sprites[1].PlayAnim(0);
		
		int imageFrame = collectibleIndex;
		int rewardTextID = (int)GameText.ID.RewardSmugglers + collectibleIndex;
		
		int reward = set.ModifiedRewardAmount;
		switch (set.GetRewardType)
		{
			case CollectibleSet.RewardType.Coins:
				imageFrame = 10;
				rewardTextID = (int)GameText.ID.RewardGold;
				break;
			case CollectibleSet.RewardType.Gems:
				imageFrame = 11;
				rewardTextID = (int)GameText.ID.RewardGems;
				break;
		}
		switch (GetDeviceLanguageSet.getLanguage())
		{
			case GetDeviceLanguageSet.Language.English:
				// English text gets 1.8 times the line spacing, and the character size is then set
				// to its current value.
				textFields[0].lineSpacing = textFields[0].lineSpacing * 1.8f;
				textFields[0].SetCharacterSize(textFields[0].characterSize);
				break;
			default:break;
		}
		sprites[1].SetCurFrame(imageFrame);
		
		textFields[0].Text = GameText.BuildString((GameText.ID)rewardTextID, reward);
		textFields[1].Text = GameText.GetString(set.mDisplayName);
		
		textFields[2].Text = GameText.GetString(GameText.ID.CollectThemAll);
		
		Color grayscale = new Color(0.5f, 0.5f, 0.5f, 0.4f);
		// Each slot icon uses the set index as its frame. A count above 1 shows a number, a count
		// of exactly 1 shows the icon with no number, and 0 also dims the icon to half grey at 40%
		// alpha.
		for (int i=0; i<5; i++)
		{
			sprites[3+i].PlayAnim(0);
			sprites[3+i].SetCurFrame(collectibleIndex);
			
			int num = set.mCollectedCount[i];
			if (num > 1)
			{
				textFields[3+i].Text = num.ToString();
			}
			else
			{
				if (num == 0)
				{
					sprites[3+i].Color = grayscale;
				}
				textFields[3+i].Text = string.Empty;
			}
		}
		
	}
	
	
	public override void OnMenuRestore()
	{
		mScrollList.PositionItems();
	}

	public override void CloseMenu()
	{
		base.CloseMenu();
		
		if (mMenuBundlePack != null)
		{
			mMenuBundlePack.DisablePurchasing = true;
		}
		BundlePackManager.instance.SetOnPurchaseCallback(null);
	}
	
	public override void Update()
	{
		base.Update();
		
		if (mMenuBundlePack != null && mMenuBundlePack.Update())
		{
			mMenuBundlePack.DisablePurchasing = true;
			// Row 0 is the bundle row inserted at the top in the constructor.
			mScrollList.RemoveItem(0, true);
			mMenuBundlePack = null;
		}
	}

}
