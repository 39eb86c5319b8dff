using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

// Jobs 4, 5, 7 and 19: looking around the tower, building floors, upgrading and moving them, and
// the special floors.
public class FloorTests
{
	// Buys the next floor at the construction sign, takes the gem reward, picks the type button of
	// the floor type menu and hurries the construction with that gem.
	public static void BuildFloor(GameRun game, string typeButton)
	{
		game.Do("touch Construction", "tap Yes", "wait 0.5", "tap OK", "tap " + typeButton,
			"touch Construction(Clone)", "tap Button", "wait 0.2", "tap OK");
	}

	static string FloorLine(string screen, int number)
	{
		return Regex.Match(screen, "floor " + number + ": [^\\n]*").Value;
	}

	static Floor FloorAt(int number)
	{
		return FloorManager.instance.GetFloor(number);
	}

	// Job 4: a drag scrolls the camera without selecting anything; a touch opens the floor's menu.
	[Fact]
	public void DragScrollsTheTowerAndTouchingAFloorOpensItsMenu()
	{
		GameRun game = GameRun.Playing();
		BuildFloor(game, "Menu0");
		Assert.False(MenuManager.IsMenuActive());

		float y = Camera.main.transform.position.y;
		game.Do("drag Product(Clone) 200");
		Assert.True(Camera.main.transform.position.y < y - 1f);
		Assert.False(MenuManager.IsMenuActive());
		game.Run(2f);
		Assert.InRange(Camera.main.transform.position.y, -2 * FloorManager.kFloorYOffset - 0.5f, 5f);

		game.Do("touch Product(Clone)");
		string screen = game.Show();
		Assert.Contains("[ProductMenu(Clone)]", screen);
		Assert.Contains("ptitle: " + FloorAt(2).GetFloorName, screen);

		game.Do("tap Exit", "touch Lobby(Clone)");
		Assert.False(MenuManager.IsMenuActive());
	}

	// Each kind of floor answers a touch with its own menu, and a touch under an open menu does
	// not reach the tower.
	[Fact]
	public void EachFloorKindOpensItsOwnMenuAndMenusShieldTheTower()
	{
		GameRun game = GameRun.Playing();
		BuildFloor(game, "Menu5");
		game.Do("touch Residential(Clone)");
		Assert.Equal(UIHelper.MenuPrefab.Residents, MenuManager.GetActiveMenuType());

		game.Do("touch CourtYard(Clone)", "touch Construction");
		Assert.Equal(UIHelper.MenuPrefab.Residents, MenuManager.GetActiveMenuType());
		Assert.DoesNotContain("Purchase Floor", game.Show());

		game.Do("tap Exit", "touch Construction", "tap Yes", "wait 0.5", "tap OK", "tap Exit");
		Assert.False(MenuManager.IsMenuActive());
		game.Do("touch Empty(Clone)");
		Assert.Equal(UIHelper.MenuPrefab.SelectFloorType, MenuManager.GetActiveMenuType());
		game.Do("tap Menu0", "touch Construction(Clone)");
		Assert.Equal(UIHelper.MenuPrefab.FloorUnderConstruction, MenuManager.GetActiveMenuType());
	}

