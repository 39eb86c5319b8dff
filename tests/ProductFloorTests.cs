using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class ProductFloorTests
{
	// A residential floor and a food floor (Brewery), built through the game's own FloorManager
	// calls, and, if asked, the residents moved in and given the three jobs as the cheat menu's
	// "Move Residents In" does.
	static ProductFloor BuildFoodFloor(GameRun game, bool staffed)
	{
		FloorManager.instance.CreateFloor(Floor.FloorType.Residential, 0);
		ProductFloor floor = (ProductFloor)FloorManager.instance.CreateFloor(Floor.FloorType.Food, 0);
		if (staffed)
		{
			Populate(game);
		}
		game.Do("wait 0.5");
		return floor;
	}

	// Moves the residents in and gives them the jobs; a resident that lands its dream job says so
	// (and brings gems), and that popup is closed.
	static void Populate(GameRun game)
	{
		FloorManager.instance.Debug_PopulateFloors();
		game.Do("wait 0.5");
		for (int i = 0; i < 3 && game.Show().Contains("Citizen Placed In Dream Job"); i++)
		{
			game.Do("tap OK");
		}
	}

	static int Number(string screen, string pattern)
	{
		Match match = Regex.Match(screen, pattern);
		Assert.True(match.Success, pattern + " in\n" + screen);
		return int.Parse(match.Groups[1].Value);
	}

	static void GiveGems(int gems)
	{
		PlayerData.instance.AddHardMoney(gems, PlayerData.HardMoneySource.Unspecified);
	}

	// The visible HUD notification buttons, by the notification each shows.
	static bool HudShows(HudNotificationManager.NotificationType type)
	{
		return Engine.AllGameObjects()
			.Where(g => g.name == "HudNotifications(Clone)" && g.activeInHierarchy)
			.Select(g => g.GetComponent<UIStateToggleBtn>())
			.Any(b => !b.IsHidden() && b.StateNum == (int)type);
	}

	// The floor's status box (the stocking box that sits by the floor's name).
	static PackedSprite StatusBox(ProductFloor floor)
	{
		Transform box = floor.GetFloorStatusSprites.mSpriteGob.transform.Find("ProductStocking(Clone)");
		Assert.NotNull(box);
		return box.GetComponent<PackedSprite>();
	}

	// Job 6: pick a product and pay its stock cost, hurry the stocking with a gem, put it on sale,
	// sell over time, then hurry the rest of the sale with gems; the earnings go into the coins.
	[Fact]
	public void StockHurryAndSellAProductThroughItsMenus()
	{
		GameRun game = GameRun.Playing();
		ProductFloor floor = BuildFoodFloor(game, true);
		FloorProduct product = floor.ProductManager[0];
		int coins = PlayerData.instance.SoftMoney;

		game.Do("touch Product(Clone)");
		string screen = game.Show();
		Assert.Contains("[ProductMenu(Clone)]", screen);
		Assert.Contains("pdesc0: Brewery 1", screen);
		Assert.Contains("ptime0: 50Minutes Init", screen);
		int cost = Number(screen, @"pcost0: x(\d+)");

		game.Do("tap PButton0");
		Assert.Equal(coins - cost, PlayerData.instance.SoftMoney);
		Assert.Equal(FloorProduct.State.Stocking, product.CurState);
		screen = game.Show();
		Assert.DoesNotContain("[ProductMenu(Clone)]", screen);
		Assert.Contains("Text: 49Minutes Init", screen);

		game.Do("touch Product(Clone)");
		screen = game.Show();
		Assert.Contains("[ProductStockingMenu(Clone)]", screen);
		Assert.Contains("HurryText: Hurry Production Button 1", screen);
		Assert.DoesNotContain("needworkers", screen);

		int gems = PlayerData.instance.HardMoney;
		GiveGems(1);
		game.Do("tap HurryButton", "tap Yes");
		Assert.Equal(gems, PlayerData.instance.HardMoney);
		Assert.Equal(FloorProduct.State.WaitingToSell, product.CurState);
		Assert.Contains("StockButton: Stock", game.Show());

		game.Do("tap StockButton");
		Assert.Equal(FloorProduct.State.Selling, product.CurState);
		Assert.DoesNotContain("[ProductStockingMenu(Clone)]", game.Show());

		// One sale every 30 s / demand, give or take 9 s: product 0 sells for 1 coin each.
		int stocked = product.NumStocked;
		coins = PlayerData.instance.SoftMoney;
		game.Run(50f);
		int sold = stocked - product.NumStocked;
		Assert.InRange(sold, 1, 2);
		Assert.Equal(coins + sold, PlayerData.instance.SoftMoney);

		game.Do("touch Product(Clone)");
		screen = game.Show();
		Assert.Contains("pqty0: " + product.NumStocked, screen);
		int hurryCost = Number(screen, @"pgem0: Hurry Cost (\d+)");
		Assert.Equal(1 + product.NumStocked / 500, hurryCost);
		GiveGems(hurryCost);
		coins = PlayerData.instance.SoftMoney;
		int left = product.NumStocked;
		game.Do("tap PButton0");
		Assert.Contains("Hurry Sale Popup Brewery 1 " + hurryCost, game.Show());
		game.Do("tap Yes");
		Assert.Equal(coins + left, PlayerData.instance.SoftMoney);
		Assert.Equal(gems, PlayerData.instance.HardMoney);
		Assert.Equal(FloorProduct.State.OutOfStock, product.CurState);
	}

	// Without workers the product buttons are moved off the menu (x = 5) and "work stopped" shows;
	// with workers they come back and show their cost.
	[Fact]
	public void AFloorWithoutWorkersCannotStock()
	{
		GameRun game = GameRun.Playing();
		BuildFoodFloor(game, false);

		game.Do("touch Product(Clone)");
		string screen = game.Show();
		Assert.Contains("needworkers: PM Work Stopped", screen);
		Assert.Contains("pnocit0: Hire", screen);
		Assert.DoesNotContain("pcost0:", screen);
		for (int i = 0; i < 3; i++)
		{
			Assert.Equal(5f, GameObject.Find("PButton" + i).transform.localPosition.x);
		}
		game.Do("tap Exit");

		Populate(game);
		game.Do("touch Product(Clone)");
		screen = game.Show();
		Assert.DoesNotContain("needworkers", screen);
		Assert.Contains("pcost2:", screen);
		for (int i = 0; i < 3; i++)
		{
			Assert.Equal(0f, GameObject.Find("PButton" + i).transform.localPosition.x);
		}
	}

	// Too few coins to stock: a popup, nothing paid, nothing stocking. Too few gems to hurry: a
	// popup, the stocking goes on.
	[Fact]
	public void StockingAndHurryingNeedTheMoney()
	{
		GameRun game = GameRun.Playing();
		ProductFloor floor = BuildFoodFloor(game, true);
		PlayerData.instance.SubtractSoftMoney(PlayerData.instance.SoftMoney - 10);
		PlayerData.instance.SubtractHardMoney(PlayerData.instance.HardMoney);

		game.Do("touch Product(Clone)", "tap PButton0");
		Assert.Contains("Not Enough Coins To Purchase Product", game.Show());
		Assert.Equal(10, PlayerData.instance.SoftMoney);
		Assert.Equal(FloorProduct.State.OutOfStock, floor.ProductManager[0].CurState);

		game.Do("tap OK", "tap Exit");
		PlayerData.instance.AddSoftMoney(1000);
		game.Do("touch Product(Clone)", "tap PButton0", "touch Product(Clone)", "tap HurryButton");
		Assert.Contains("Not Enough Gems To Purchase", game.Show());
		game.Do("tap OK");
		Assert.Equal(FloorProduct.State.Stocking, floor.ProductManager[0].CurState);
		Assert.Contains("HurryButton", game.Show());
	}

	// The floor's status box and HUD notification follow the products: out of stock, stocking
	// (with its time left), ready to sell, selling.
	[Fact]
	public void TheStatusIconFollowsTheProductState()
	{
		GameRun game = GameRun.Playing();
		ProductFloor floor = BuildFoodFloor(game, true);
		PackedSprite box = StatusBox(floor);
		Assert.True(HudShows(HudNotificationManager.NotificationType.NoFloorStock));
		Assert.False(box.IsHidden());
		Assert.Equal((int)FloorStatusIcon.SpriteFrame.NoStock, box.GetCurAnim().GetCurPosition());

		game.Do("touch Product(Clone)", "tap PButton1");
		Assert.False(HudShows(HudNotificationManager.NotificationType.NoFloorStock));
		Assert.Equal(0, box.GetCurAnim().GetCurPosition());
		Assert.Contains("Text: 49Minutes Init", game.Show());

		floor.ProductManager[1].HurryProduction();
		game.Do("wait 0.1");
		Assert.True(HudShows(HudNotificationManager.NotificationType.ReadyToStock));
		Assert.False(box.IsHidden());
		Assert.Equal((int)FloorStatusIcon.SpriteFrame.ReadyToStock, box.GetCurAnim().GetCurPosition());
		Assert.DoesNotContain("Text: 49Minutes Init", game.Show());

		// A touch on a floor with a product ready puts it on sale without a menu.
		game.Do("touch Product(Clone)");
		Assert.DoesNotContain("Menu(Clone)]", game.Show());
		Assert.Equal(FloorProduct.State.Selling, floor.ProductManager[1].CurState);
		Assert.False(HudShows(HudNotificationManager.NotificationType.ReadyToStock));
		Assert.False(HudShows(HudNotificationManager.NotificationType.NoFloorStock));
		Assert.True(box.IsHidden());
	}

	// Each sale pays the product's price (its index plus the floor's modifier); the last sale empties
	// the product and the floor asks for stock again.
	[Fact]
	public void TheLastSaleEmptiesTheProduct()
	{
		GameRun game = GameRun.Playing();
		ProductFloor floor = BuildFoodFloor(game, true);
		FloorProduct product = floor.ProductManager[2];
		product.Stock(false);
		product.HurryProduction();
		game.Do("wait 0.1", "touch Product(Clone)");
		Assert.Equal(FloorProduct.State.Selling, product.CurState);

		product.NumStocked = 1;
		int coins = PlayerData.instance.SoftMoney;
		game.Run(50f);
		Assert.Equal(coins + 3, PlayerData.instance.SoftMoney);
		Assert.Equal(FloorProduct.State.OutOfStock, product.CurState);
		Assert.True(HudShows(HudNotificationManager.NotificationType.NoFloorStock));
	}

	// All three products on sale: the first time a gem; after that a coin tip, shown by the floor
	// as rising earnings.
	[Fact]
	public void AllThreeOnSaleGivesAGemThenACoinTip()
	{
		GameRun game = GameRun.Playing();
		ProductFloor floor = BuildFoodFloor(game, true);
		FloorProductManager products = floor.ProductManager;

		for (int round = 0; round < 2; round++)
		{
			for (int i = 0; i < 3; i++)
			{
				products[i].Stock(false);
				products[i].HurryProduction();
			}
			game.Do("wait 0.1");
			products.StartSellingProduct(0);
			products.StartSellingProduct(1);
			int coins = PlayerData.instance.SoftMoney;
			int gems = PlayerData.instance.HardMoney;
			UnityEngine.Random.seed = 1;
			game.Do("touch Product(Clone)");
			Assert.Equal(FloorProductManager.kAllProductSellingMask, products.ProductsSellingMask());
			string screen = game.Show();
			if (round == 0)
			{
				Assert.Contains("Text: Popup Fully Stocked Brewery", screen);
				Assert.Equal(gems + 1, PlayerData.instance.HardMoney);
				Assert.Equal(coins, PlayerData.instance.SoftMoney);
				game.Do("tap OK");
			}
			else
			{
				Assert.DoesNotContain("Popup Fully Stocked", screen);
				int tip = FloorManager.instance.GetCourtYardFloor.CalculateDeliveryTip(FloorManager.instance.GetFloorDepth());
				Assert.True(tip > 0);
				Assert.Equal(coins + tip, PlayerData.instance.SoftMoney);
				Assert.Contains("[EarningsFadeOut(Clone)]\n  Text: " + tip + "\n", screen.Replace("\r", ""));
			}
			for (int i = 0; i < 3; i++)
			{
				products[i].Reset();
			}
		}
	}
}
