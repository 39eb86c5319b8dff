using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class PetTests
{
	// Floors built through the game's own FloorManager calls: a residential floor, a food floor
	// (where a new pet goes) and a hatchery (special floor 3 is the dragon hatchery, 4 the unicorn
	// ranch). Five floors leave room for one pet (pets and eggs stay below the floor count - 3).
	static IncubatorFloor BuildHatchery(GameRun game, int specialIndex, out ProductFloor food)
	{
		FloorManager.instance.CreateFloor(Floor.FloorType.Residential, 0);
		food = (ProductFloor)FloorManager.instance.CreateFloor(Floor.FloorType.Food, 0);
		IncubatorFloor hatchery = (IncubatorFloor)FloorManager.instance.CreateFloor(Floor.FloorType.Special, specialIndex);
		game.Do("wait 0.5");
		return hatchery;
	}

	// A new game. The count of eggs incubating is a static of IncubatorFloor that outlives a game
	// (only a new process clears it); it is cleared here so that hatcheries of earlier tests don't
	// count against this one's pet limit.
	static GameRun NewGame()
	{
		typeof(IncubatorFloor).GetField("mEggsIncubating", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, 0);
		return GameRun.Playing();
	}

	static void GiveGems(int gems)
	{
		PlayerData.instance.AddHardMoney(gems, PlayerData.HardMoneySource.Unspecified);
	}

	// How many visible HUD notification buttons show this notification.
	static int HudCount(HudNotificationManager.NotificationType type)
	{
		return Engine.AllGameObjects()
			.Where(g => g.name == "HudNotifications(Clone)" && g.activeInHierarchy)
			.Select(g => g.GetComponent<UIStateToggleBtn>())
			.Count(b => !b.IsHidden() && b.StateNum == (int)type);
	}

	// Hurries the egg with a gem from the hatchery menu and taps it when it is ready; returns the pet.
	static Pet HurryAndHatch(GameRun game, string hatcheryName, string readyDialog)
	{
		GiveGems(1);
		game.Do("touch " + hatcheryName, "tap PButton0", "tap Yes");
		Assert.Contains(readyDialog, game.Show());
		game.Do("tap OK", "touch Egg(Clone)");
		game.Run(3f);
		Assert.Single(CitizenManager.instance.GetPetList());
		return CitizenManager.instance.GetPetList()[0];
	}

	// Touches the pet whenever it is on the floor (pets roam from floor to floor) until it wakes to
	// its power there; beforeTouch runs right before each touch.
	static void ActivateOn(GameRun game, Pet pet, Floor floor, Action beforeTouch = null)
	{
		for (int i = 0; i < 600 && pet.State != Pet.PetState.Active; i++)
		{
			if (pet.CurrentFloor == floor)
			{
				if (beforeTouch != null)
				{
					beforeTouch();
				}
				game.Do("touch " + pet.Controller.name);
			}
			else
			{
				game.Run(1f);
			}
		}
		Assert.Equal(Pet.PetState.Active, pet.State);
		Assert.Same(floor, pet.CurrentFloor);
	}

	// Job 12: a new hatchery gets a free egg; hurry it with a gem, tap the egg, a dragon hatches and
	// tells its power; it goes to the food floor, where a touch wakes it and its bonus shortens the
	// stocking time.
	[Fact]
	public void HatchADragonAndUseItsPowerOnAFloor()
	{
		GameRun game = NewGame();
		ProductFloor food;
		IncubatorFloor hatchery = BuildHatchery(game, 3, out food);
		FloorManager.instance.Debug_PopulateFloors();
		game.Do("wait 0.5");
		for (int i = 0; i < 3 && game.Show().Contains("Citizen Placed In Dream Job"); i++)
		{
			game.Do("tap OK");
		}
		int gems = PlayerData.instance.HardMoney;
		Assert.Equal(Incubator.IncubatorState.Incubating, hatchery.IncubatorManager().GetState());

		game.Do("touch DragonHatchery(Clone)");
		string screen = game.Show();
		Assert.Contains("[HatcheryMenu(Clone)]", screen);
		Assert.Contains("ptitle: Dragon Hatchery", screen);
		Assert.Contains("ptime0: 59Minutes Init", screen);
		Assert.Contains("pgem0: 1 Hurry", screen);
		game.Do("tap Exit");

		Pet pet = HurryAndHatch(game, "DragonHatchery(Clone)", "Hatchery First Hatch Ready");
		Assert.Equal(gems, PlayerData.instance.HardMoney);
		Assert.Equal(CitizenManager.PetType.Dragon, pet.PetType);
		Assert.Contains("Text: Pet Description Intro Dragon " + pet.Index + " Power Text", game.Show());
		Assert.Equal(Incubator.IncubatorState.Empty, hatchery.IncubatorManager().GetState());
		game.Do("tap OK");

		ActivateOn(game, pet, food);
		game.Run(1f);
		Assert.True(food.ProductManager.mProductModifierMgr.HasModifier(ProductModifier.Type.StockAndSellTime));
		float power = PetData.instance.GetPetEntry(CitizenManager.PetType.Dragon, pet.Index).GetModifierValue(CitizenManager.PetType.Dragon);
		game.Do("touch Product(Clone)");
		Assert.Contains("ptime0: " + (int)(50f / power) + "Minutes Init", game.Show());
	}

	// The hatchery's status box and HUD notification: incubating shows the time left; ready to hatch
	// raises the hatch notification; an empty hatchery asks for an egg.
	[Fact]
	public void TheStatusIconFollowsTheIncubator()
	{
		GameRun game = NewGame();
		ProductFloor food;
		IncubatorFloor hatchery = BuildHatchery(game, 3, out food);
		int noStock = HudCount(HudNotificationManager.NotificationType.NoFloorStock);
		Assert.Contains("Text: 59Minutes Init", game.Show());
		Assert.Equal(0, HudCount(HudNotificationManager.NotificationType.IncubatingEgg));

		hatchery.IncubatorManager().HurryIncubation();
		game.Do("wait 0.1");
		Assert.Equal(Incubator.IncubatorState.ReadyToHatch, hatchery.IncubatorManager().GetState());
		Assert.Equal(1, HudCount(HudNotificationManager.NotificationType.ReadyToHatchEgg));
		Assert.DoesNotContain("Text: 59Minutes Init", game.Show());

		game.Do("tap OK", "touch Egg(Clone)");
		game.Run(3f);
		game.Do("tap OK");
		Assert.Equal(0, HudCount(HudNotificationManager.NotificationType.ReadyToHatchEgg));
		Assert.Equal(noStock + 1, HudCount(HudNotificationManager.NotificationType.NoFloorStock));
		Assert.Equal(1, hatchery.GetFloorStatusSprites.mSpriteGob.transform.Find("ProductStocking(Clone)").GetComponent<PackedSprite>().GetCurAnim().GetCurPosition());
	}

	// An empty hatchery sells an egg for gems (40): without the gems a popup, with them the egg goes
	// in and incubates for its hour.
	[Fact]
	public void BuyAnEggWithGems()
	{
		GameRun game = NewGame();
		ProductFloor food;
		IncubatorFloor hatchery = BuildHatchery(game, 4, out food);
		HurryAndHatch(game, "UnicornHatchery(Clone)", "Ranch First Hatch Ready");
		game.Do("tap OK");

		game.Do("touch UnicornHatchery(Clone)");
		string screen = game.Show();
		Assert.Contains("buy0: Buy Egg", screen);
		Assert.Contains("pgem_buy0: 40", screen);
		game.Do("tap PButton0");
		Assert.Contains("Not Enough Gems To Purchase", game.Show());
		game.Do("tap OK");
		Assert.Equal(Incubator.IncubatorState.Empty, hatchery.IncubatorManager().GetState());

		GiveGems(45);
		game.Do("tap PButton0");
		Assert.Contains("Purchase Unicorn Egg 40", game.Show());
		game.Do("tap Yes");
		Assert.Equal(5, PlayerData.instance.HardMoney);
		Assert.Equal(Incubator.IncubatorState.Incubating, hatchery.IncubatorManager().GetState());
		Assert.Equal(3600f, hatchery.IncubatorManager().FullIncubationTime());
		Assert.DoesNotContain("[HatcheryMenu(Clone)]", game.Show());
	}

	// Pets and eggs together stay below the floor count - 3: with a pet and only three floors the
	// hatchery shows the limit instead of its menu.
	[Fact]
	public void ThePetLimitKeepsTheHatcheryMenuClosed()
	{
		GameRun game = NewGame();
		FloorManager.instance.CreateFloor(Floor.FloorType.Special, 3);
		game.Do("wait 0.5");
		Assert.Contains("ptitle: Dragon Hatchery", game.Do("touch DragonHatchery(Clone)").Show());
		game.Do("tap Exit");
		HurryAndHatch(game, "DragonHatchery(Clone)", "Hatchery First Hatch Ready");
		game.Do("tap OK");

		Assert.False(IncubatorFloor.CanIncubateAnotherPet());
		game.Do("touch DragonHatchery(Clone)");
		string screen = game.Show();
		Assert.Contains("Pets Reached Limit Notification", screen);
		Assert.DoesNotContain("[HatcheryMenu(Clone)]", screen);
	}

	// A unicorn's power sells at once all that is on sale on its floor, with a bonus, and shows the
	// earnings (a full-power unicorn also restocks); a dragon's bonus ends when it falls asleep, and
	// it can't be woken again before its rest is over.
	[Fact]
	public void PetPowersPayAndWearOff()
	{
		GameRun game = NewGame();
		ProductFloor food;
		BuildHatchery(game, 4, out food);
		Pet unicorn = HurryAndHatch(game, "UnicornHatchery(Clone)", "Ranch First Hatch Ready");
		game.Do("tap OK");

		// Two products on sale, put there right before the touch so no plain sale comes between.
		float bonus = PetData.instance.GetPetEntry(CitizenManager.PetType.Unicorn, unicorn.Index).GetModifierValue(CitizenManager.PetType.Unicorn);
		int coins = 0;
		ActivateOn(game, unicorn, food, () =>
		{
			food.ProductManager[0].Debug_StartSellingProduct(0);
			food.ProductManager[1].Debug_StartSellingProduct(1);
			coins = PlayerData.instance.SoftMoney;
		});
		int stock = food.ProductManager[0].Quantity;
		game.Run(1f);
		Assert.Equal(coins + Mathf.CeilToInt(1 * stock * (1f + bonus)) + Mathf.CeilToInt(2 * stock * (1f + bonus)), PlayerData.instance.SoftMoney);
		// Sold out, except that a unicorn of full power (Royal, 100%) casts the wizard's spell on
		// each of the floor's three products and so puts all of them on sale at once.
		Assert.Equal(bonus == 1f ? 7 : 0, food.ProductManager.ProductsSellingMask());
		Assert.Contains("[EarningsFadeOut(Clone)]\n  Text: " + Mathf.CeilToInt(2 * stock * (1f + bonus)), game.Show().Replace("\r", ""));

		// A dragon from a dragon hatchery goes to the floor that has no pet yet, a second food floor.
		ProductFloor food2 = (ProductFloor)FloorManager.instance.CreateFloor(Floor.FloorType.Food, 1);
		FloorManager.instance.CreateFloor(Floor.FloorType.Special, 3);
		game.Do("wait 0.5");
		GiveGems(1);
		game.Do("touch DragonHatchery(Clone)", "tap PButton0", "tap Yes", "tap OK", "touch Egg(Clone)");
		game.Run(3f);
		game.Do("tap OK");
		Pet dragon = CitizenManager.instance.GetPetList().Single(p => p.PetType == CitizenManager.PetType.Dragon);
		ActivateOn(game, dragon, food2);
		game.Run(1f);
		Assert.True(food2.ProductManager.mProductModifierMgr.HasModifier(ProductModifier.Type.StockAndSellTime));

		// Past its active hours it falls asleep and its bonus ends; it rests before it can wake again.
		float activeHours = PetData.instance.GetPetEntry(CitizenManager.PetType.Dragon, dragon.Index).GetActiveHours(CitizenManager.PetType.Dragon);
		dragon.TimeActivated = DateTime.Now.AddHours(-activeHours - 0.5);
		for (int i = 0; i < 30 && dragon.State != Pet.PetState.Sleeping; i++)
		{
			game.Run(1f);
		}
		Assert.Equal(Pet.PetState.Sleeping, dragon.State);
		Assert.False(food2.ProductManager.mProductModifierMgr.HasModifier(ProductModifier.Type.StockAndSellTime));
		Assert.False(dragon.CanBeActivated());
	}
}
