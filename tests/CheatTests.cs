// Job 30: the debug console and the cheat menus. In this build MainMenu destroys its Cheat button and
// its Cheat case opens nothing, and DebugConsole is only a log helper that nothing calls, so no player
// can reach the cheats; the tests open CheatMenu as the game's own class builds it and then use the
// player's taps on it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class CheatTests
{
	// Opens the cheat menu on the page of that cheat; returns the button that shows it.
	private static string OpenCheatMenu(GameRun game, int cheat)
	{
		new CheatMenu();
		game.Do("wait 0.1");
		for (int page = 0; page < cheat / 5; page++)
		{
			game.Do("tap Next");
		}
		return "Menu" + (cheat % 5);
	}

	private static void Cheat(GameRun game, int cheat)
	{
		game.Do("tap " + OpenCheatMenu(game, cheat));
	}

	// Job 30: the main menu offers no Cheat button; the cheat menu gives and takes the currencies
	// and closes with Exit.
	[Fact]
	public void CurrencyCheatsGiveAndTakeCoinsAndGems()
	{
		GameRun game = GameRun.Playing();
		List<string> lines = game.Do("key menu").Lines();
		Assert.Contains("[MainMenu(Clone)]", lines);
		Assert.DoesNotContain(lines, l => l.StartsWith("Cheat:"));
		game.Do("key back");

		new CheatMenu();
		lines = game.Do("wait 0.1").Lines();
		Assert.Contains("Menu0: Give Soft Currency [UIButton]", lines);
		Assert.Contains("Menu3: Remove All Currency [UIButton]", lines);

		lines = game.Do("tap Menu0", "tap Menu1", "tap Menu2").Lines();
		Assert.Contains("Coin: 33,500 [UIButton]", lines);
		Assert.Contains("Gem: 25 [UIButton]", lines);

		lines = game.Do("tap Menu3").Lines();
		Assert.Contains("Coin: 0 [UIButton]", lines);
		Assert.Contains("Gem: 0 [UIButton]", lines);

		Assert.DoesNotContain("[CheatMenu(Clone)]", game.Do("tap Exit").Lines());
	}

	// Five cheats a page: Prev stops on the first page, Next on the last, whose empty slots are
	// hidden and shown again on the way back.
	[Fact]
	public void CheatPagesStopAtBothEnds()
	{
		GameRun game = GameRun.Playing();
		new CheatMenu();
		List<string> lines = game.Do("wait 0.1", "tap Prev").Lines();
		Assert.Contains("Menu0: Give Soft Currency [UIButton]", lines);

		lines = game.Do("tap Next", "tap Next", "tap Next", "tap Next", "tap Next", "tap Next").Lines();
		Assert.Contains("Menu0: IAP Google Cancelled [UIButton]", lines);
		Assert.Contains("Menu1: IAP Google Failed [UIButton]", lines);
		Assert.DoesNotContain(lines, l => l.StartsWith("Menu2:") || l.StartsWith("Menu4:"));

		lines = game.Do("tap Prev").Lines();
		Assert.Contains("Menu0: Give Characters Thought [UIButton]", lines);
		Assert.Contains("Menu4: IAP Purchase Successful [UIButton]", lines);
	}

	// Build Floors: the type and the floor of that type cycle and wrap, types past Residential are
	// the special floors, a built floor is marked, and Build makes the chosen floor.
	[Fact]
	public void BuildFloorCheatBuildsTheChosenFloor()
	{
		GameRun game = GameRun.Playing();
		Cheat(game, 11);
		List<string> lines = game.Lines();
		Assert.Contains("Menu0: Floor Type 0 [UIButton]", lines);
		Assert.Contains("Menu1: Brewery 0/12 [UIButton]", lines);

		lines = game.Do("tap Menu1", "tap Menu2").Lines();
		Assert.Contains("floor 2: Potion [ProductFloor]", lines);

		for (int i = 0; i < 12; i++)
		{
			game.Do("tap Menu1");
		}
		Assert.Contains("Menu1: Brewery 0/12 [UIButton]", game.Lines());
		Assert.Contains("Menu1: Potion 1/12 [X] [UIButton]", game.Do("tap Menu1").Lines());

		for (int i = 0; i < 6; i++)
		{
			game.Do("tap Menu0");
		}
		lines = game.Lines();
		Assert.Contains("Menu0: " + GameText.GetString(GameText.ID.BuildSpecialFloorTitle) + " [UIButton]", lines);
		Assert.Contains("Menu1: Wheelof Rewards 0/4 [UIButton]", lines);
		lines = game.Do("tap Menu1", "tap Menu1", "tap Menu2").Lines();
		Assert.Contains("floor 3: Gnome Punter [GnomePuntingFloor]", lines);

		Assert.Contains("Menu1: Brewery 0/12 [UIButton]", game.Do("tap Menu0").Lines());
	}

	// Build Mini Dungeon builds a floor of each product type and two homes; Move Residents In
	// fills the homes; Stock All Floors sets every product selling; Build All Floors then builds
	// every floor of those types not built yet, once each.
	[Fact]
	public void MiniDungeonResidentsStockAndAllFloors()
	{
		GameRun game = GameRun.Playing();
		Cheat(game, 9);
		List<Floor> floors = FloorManager.instance.FloorList;
		Assert.Equal(9, floors.Count);
		for (Floor.FloorType type = Floor.FloorType.Food; type <= Floor.FloorType.Creative; type++)
		{
			Assert.Single(floors, f => f.GetFloorType == type);
		}
		Assert.Equal(2, floors.OfType<ResidentialFloor>().Count());

		// Each resident placed in a dream job brings a popup over the menu.
		game.Do("tap Prev", "tap Menu4");
		for (int i = 0; i < 10 && game.mHost.Controls("OK").Count > 0; i++)
		{
			game.Do("tap OK");
		}
		Assert.All(FloorManager.instance.FloorList.OfType<ResidentialFloor>(), f => Assert.Equal(5, f.NumCitizens()));
		Assert.Contains("CitizenCount: 10 [UIButton]", game.Lines());

		game.Do("tap Next", "tap Menu1");
		Assert.All(FloorManager.instance.GetProductFloors(), f => Assert.True(((ProductFloor)f).ProductManager.IsAnyProductSelling()));

		game.Do("tap Next", "tap Menu0", "wait 1");
		floors = FloorManager.instance.FloorList;
		int expected = 0;
		for (int type = 0; type < 6; type++)
		{
			expected += FloorData.instance.NumFloorsOfType((Floor.FloorType)type);
			for (int i = 0; i < FloorData.instance.NumFloorsOfType((Floor.FloorType)type); i++)
			{
				Assert.True(FloorData.instance.HasFloorBeenBuilt((Floor.FloorType)type, i));
			}
		}
		Assert.Equal(expected + 2, floors.Count);
		Assert.Equal(floors.Count, floors.Select(f => f.GetFloorName).Distinct().Count());
		Assert.Contains("FloorCount: " + (expected + 1) + " [UIButton]", game.Lines());
		Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(BuildAllFloorsCheat)));
	}

	// Task Cheats: the chosen collectible set and piece are the bonus of the next task done in
	// time, once; the time between tasks switches between short and the default.
	[Fact]
	public void TaskRewardCheatChoosesTheNextTaskCollectible()
	{
		GameRun game = GameRun.Playing();
		Cheat(game, 7);
		List<string> lines = game.Lines();
		Assert.Contains("Menu0: None [UIButton]", lines);
		Assert.Contains("Menu1: Piece: 0 [UIButton]", lines);
		Assert.Contains("Menu2: Time - default [UIButton]", lines);

		lines = game.Do("tap Menu0", "tap Menu0", "tap Menu1", "tap Menu1", "tap Menu1", "tap Menu2").Lines();
		Assert.Contains("Menu0: " + (CollectibleManager.CollectibleType.SmugglerDen + 1) + " [UIButton]", lines);
		Assert.Contains("Menu1: Piece: 3 [UIButton]", lines);
		Assert.Contains("Menu2: Time - short [UIButton]", lines);
		Assert.Equal(0.2f, Princess.instance.TaskDelayPlayTimeMinutes);
		Assert.Contains("Menu2: Time - default [UIButton]", game.Do("tap Menu2").Lines());
		Assert.Equal(10f, Princess.instance.TaskDelayPlayTimeMinutes);
		game.Do("tap Exit", "tap Exit");

		try
		{
			// A task on a stocked shop, delivered at once: its results give the bonus. The
			// collectibles live for the whole process, as on the device.
			CollectibleManager.instance.InitDynamicData(true);
			ProductFloor shop = (ProductFloor)FloorManager.instance.CreateFloor(Floor.FloorType.Food, 0);
			shop.Debug_StockProducts();
			PrincessTask task = new PrincessTask();
			task.UpdateTask();
			game.Do("tap No");
			new PrincessTaskMenu(task, true);
			game.Run(8f);
			Assert.Equal(1, CollectibleManager.instance.mCollectibleSets[1].mCollectedCount[3]);
			Assert.Equal(1, CollectibleManager.instance.mCollectibleSets.Sum(set => set.mCollectedCount.Sum()));
			Assert.False(TaskRewardCheatMenu.isCheatActive());
		}
		finally
		{
			TaskRewardCheatMenu.ResetCheat();
			CollectibleManager.instance.InitDynamicData(true);
		}
	}

	// Next Door Knocker: the type wraps through VIP and Worker back to None; the chosen VIP with
	// the chosen ability is the next visitor at the door.
	[Fact]
	public void NextDoorKnockerCheatChoosesTheNextVisitor()
	{
		GameRun game = GameRun.Playing();
		FloorManager.instance.CreateFloor(Floor.FloorType.Residential, 0);
		FloorManager.instance.CreateFloor(Floor.FloorType.Food, 0);
		Cheat(game, 8);
		List<string> lines = game.Do("tap Menu0", "tap Menu0").Lines();
		Assert.Contains("Menu0: Worker [UIButton]", lines);
		Assert.Contains("Menu1: PeasantMale [UIButton]", lines);
		lines = game.Do("tap Menu0").Lines();
		Assert.Contains("Menu0: None [UIButton]", lines);
		Assert.Contains("Menu1: None [UIButton]", lines);

		lines = game.Do("tap Menu0", "tap Menu1", "tap Menu1", "tap Menu1", "tap Menu2", "tap Menu2").Lines();
		Assert.Contains("Menu0: VIP [UIButton]", lines);
		Assert.Contains("Menu1: Wizard [UIButton]", lines);
		Assert.Contains("Menu2: ElfWorkerBonus [UIButton]", lines);
		game.Do("tap Menu3", "tap Exit", "tap Exit");
		game.Run(2f);
		game.Do("touch CourtYard(Clone)");

		CitizenController visitor = FloorManager.instance.GetCourtYardFloor.DeliveryCharOnDeck;
		Assert.NotNull(visitor);
		Assert.Equal(CitizenManager.VIPType.Wizard, visitor.Citizen.vip.VIPType);
		Assert.Equal(VIP.VIPAbility.ElfWorkerBonus, visitor.Citizen.vip.Ability);
	}

	// Launch a Tribute: the day wraps after day 5; launching closes the cheat menus and opens the
	// tribute of that day, whose fifth day pays gems.
	[Fact]
	public void TributeCheatLaunchesTheChosenDay()
	{
		GameRun game = GameRun.Playing();
		Cheat(game, 19);
		Assert.Contains("Menu0: day 1 [UIButton]", game.Lines());
		Assert.Contains("Menu0: day 1 [UIButton]", game.Do("tap Menu0", "tap Menu0", "tap Menu0", "tap Menu0", "tap Menu0").Lines());
		Assert.Contains("Menu0: day 5 [UIButton]", game.Do("tap Menu0", "tap Menu0", "tap Menu0", "tap Menu0").Lines());

		game.Do("tap Menu1");
		game.Run(3f);
		List<string> lines = game.Lines();
		Assert.Contains("[TaxesMenu(Clone)]", lines);
		Assert.DoesNotContain("[CheatMenu(Clone)]", lines);
		Assert.DoesNotContain("[BuildFloorCheatMenu(Clone)]", lines);
		Assert.Contains("Gem: 5 [UIButton]", lines);
	}

	// Open Feint: five cheats fill the one page, so Next stays; Dungeon Compare and Dashboard close
	// the menu, the one to open the friend's dungeon, the other for the service's dashboard.
	[Fact]
	public void OpenFeintCheatsOpenTheCompareAndTheDashboard()
	{
		GameRun game = GameRun.Playing();
		Cheat(game, 17);
		List<string> lines = game.Do("tap Next").Lines();
		Assert.Contains("Menu0: Dashboard [UIButton]", lines);
		Assert.Contains("Menu4: Leaderboard [UIButton]", lines);

		lines = game.Do("tap Menu4", "tap Menu3", "wait 1").Lines();
		Assert.Contains("[FriendDungeonCompare(Clone)]", lines);
		Assert.DoesNotContain("Menu0: Dashboard [UIButton]", lines);

		// Back on the cheat menu: Open Feint again, then its Dashboard.
		game.Do("key back", "tap Menu2", "tap Menu0");
		Assert.DoesNotContain("Menu0: Dashboard [UIButton]", game.Lines());
		Assert.Contains("Menu0: Reset Game [UIButton]", game.Lines());
	}

	// Toggle Mem Display turns the memory line of the HUD on and off again.
	[Fact]
	public void MemDisplayCheatTogglesTheHudLine()
	{
		GameRun game = GameRun.Playing();
		try
		{
			string button = OpenCheatMenu(game, 5);
			Assert.DoesNotContain(game.Lines(), l => l.StartsWith("debugHeap:"));
			Assert.Contains(game.Do("tap " + button).Lines(), l => l.StartsWith("debugHeap:"));
			Assert.DoesNotContain(game.Do("tap " + button).Lines(), l => l.StartsWith("debugHeap:"));
		}
		finally
		{
			global::Cheat.mFlags[0] = 0;
		}
	}

	// The spawn cheats bring a polka dragon, two flywackets and the USA flywacket to the courtyard.
	[Fact]
	public void SpawnCheatsBringPetsToTheCourtyard()
	{
		GameRun game = GameRun.Playing();
		Cheat(game, 12);
		game.Do("tap Menu3", "tap Menu4");
		Assert.Equal(4, CitizenManager.instance.GetNumPets());
		Assert.Equal(1, CitizenManager.instance.GetNumCitizensOfType(CitizenManager.PetType.Dragon));
		Assert.Equal(3, CitizenManager.instance.GetNumCitizensOfType(CitizenManager.PetType.Flywacket));
	}

	// Get Collectibles gives twenty of the first four pieces of each set, so no set is complete;
	// Activate BundlePacks offers the packs.
	[Fact]
	public void CollectiblesAndBundlePackCheats()
	{
		GameRun game = GameRun.Playing();
		Assert.False(BundlePackManager.instance.BundlePacksAvailable());
		Cheat(game, 22);
		Assert.True(BundlePackManager.instance.BundlePacksAvailable());

		// The collectibles live for the whole process, as on the device; each piece autosaves,
		// which the test leaves out to stay fast.
		CollectibleManager.instance.InitDynamicData(true);
		SaveManager.DisableSaves = true;
		try
		{
			game.Do("tap Menu3");
			Assert.All(CollectibleManager.instance.mCollectibleSets, set => Assert.Equal(new[] { 20, 20, 20, 20, 0 }, set.mCollectedCount));
			Assert.All(CollectibleManager.instance.mCollectibleSets, set => Assert.Equal(0, set.mNumCompleted));
		}
		finally
		{
			SaveManager.DisableSaves = false;
			CollectibleManager.instance.InitDynamicData(true);
		}
	}

	// The purchase cheats buy the store's test items: the billing stand-in answers unpaid (a server
	// failure), cancelled and unavailable.
	[Fact]
	public void PurchaseCheatsBuyTheStoresTestItems()
	{
		GameRun game = GameRun.Playing();
		OpenCheatMenu(game, 24);
		Assert.Contains("Text: IAP Server Fail", game.Do("tap Menu4").Lines());
		game.Do("tap OK", "tap Next");
		Assert.Contains("Text: IAP Transaction Cancelled", game.Do("tap Menu0").Lines());
		game.Do("tap OK");
		Assert.Contains("Text: IAP Server Fail", game.Do("tap Menu1").Lines());
		game.Do("tap OK", "tap Prev");
		Assert.Equal(0, PlayerData.instance.HardMoney);
	}

	// Reset Game starts over from a new dungeon and money, keeping only what was bought; the next
	// start goes on from there.
	[Fact]
	public void ResetGameStartsOverKeepingPurchases()
	{
		GameRun game = GameRun.Playing();
		OpenCheatMenu(game, 24);
		AInAppPurchase.TestApproveNextPurchase();
		game.Do("tap Menu4", "tap OK", "tap Prev", "tap Prev", "tap Prev");
		int bought = PlayerData.instance.HardMoney;
		game.Do("tap Menu4", "tap Prev", "tap Menu0", "tap Menu2", "tap Next", "tap Next", "tap Next");
		Assert.Equal(bought + 25, PlayerData.instance.HardMoney);
		Assert.Equal(9, FloorManager.instance.FloorList.Count);

		game.Do("tap Menu0");
		Assert.DoesNotContain("[CheatMenu(Clone)]", game.Lines());
		Assert.Equal(new[] { "Lobby", "Court Yard" }, FloorManager.instance.FloorList.Select(f => f.GetFloorName));
		Assert.Equal(7500, PlayerData.instance.SoftMoney);
		Assert.Equal(bought, PlayerData.instance.HardMoney);

		// The next start goes on from the new game, in its first-play tutorial.
		game.Do("quit");
		Assert.Contains("[TapIndicator(Clone)]", (new GameRun(game.mDataFolder, false).Do("wait 0.5")).Lines());
		Assert.Equal(new[] { "Lobby", "Court Yard" }, FloorManager.instance.FloorList.Select(f => f.GetFloorName));
		Assert.Equal(7500, PlayerData.instance.SoftMoney);
		Assert.Equal(bought, PlayerData.instance.HardMoney);
	}
}
