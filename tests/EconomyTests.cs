using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

// Jobs 14-18 and 20: collectibles, bank, store, bundle packs and sales, merchant, event notifications,
// taxes and stats, fireworks.
public class EconomyTests : IDisposable
{
	private string mResources;

	// The game's data tables with one sale event moved to run from yesterday until two days from now.
	private static string SaleTables(string saleId)
	{
		string text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "DataBundle", "DataTables.txt"));
		DateTime start = DateTime.Now.AddDays(-1);
		DateTime end = DateTime.Now.AddDays(2);
		string dates = string.Format("\"mStartYear\": {0}, \"mStartMonth\": {1}, \"mStartDay\": {2}, \"mStartHour\": {3}, \"mStartMinute\": {4}, "
			+ "\"mEndYear\": {5}, \"mEndMonth\": {6}, \"mEndDay\": {7}, \"mEndHour\": {8}, \"mEndMinute\": {9}",
			start.Year, start.Month, start.Day, start.Hour, start.Minute, end.Year, end.Month, end.Day, end.Hour, end.Minute);
		Regex line = new Regex("(\"" + saleId + "\": \\{)\"mStart[^}]*\\}");
		Assert.Matches(line, text);
		return StoreProducts(line.Replace(text, "${1}" + dates + "}", 1));
	}

	// The packs sell as the store products that ZenmetorIap lists after its six gem products, in
	// the packs' order.
	private static string StoreProducts(string text)
	{
		ZenmetorIap iap = new GameObject("ProductList").AddComponent<ZenmetorIap>();
		string[] ids = (string[])typeof(ZenmetorIap).GetField("s_productIds", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(iap);
		UnityEngine.Object.DestroyImmediate(iap.gameObject);
		int pack = 6;
		return new Regex("\"mIAP\": \"\"").Replace(text, m => "\"mIAP\": \"" + ids[pack++] + "\"");
	}

	// Loads changed tables into the running game: a sale that is on from now.
	private static void SaleOn(string saleId)
	{
		Assert.True(DataBundleRuntime.Load(SaleTables(saleId)));
	}

	// A new game started while the data tables say the sale is on.
	private GameRun PlayingDuringSale(string saleId)
	{
		string resources = mResources = Path.Combine(Path.GetTempPath(), "game-res-" + Guid.NewGuid().ToString("N"));
		string source = Path.Combine(AppContext.BaseDirectory, "Resources");
		foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
		{
			string copy = Path.Combine(resources, Path.GetRelativePath(source, file));
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(file, copy);
		}
		File.WriteAllText(Path.Combine(resources, "DataBundle", "DataTables.txt"), SaleTables(saleId));
		Engine.ResourcesFolder = resources;
		return GameRun.Playing();
	}

	public void Dispose()
	{
		Engine.ResourcesFolder = null;
		if (mResources != null)
		{
			Directory.Delete(mResources, true);
		}
	}

	// Job 15: the bank shows its exchanges; one is bought for gems at the shown price.
	[Fact]
	public void BankExchangesGemsForCoinsAtTheShownPrice()
	{
		GameRun game = GameRun.Playing();
		PlayerData.instance.AddHardMoney(30, PlayerData.HardMoneySource.Unspecified);
		game.Do("key menu", "tap Bank");
		string screen = game.Show();
		Assert.Contains("coinText1: Get Coin1,500", screen);
		Assert.Contains("price1: 5", screen);
		Assert.DoesNotContain("starburst", screen);

		game.Do("tap sell1");
		Assert.Contains("Text: Exchange Gems 5 1500", game.Show());
		game.Do("tap Yes");
		Assert.Equal(7500 + 1500, PlayerData.instance.SoftMoney);
		Assert.Equal(25, PlayerData.instance.HardMoney);
		Assert.Contains("Coin: 9,000", game.Show());
	}

	// Job 15: an exchange dearer than the gems held shows the game's message and changes nothing.
	[Fact]
	public void BankWithoutEnoughGemsShowsTheMessage()
	{
		GameRun game = GameRun.Playing();
		PlayerData.instance.AddHardMoney(4, PlayerData.HardMoneySource.Unspecified);
		game.Do("key menu", "tap Bank", "tap sell1");
		string screen = game.Show();
		Assert.Contains("Not Enough Gems To Purchase", screen);
		Assert.Equal(7500, PlayerData.instance.SoftMoney);
		Assert.Equal(4, PlayerData.instance.HardMoney);
	}

	// Job 15/17: while the gold sale is on, the bank gives the sale's coins and shows its starburst and timer.
	[Fact]
	public void BankDuringTheGoldSaleGivesTheSaleAmount()
	{
		GameRun game = GameRun.Playing();
		SaleOn("GoldSale");
		PlayerData.instance.AddHardMoney(1, PlayerData.HardMoneySource.Unspecified);
		game.Do("key menu", "tap Bank");
		string screen = game.Show();
		Assert.Contains("coinText0: Get Coin500", screen);
		Assert.Contains("starburst0: Double Value", screen);
		Assert.Contains("TimerText: Days Left", screen);

		game.Do("tap sell0", "tap Yes");
		Assert.Equal(7500 + 500, PlayerData.instance.SoftMoney);
		Assert.Equal(0, PlayerData.instance.HardMoney);
	}

	// Job 16: the store lists gem products with their prices; a purchase the store approves (only a
	// test can approve one) adds that product's gems; without approval the billing stand-in's charge
	// fails: the game's cancellation message, no gems added.
	[Fact]
	public void StorePurchaseApprovedAddsTheProductsGemsAndAnUnpaidOneNone()
	{
		GameRun game = GameRun.Playing();
		game.Do("key menu", "tap Gems");
		string screen = game.Show();
		Assert.Contains("qty0: 8  (IAP Product 1 Name)", screen);
		Assert.Contains("price0: 1.99", screen);
		Assert.Contains("price0: 99.99", screen);

		AInAppPurchase.TestApproveNextPurchase();
		game.Do("tap sell0(Clone) 2");
		Assert.Equal(20, PlayerData.instance.HardMoney);
		Assert.Contains("Confirm IAP", game.Show());

		// The approval was for one purchase only.
		game.Do("tap OK", "tap sell0(Clone) 2");
		screen = game.Show();
		Assert.Contains("Text: IAP Transaction Cancelled", screen);
		Assert.DoesNotContain("IAP Server Connecting", screen);
		Assert.Equal(20, PlayerData.instance.HardMoney);
	}

	// Job 17: bundle packs are offered (a banner, then the list) while their sale is on, with the
	// sale's amounts and a timer that counts down; buying one ends unpaid, a paid one gives its
	// coins, gems and pet, and is then no longer offered.
	[Fact]
	public void BundlePacksOnSaleAreListedAndAPaidOneGivesItsItems()
	{
		GameRun game = PlayingDuringSale("BundleSale");
		// Ten seconds in, a banner offers the first pack.
		game.Run(10.5f);
		string screen = game.Show();
		Assert.Contains("ButtonText: Bundle Pack Item Button Text", screen);
		Assert.Contains("title0: Bundle Pack Beginner Title - 4.99", screen);
		game.Do("tap GemButton");
		screen = game.Show();
		Assert.Contains("title0: Bundle Pack Beginner Title - 4.99", screen);
		Assert.Contains("title0: Bundle Pack Princess Title - 9.99", screen);
		Assert.Contains("numcoinstext0: 20000", screen);
		Assert.Contains("numgemstext0: 40", screen);
		Assert.Contains("starburstText0: Double Value", screen);
		Assert.Contains("TimerText: Days Left 2", screen);
		string timer = Regex.Match(screen, "timer0: (4[78]:..:..)").Groups[1].Value;
		Assert.NotEqual("", timer);
		game.Do("wait 1.5");
		Assert.DoesNotContain("timer0: " + timer, game.Show());

		game.Do("tap DealPack1");
		Assert.Contains("IAP Transaction Cancelled", game.Show());
		Assert.Equal(7500, PlayerData.instance.SoftMoney);
		Assert.Equal(0, PlayerData.instance.HardMoney);

		CitizenManager.instance.UpdatePetCount();
		int pets = CitizenManager.instance.GetNumPets();
		AInAppPurchase.TestApproveNextPurchase();
		game.Do("tap OK", "tap DealPack1");
		Assert.Equal(7500 + 20000, PlayerData.instance.SoftMoney);
		Assert.Equal(40, PlayerData.instance.HardMoney);
		Assert.Contains("Confirm IAP Bundle Pack Beginner Title", game.Show());
		game.Do("tap OK");
		Assert.Contains("Text: Pet Description Intro", game.Show());
		Assert.Equal(pets + 1, CitizenManager.instance.GetNumPets());

		game.Do("tap OK", "key menu", "tap Gifts");
		screen = game.Show();
		Assert.DoesNotContain("Bundle Pack Beginner Title", screen);
		Assert.Contains("Bundle Pack Princess Title", screen);
	}

	// Jobs 17 and 23: leaving while a pack is on offer schedules its reminder, six hours before the
	// offer ends.
	[Fact]
	public void APackOnOfferSchedulesItsReminderOnLeaving()
	{
		GameRun game = PlayingDuringSale("BundleSale");
		game.Run(10.5f);
		Assert.Contains("title0: Bundle Pack Beginner Title - 4.99", game.Show());
		game.Do("quit");
		ANotificationManager.Notification reminder = ANotificationManager.Notifications.Find(n => n.Text == "Bundle Pack Expiration Far Bundle Pack Beginner Title");
		Assert.NotNull(reminder);
		Assert.InRange((reminder.FireTime - DateTime.UtcNow).TotalHours, 41.9, 42);
	}

	// Job 17: without a sale the packs of a new game wait their days before they are offered.
	[Fact]
	public void NoBundlePackIsOfferedInANewGameWithoutASale()
	{
		GameRun game = GameRun.Playing();
		game.Do("key menu", "tap Gifts");
		Assert.Contains("Text: SM Bundle Pack Menu None", game.Show());
	}

	// Job 17: a sale that is on when the game starts brings up its event notification, whose button
	// opens the bank at the sale's amounts.
	[Fact]
	public void AGoldSaleShowsItsNotificationWhichOpensTheBank()
	{
		GameRun game = PlayingDuringSale("GoldSale");
		string screen = game.Show();
		Assert.Contains("TitleText: Gold Sale Title", screen);
		Assert.Contains("ButtonText: Gold Sale Button Text", screen);
		Assert.DoesNotContain("Gem Sale Title", screen);

		game.Do("tap GeneralButton");
		Assert.Contains("coinText0: Get Coin500", game.Show());
	}

	// A merchant knocks at the courtyard door (the door knocker forced as the cheat menu does it,
	// with a resident floor so that visitors come) and is let in.
	private static void MerchantAtTheDoor(GameRun game)
	{
		FloorManager.instance.CreateFloor(Floor.FloorType.Residential, 0);
		CourtYardFloor courtYard = FloorManager.instance.GetCourtYardFloor;
		courtYard.SetForcedNextDoorKnocker(CitizenManager.CitizenType.VIP, (int)CitizenManager.VIPType.Merchant, VIP.VIPAbility.SellCollectible);
		courtYard.SetNextKnockerTimes(0.1f, 0.2f);
		game.Do("wait 0.5", "touch CourtYard(Clone)");
		// The merchant walks in from the door.
		game.Run(8);
	}

	// Jobs 14 and 17: the merchant sells a collectible for gems; it is revealed and earned, and
	// "go there" opens the collection.
	[Fact]
	public void TheMerchantSellsACollectibleForGems()
	{
		GameRun game = GameRun.Playing();
		PlayerData.instance.AddHardMoney(20, PlayerData.HardMoneySource.Unspecified);
		MerchantAtTheDoor(game);
		Assert.Contains("Text: Merchant Enter Dialog 5", game.Show());

		game.Do("tap OK");
		Assert.Equal(15, PlayerData.instance.HardMoney);
		// The merchant's nod, then the collectibles spin, slow down and one slams into its tray.
		game.Run(9);
		string screen = game.Show();
		Assert.Matches("TrayHeading: Task Collectible Incomplete Collection ", screen);
		Assert.Equal(1f / 50f, CollectibleManager.instance.GetPercentComplete());

		game.Do("tap GoThere");
		Assert.Contains("SetName: Collection Smuggler", game.Show());
	}

	// Job 17: the merchant's offer refused, or unaffordable, takes no gems and gives nothing.
	[Fact]
	public void TheMerchantsOfferRefusedOrUnaffordableGivesNothing()
	{
		GameRun game = GameRun.Playing();
		PlayerData.instance.AddHardMoney(4, PlayerData.HardMoneySource.Unspecified);
		MerchantAtTheDoor(game);
		game.Do("tap OK");
		Assert.Contains("Text: Not Enough Gems To Purchase", game.Show());
		Assert.Equal(4, PlayerData.instance.HardMoney);

		game.Do("tap OK");
		Assert.Contains("Text: Merchant Enter Dialog 5", game.Show());
		game.Do("tap No");
		game.Run(9);
		Assert.DoesNotContain("TrayHeading", game.Show());
		Assert.Equal(4, PlayerData.instance.HardMoney);
		Assert.Equal(0f, CollectibleManager.instance.GetPercentComplete());
	}

	// Job 14: the collection menu lists every set in its display order with its reward and the
	// duplicates found; a set completed the first time builds its power floor, and later completions
	// pay the set's reward.
	[Fact]
	public void ACompletedSetGivesItsReward()
	{
		GameRun game = GameRun.Playing();
		CollectibleManager collectibles = CollectibleManager.instance;
		for (int i = 0; i < 4; i++)
		{
			Assert.False(collectibles.MarkCollectibleEarned(0, i));
		}
		collectibles.MarkCollectibleEarned(0, 0);
		game.Do("key menu", "tap Collectibles");
		string screen = game.Show();
		Assert.Equal(10, Regex.Matches(screen, "SetName: ").Count);
		Assert.StartsWith("SetName: Collection Smuggler", Regex.Match(screen, "SetName: .*").Value);
		Assert.Contains("RewardText: Reward Smugglers", screen);
		Assert.Contains("Count0: 2", screen);
		Assert.Equal(4f / 50f, collectibles.GetPercentComplete());

		game.Do("tap Exit", "tap Exit");
		Assert.True(collectibles.MarkCollectibleEarned(0, 4));
		game.Do("wait 0.5");
		Assert.Contains("Text: Collectible First Completion Collection Smuggler 0", game.Show());
		Assert.Contains("floor 2: Smuggler [ProductFloor]", game.Show());
		Assert.Equal(5f / 50f, collectibles.GetPercentComplete());
		game.Do("tap OK");
		Assert.Contains("Text: Construction Completed Powerhouse Smuggler", game.Show());
		game.Do("tap OK");

		CollectibleSet set = collectibles.mCollectibleSets[0];
		Assert.NotEqual(CollectibleSet.RewardType.Default, set.GetRewardType);
		int reward = set.ModifiedRewardAmount;
		Assert.True(reward > 0);
		bool coins = set.GetRewardType == CollectibleSet.RewardType.Coins;
		game.Do("key menu", "tap Collectibles");
		Assert.Contains("RewardText: Reward " + (coins ? "Gold " : "Gems ") + reward, game.Show());
		game.Do("tap Exit", "tap Exit");

		// The duplicate of the first one stayed; four more complete the set again.
		for (int i = 1; i < 5; i++)
		{
			collectibles.MarkCollectibleEarned(0, i);
		}
		game.Do("wait 0.5");
		Assert.Contains("Text: Collectible Completion " + (coins ? "Coin" : "Gem") + " Collection Smuggler " + reward, game.Show());
		int softMoney = PlayerData.instance.SoftMoney;
		int hardMoney = PlayerData.instance.HardMoney;
		game.Do("tap OK");
		Assert.Equal(softMoney + (coins ? reward : 0), PlayerData.instance.SoftMoney);
		Assert.Equal(hardMoney + (coins ? 0 : reward), PlayerData.instance.HardMoney);
		// The next completion pays the other currency.
		Assert.Equal(coins ? CollectibleSet.RewardType.Gems : CollectibleSet.RewardType.Coins, set.GetRewardType);
	}

	// Job 14: a rare draw is one of the rare pieces (the last two of a set) still missing.
	[Fact]
	public void ARareCollectibleIsAMissingRarePiece()
	{
		GameRun game = GameRun.Playing();
		CollectibleManager collectibles = CollectibleManager.instance;
		for (int set = 0; set < 10; set++)
		{
			collectibles.mCollectibleSets[set].mCollectedCount[3] = 1;
			collectibles.mCollectibleSets[set].mCollectedCount[4] = set == 7 ? 0 : 1;
		}
		for (int i = 0; i < 5; i++)
		{
			Assert.Equal(7 * 5 + 4, collectibles.RandomCollectible(CollectibleManager.RandomType.Rare));
		}
	}

	// Job 18: the tribute rolls up the residents and pays each of them the level's coins.
	[Fact]
	public void TributeIsPaidForEachResident()
	{
		GameRun game = GameRun.Playing();
		FloorManager.instance.CreateFloor(Floor.FloorType.Residential, 0);
		FloorManager.instance.Debug_PopulateFloors();
		game.Do("wait 0.5");
		int residents = Hud.instance.GetResidentCount();
		Assert.True(residents > 0);

		new TaxesMenu(2);
		game.Do("wait 0.5");
		string screen = game.Show();
		Assert.Contains("ptitle: Tribute Received", screen);
		Assert.Contains("amount0: 100", screen);
		Assert.Contains("amount4: 5", screen);
		game.Run(3);
		screen = game.Show();
		Assert.Contains("numCoins: " + (residents * 100 * 3), screen);
		Assert.Contains("numCitizens: Tribute Num Citizens " + residents, screen);
		Assert.Equal(7500 + residents * 300, PlayerData.instance.SoftMoney);

		game.Do("tap Exit");
		Assert.DoesNotContain("Tribute Received", game.Show());
		Assert.Equal(7500 + residents * 300, PlayerData.instance.SoftMoney);
	}

	// Job 18: on the fifth day the tribute is gems, paid in full even when the count is skipped.
	[Fact]
	public void TributeOfTheFifthDayIsGems()
	{
		GameRun game = GameRun.Playing();
		new TaxesMenu(4);
		game.Do("wait 0.1", "tap Exit");
		Assert.Contains("bottomamount: 5", game.Show());
		Assert.Equal(5, PlayerData.instance.HardMoney);
		Assert.Equal(7500, PlayerData.instance.SoftMoney);
	}

	// Job 18: the stats show the tower's floors by type, and the castle and princess are renamed
	// with the keyboard (names cut to ten letters).
	[Fact]
	public void StatsShowTheTowerAndRenameCastleAndPrincess()
	{
		GameRun game = GameRun.Playing();
		FloorManager.instance.CreateFloor(Floor.FloorType.Residential, 0);
		game.Do("key menu", "tap Stats");
		string screen = game.Show();
		Assert.Contains("text5: Dwelling Abbr", screen);
		Assert.Contains("num5: 1", screen);
		Assert.Contains("num0: 0", screen);

		game.Do("tap RenameCastle", "type Blackrock", "tap RenamePrincess", "type Rosalindabella");
		screen = game.Show();
		Assert.Contains("CastleName: Blackrock", screen);
		Assert.Contains("PrincessName: Rosalindab", screen);
		Assert.Equal("Blackrock", PlayerData.instance.CastleName);
		Assert.Equal("Rosalindab", PlayerData.instance.PrincessName);
	}

	// Job 20: a firecracker turns up on a floor of the tower within six minutes; touched, it goes
	// off in fireworks that give a tip (or a gem) and then clears away.
	[Fact]
	public void AFirecrackerTouchedGoesOffAndGivesATip()
	{
		GameRun game = GameRun.Playing();
		FloorManager.instance.CreateFloor(Floor.FloorType.Residential, 0);
		game.Run(6 * 60 + 1);
		Assert.Single(Engine.AllGameObjects(), g => g.name == "Firecracker(Clone)");
		int softMoney = PlayerData.instance.SoftMoney;
		int hardMoney = PlayerData.instance.HardMoney;

		game.Do("touch Firecracker(Clone)");
		Assert.True(PlayerData.instance.SoftMoney > softMoney || PlayerData.instance.HardMoney == hardMoney + 1);
		game.Run(3.5f);
		Assert.DoesNotContain(Engine.AllGameObjects(), g => g.name == "Firecracker(Clone)");
	}

	// Jobs 14 and 17: while the collectible sale is on, the collection offers its pack; a paid one
	// reveals its collectibles one by one (five different ones and ten more on sale).
	[Fact]
	public void ACollectiblePackGivesItsCollectibles()
	{
		GameRun game = PlayingDuringSale("CollectibleSale");
		game.Do("key menu", "tap Collectibles");
		string screen = game.Show();
		Assert.Contains("title0: Bundle Pack Collectors Item Title - 2.99", screen);
		Assert.Contains("numcollectext0: 15 MM Collectibles", screen);

		AInAppPurchase.TestApproveNextPurchase();
		game.Do("tap DealPack1", "tap OK");
		for (int i = 0; i < 15; i++)
		{
			game.Run(8);
			Assert.Contains("PrincessName: Bundle Pack Collectors Item Title", game.Show());
			game.Do("tap Yes");
		}
		int found = 0;
		foreach (CollectibleSet set in CollectibleManager.instance.mCollectibleSets)
		{
			found += set.mNumCompleted * 5;
			foreach (int count in set.mCollectedCount)
			{
				found += count;
			}
		}
		Assert.Equal(15, found);
	}
}