	// Job 5: the sign's price is paid, a gem is given, the type is chosen, the construction is
	// hurried with that gem and the floor stands with its name.
	[Fact]
	public void BuildAFloorPayChooseItsTypeAndHurryIt()
	{
		GameRun game = GameRun.Playing();
		string screen = game.Show();
		Assert.Contains("Price: 155", screen);
		Assert.Contains("Title: Construct Floor", screen);

		game.Do("touch Construction");
		Assert.Contains("Text: Purchase Floor 155", game.Show());
		game.Do("tap Yes", "wait 0.5");
		screen = game.Show();
		Assert.Contains("Coin: 7,345", screen);
		Assert.Contains("Gem: 1", screen);
		Assert.Contains("Text: Earn Gem For New Floor 1", screen);
		Assert.Contains("floor 2: Empty Floor [EmptyFloor]", screen);
		Assert.Contains("Price: 500", screen);

		game.Do("tap OK");
		screen = game.Show();
		Assert.Contains("Menu0: Floor Type 0 [UIButton]", screen);
		Assert.Contains("Menu5: Floor Type 5 [UIButton]", screen);

		game.Do("tap Menu0");
		screen = game.Show();
		Assert.Contains("floor 2: Under Construction [FloorUnderConstruction]", screen);
		Assert.Contains("FloorUnderConstructionMeter(Clone): 14Minutes Init", screen);

		game.Do("touch Construction(Clone)");
		screen = game.Show();
		Assert.Contains("floorType: Floor Type 0", screen);
		Assert.Contains("Cost: Hurry Construction 1", screen);

		game.Do("tap Button", "wait 0.2");
		screen = game.Show();
		Assert.Contains("Gem: 0", screen);
		Assert.Matches("floor 2: (Brewery|Potion) \\[ProductFloor\\]", screen);
		Assert.Equal(Floor.FloorType.Food, FloorAt(2).GetFloorType);
		Assert.Contains("Text: Construction Completed Product", screen);
	}

	// A construction left to its timer goes on while the game is closed, and is finished with the
	// general completion dialog on the next start.
	[Fact]
	public void AConstructionLeftAloneFinishesOnItsTimerAcrossARestart()
	{
		GameRun game = GameRun.Playing();
		game.Do("touch Construction", "tap Yes", "wait 0.5", "tap OK", "tap Menu5");
		FloorUnderConstruction construction = (FloorUnderConstruction)FloorAt(2);
		construction.SetBuildTime(0.02f);
		game.Do("quit");

		GameRun next = new GameRun(game.mDataFolder, false);
		Assert.Contains("floor 2: Under Construction [FloorUnderConstruction]", next.Show());
		next.Do("wait 1.5");
		string screen = next.Show();
		Assert.Contains("[ResidentialFloor]", FloorLine(screen, 2));
		Assert.Contains("Text: Construction Completed General", screen);
		Assert.Contains("Gem: 1", screen);
	}

	// Too few coins for the sign, or too few gems to hurry: the game's message, and nothing changes.
	[Fact]
	public void TooFewCoinsOrGemsShowTheMessageAndChangeNothing()
	{
		GameRun game = GameRun.Playing();
		PlayerData.instance.AddSoftMoney(100 - PlayerData.instance.SoftMoney);
		game.Do("touch Construction");
		string screen = game.Show();
		Assert.Contains("Text: Not Enough Coins To Purchase Floor", screen);
		Assert.Contains("GoldButton:", screen);
		game.Do("tap OK");
		Assert.Equal(100, PlayerData.instance.SoftMoney);
		Assert.Equal(2, FloorManager.instance.GetFloorCount());
		Assert.DoesNotContain("floor 2:", game.Show());

		PlayerData.instance.AddSoftMoney(1000);
		game.Do("touch Construction", "tap Yes", "wait 0.5", "tap OK", "tap Menu1");
		PlayerData.instance.SubtractHardMoney(1, "test", "test");
		game.Do("touch Construction(Clone)", "tap Button");
		screen = game.Show();
		Assert.Contains("Text: Not Enough Gems To Purchase", screen);
		Assert.Contains("GemButton:", screen);
		game.Do("tap OK", "wait 0.2");
		Assert.Equal(0, PlayerData.instance.HardMoney);
		Assert.Contains("floor 2: Under Construction", game.Show());
	}

	// The floors cost more as the tower grows; the fourth floor of the player's own is offered only
	// with the paid unlock, which the billing stand-in leaves unpaid unless the test approves it.
	[Fact]
	public void FloorPricesGrowAndTheFourthOwnFloorNeedsThePaidUnlock()
	{
		GameRun game = GameRun.Playing();
		BuildFloor(game, "Menu5");
		Assert.Contains("Price: 500", game.Show());
		BuildFloor(game, "Menu0");
		Assert.Contains("Price: 1,395", game.Show());
		BuildFloor(game, "Menu1");
		string screen = game.Show();
		Assert.Contains("Price: 2,480", screen);
		Assert.Contains("Coin: 5,450", screen);

		game.Do("touch Construction");
		screen = game.Show();
		Assert.Contains("Text: IAP Transaction Cancelled", screen);
		Assert.Contains("Coin: 5,450", screen);
		Assert.Equal(5, FloorManager.instance.GetFloorCount());

		AInAppPurchase.TestApproveNextPurchase();
		game.Do("tap OK", "touch Construction");
		Assert.Contains("Text: Confirm IAP IAP Product 7 Name", game.Show());
		game.Do("tap OK");
		BuildFloor(game, "Menu2");
		Assert.Equal(6, FloorManager.instance.GetFloorCount());
	}

	// The special floor button opens only in a tower of five floors; the dragon hatchery is then
	// bought with gems and stands at once, the others show the floor they unlock at.
	[Fact]
	public void SpecialFloorsAreChosenFromTheirOwnListAndPaidWithGems()
	{
		GameRun game = GameRun.Playing();
		game.Do("touch Construction", "tap Yes", "wait 0.5", "tap OK");
		Assert.Contains("no visible control Menu6", game.Do("tap Menu6").mOutput.ToString());
		game.Do("tap Menu5", "touch Construction(Clone)", "tap Button", "wait 0.2", "tap OK");

		FloorManager.instance.CreateFloor(Floor.FloorType.Food);
		FloorManager.instance.CreateFloor(Floor.FloorType.Service);
		AInAppPurchase.TestApproveNextPurchase();
		game.Do("touch Construction", "tap OK", "touch Construction", "tap Yes", "wait 0.5", "tap OK", "tap Menu6");
		string screen = game.Show();
		Assert.Contains("[SelectSpecialFloor(Clone)]", screen);
		Assert.Contains("TitleText: Add Dragons Title Text", screen);
		Assert.Contains("cost0: ½ 5", screen);
		Assert.Contains("cost0: Special Floor Unlock Level 6", screen);
		Assert.Contains("cost0: Special Floor Unlock Level 12", screen);
		int gems = PlayerData.instance.HardMoney;
		Assert.True(gems >= 5);

		game.Do("tap Menu0(Clone)");
		Assert.Contains("Text: Dragon Hatchery Special Floor Purchase 5", game.Show());
		game.Do("tap Yes", "wait 0.2");
		Assert.Equal(gems - 5, PlayerData.instance.HardMoney);
		Assert.IsType<IncubatorFloor>(FloorAt(5));
		Assert.True(PlayerData.instance.HasBuiltSpecialFloor((int)SpecialFloor.SpecialFloorType.DragonHatchery));
		Assert.False(MenuManager.IsMenuQueued(UIHelper.MenuPrefab.SelectSpecialFloor));
	}

	// Job 7: a floor is upgraded with gems, moved down past its neighbour, and the order stays
	// after the game is saved and started again.
	[Fact]
	public void UpgradeAndMoveAFloorAndTheOrderStaysAfterARestart()
	{
		GameRun game = GameRun.Playing();
		BuildFloor(game, "Menu0");
		BuildFloor(game, "Menu5");
		string product = FloorAt(2).GetFloorName;
		string home = FloorAt(3).GetFloorName;
		PlayerData.instance.AddHardMoney(10, PlayerData.HardMoneySource.Unspecified);

		game.Do("touch Product(Clone)");
		Assert.Contains("Upgrade: PM Upgrade 1", game.Show());
		game.Do("tap Upgrade");
		Assert.Contains("Text: Upgrade Floor " + product + " 2 75 2", game.Show());
		game.Do("tap Yes");
		Assert.Equal(1, FloorAt(2).FloorUpgradeLevel);
		Assert.Equal(8, PlayerData.instance.HardMoney);
		game.Do("tap OK");
		Assert.Contains("Upgrade: PM Upgrade 2", game.Show());

		game.Do("tap MoveFloor");
		Assert.Contains("Text: Move Floor Popup " + product + " 2", game.Show());
		game.Do("tap Yes");
		Assert.Equal(UIHelper.MenuPrefab.MoveFloor, MenuManager.GetActiveMenuType());
		Assert.Equal(6, PlayerData.instance.HardMoney);
		game.Do("tap ElevatorUp");
		Assert.Equal(product, FloorAt(2).GetFloorName);
		game.Do("tap ElevatorDown", "tap ElevatorDown");
		Assert.Equal(home, FloorAt(2).GetFloorName);
		Assert.Equal(product, FloorAt(3).GetFloorName);
		game.Do("tap Confirm", "tap Yes");
		Assert.False(MenuManager.IsMenuActive());
		game.Do("quit");

		GameRun next = new GameRun(game.mDataFolder, false);
		string screen = next.Show();
		Assert.Contains("floor 2: " + home + " [ResidentialFloor]", screen);
		Assert.Contains("floor 3: " + product + " [ProductFloor]", screen);
		Assert.Equal(1, FloorAt(3).FloorUpgradeLevel);
	}

	// Moving is refused in a tower of one own floor, and an upgrade without the gems shows the
	// store message; neither takes gems or changes the floor.
	[Fact]
	public void MoveNeedsTwoOwnFloorsAndUpgradeNeedsTheGems()
	{
		GameRun game = GameRun.Playing();
		BuildFloor(game, "Menu0");
		string product = FloorAt(2).GetFloorName;
		game.Do("touch Product(Clone)", "tap MoveFloor");
		Assert.Contains("Text: Not Enough Floors Built " + product, game.Show());
		game.Do("tap OK", "tap Upgrade");
		Assert.Contains("Text: Not Enough Gems To Purchase", game.Show());
		game.Do("tap OK");
		Assert.Equal(0, FloorAt(2).FloorUpgradeLevel);
		Assert.Equal(0, PlayerData.instance.HardMoney);
		Assert.False(MenuManager.IsMenuQueued(UIHelper.MenuPrefab.MoveFloor));
	}

	// Job 19: the courtyard lets a knocking visitor in, the dungeon greets its first build with a
	// popup, and the dungeon, the gnome punting floor and the lobby open nothing when touched.
	[Fact]
	public void SpecialFloorsAnswerATouchAsTheirClassesDo()
	{
		GameRun game = GameRun.Playing();
		BuildFloor(game, "Menu5");
		game.Do("wait 1.5");
		CourtYardFloor courtYard = FloorManager.instance.GetCourtYardFloor;
		Assert.Equal(CourtYardFloor.DeliveryState.DoorKnocking, courtYard.GetDeliveryState());
		game.Do("touch CourtYard(Clone)");
		Assert.True(courtYard.IsElevatorActive);
		Assert.Contains("[ElevatorControls(Clone)]", game.Show());

		Floor dungeon = FloorManager.instance.CreateFloor(Floor.FloorType.Special, (int)SpecialFloor.SpecialFloorType.LuxurySuite);
		Floor gnomes = FloorManager.instance.CreateFloor(Floor.FloorType.Special, (int)SpecialFloor.SpecialFloorType.GnomePunter);
		Assert.IsType<DungeonFloor>(dungeon);
		Assert.IsType<GnomePuntingFloor>(gnomes);
		game.Do("wait 0.2");
		Assert.Contains("Text: Luxury Suite Built Popup", game.Show());
		game.Do("tap OK", "wait 0.2");
		Assert.False(MenuManager.IsMenuActive());

		game.Do("touch LuxurySuite(Clone)", "touch GnomePunter(Clone)", "touch Lobby(Clone)");
		Assert.False(MenuManager.IsMenuActive());
		Assert.Contains("floor 4: ", game.Show());
	}
}
