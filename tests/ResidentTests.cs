// Jobs 8 and 9: residents move in (through the elevator and with gems), the residents list, a
// resident's details and eviction; jobs on product floors, the sorted and scrolled job lists, dream
// jobs and full floors. Floors are built with the game's own FloorManager.CreateFloor (the build
// cheat's call), so the tests do not wait for a construction.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class ResidentTests
{
	// A touch on a floor opens its menu.
	private static void Open(GameRun game, string floor, string menu)
	{
		game.Do("touch " + floor);
		Assert.True(game.Lines().Contains("[" + menu + "]"), game.Show());
	}

	private static Worker Resident(Floor floor, int index)
	{
		return floor.GetCitizen(index).worker;
	}

	private static void AddGems(int gems)
	{
		PlayerData.instance.AddHardMoney(gems, PlayerData.HardMoneySource.Unspecified);
	}

	// The rows of a scroll list in the order show prints them, with the text of one child each.
	private static List<string> Texts(string name)
	{
		return Engine.AllGameObjects().Where(g => g.name == name && g.activeInHierarchy)
			.Select(g => g.GetComponent<SpriteText>().PlainText).Where(t => t != "").ToList();
	}

	// Job 8: a visitor knocks, rides the elevator to the new residential floor and moves in; the
	// residents list and the details menu show the new resident with skills and dream job.
	[Fact]
	public void AVisitorMovesInThroughTheElevatorAndShowsInTheResidentsMenu()
	{
		GameRun game = GameRun.Tower(Floor.FloorType.Residential);
		CourtYardFloor court = FloorManager.instance.GetCourtYardFloor;
		game.RunUntil(() => court.GetDeliveryState() == CourtYardFloor.DeliveryState.DoorKnocking);
		game.Do("touch CourtYard(Clone)");
		game.RunUntil(() => court.GetDeliveryState() == CourtYardFloor.DeliveryState.ElevatorActive);
		Assert.Contains("FloorNumber: 2 [UIButton]", game.Lines());

		game.Do("drag Elevator -2400");
		Floor home = FloorManager.instance.GetFloor(2);
		game.RunUntil(() => home.NumCitizens() == 1);
		game.Run(1f);
		Worker resident = Resident(home, 0);
		string screen = game.Show();
		Assert.Contains("Residential Move In " + resident.Name + " Pretty Princess Apts", screen);
		Assert.Contains("CitizenCount: 1", screen);

		game.Do("tap OK");
		Open(game, "Residential(Clone)", "ResidentsMenu(Clone)");
		List<string> lines = game.Lines();
		Assert.Contains("Name0: " + resident.Name, lines);
		Assert.Contains("Job0: No Job", lines);
		Assert.Contains("Name1: Move New Citizen In", lines);

		game.Do("tap pcit0");
		screen = game.Show();
		Assert.Contains("[CitizenMenu(Clone)]", screen);
		Assert.Contains("Home: Home Text Pretty Princess Apts", screen);
		Assert.Contains("DreamJob: Dream Job Heading " + resident.DreamJobFloorEntry.Name, screen);
		for (int i = 0; i < 5; i++)
		{
			Assert.Contains("Stat" + i + ": " + resident.mStats[i], screen);
		}
	}

	// Moving in with gems costs the move-in price (2) per resident; without the gems the store is
	// offered and nobody moves in; a full floor offers no more move-in buttons.
	[Fact]
	public void MovingInWithGemsChargesThePriceUntilTheFloorIsFull()
	{
		GameRun game = GameRun.Tower(Floor.FloorType.Residential);
		Floor home = FloorManager.instance.GetFloor(2);
		Open(game, "Residential(Clone)", "ResidentsMenu(Clone)");
		game.Do("tap pnocit0");
		string screen = game.Show();
		Assert.Contains("Not Enough Gems To Purchase", screen);
		Assert.DoesNotContain("Move New Citizen In Price", screen);
		game.Do("tap OK");
		Assert.Equal(0, home.NumCitizens());

		AddGems(9);
		game.Do("tap pnocit0");
		Assert.Contains("Text: Move New Citizen In Price 2", game.Show());
		game.Do("tap Yes");
		Assert.Equal(1, home.NumCitizens());
		Assert.Contains("Gem: 7 [UIButton]", game.Lines());
		Assert.Contains("Name0: " + Resident(home, 0).Name, game.Lines());

		for (int i = 1; i < 5; i++)
		{
			PlayerData.instance.AddHardMoney(2, PlayerData.HardMoneySource.Unspecified);
			game.Do("tap pnocit" + i, "tap Yes");
		}
		Assert.Equal(5, home.NumCitizens());
		Assert.False(home.CanAddCitizen());
		Assert.Empty(game.mHost.Controls("pnocit0").Concat(game.mHost.Controls("pnocit4")));
		Assert.Equal(7, PlayerData.instance.HardMoney);
	}

	// A finished residential floor (in a tower of more than three floors) offers to fill it for
	// the full move-in price (8); yes moves residents in until the floor is full.
	[Fact]
	public void AFinishedResidentialFloorOffersToFillItForGems()
	{
		GameRun game = GameRun.Tower(Floor.FloorType.Food);
		AddGems(20);
		EmptyFloor empty = FloorManager.instance.CreateFloor(Floor.FloorType.Empty) as EmptyFloor;
		FloorManager.instance.StartConstruction(empty, Floor.FloorType.Residential, 0, 0);
		game.RunUntil(() => game.mHost.Controls("OK").Count > 0);
		game.Do("tap OK");
		game.RunUntil(() => game.mHost.Controls("CitizenButton").Count > 0);
		Assert.Contains("Text: PR Move In Denizens 8", game.Lines());

		game.Do("tap CitizenButton");
		Assert.Contains("PR Move In Text 8", game.Show());
		game.Do("tap Yes");
		Floor home = FloorManager.instance.GetFloor(3);
		game.RunUntil(() => home.NumCitizens() == 5);
		Assert.Equal(12, PlayerData.instance.HardMoney);
		Assert.Contains("CitizenCount: 5", game.Show());
	}

	// Evicting from the details menu asks first; yes removes the resident from the floor, the
	// count and the lists; no keeps them.
	[Fact]
	public void EvictingAResidentRemovesThemAfterTheQuestion()
	{
		GameRun game = GameRun.Tower(Floor.FloorType.Residential);
		ResidentialFloor home = FloorManager.instance.GetFloor(2) as ResidentialFloor;
		home.Debug_AddCitizens();
		Worker first = Resident(home, 0);
		Open(game, "Residential(Clone)", "ResidentsMenu(Clone)");
		game.Do("tap pcit0", "tap Evict");
		Assert.Contains("Evict Citizen " + first.Name, game.Show());
		game.Do("tap No");
		Assert.Equal(5, home.NumCitizens());

		game.Do("tap Evict", "tap Yes");
		Assert.Equal(4, home.NumCitizens());
		Assert.DoesNotContain(first, CitizenManager.instance.GetCitizenList());
		Assert.True(first.IsKilled);
		List<string> lines = game.Lines();
		Assert.DoesNotContain("[CitizenMenu(Clone)]", lines);
		Assert.DoesNotContain(lines, l => l.EndsWith(": " + first.Name));
		Assert.Contains("CitizenCount: 4 [UIButton]", lines);
		Assert.Contains("Name4: Move New Citizen In", lines);
	}

	// Job 9: from the details menu a resident takes a job on a product floor (the list offers "no
	// job" and the floors with room); the resident walks there and the floor's menu shows them.
	[Fact]
	public void AResidentTakesAJobOnAProductFloor()
	{
		GameRun game = GameRun.Tower(Floor.FloorType.Residential, Floor.FloorType.Food);
		ResidentialFloor home = FloorManager.instance.GetFloor(2) as ResidentialFloor;
		home.Debug_AddCitizens();
		Worker worker = Resident(home, 0);
		Open(game, "Residential(Clone)", "ResidentsMenu(Clone)");
		game.Do("tap pcit0", "tap JobIcon");
		Assert.Equal(new[] { "No Job", "Brewery" }, Texts("FloorNameText"));
		game.Do("tap ResidentsJobListItem1(Clone) 2");
		Assert.Contains("Assign Citizen Job " + worker.Name + " Brewery", game.Show());
		game.Do("tap Yes");
		game.RunUntil(() => worker.CurrentFloor == FloorManager.instance.GetFloor(3));
		game.Dismiss();

		Floor shop = FloorManager.instance.GetFloor(3);
		Assert.Same(shop, worker.WorkFloor);
		Assert.Same(shop, worker.CurrentFloor);
		Assert.Same(home, worker.LiveFloor);
		Open(game, "Product(Clone)", "ProductMenu(Clone)");
		string screen = game.Show();
		Assert.Contains("[ProductMenu(Clone)]", screen);
		Assert.Contains("stat0: " + worker.mStats[0], screen);
		Assert.Contains("pnocit1: Hire", screen);

		// The "no job" row sends the worker home.
		game.Do("tap Exit");
		Open(game, "Residential(Clone)", "ResidentsMenu(Clone)");
		game.Do("tap pcit0");
		Assert.Contains("Job: Brewery", game.Show());
		game.Do("tap JobIcon", "tap Yes", "tap ResidentsJobListItem1(Clone) 1", "tap Yes");
		Assert.Null(worker.WorkFloor);
		Assert.Equal(0, shop.NumCitizens());
	}

	// The hire list of a product floor sorts residents by a skill (highest first) and by job (the
	// jobless first); a resident's job list sorts floors with the chosen type first.
	[Fact]
	public void JobListsSortBySkillByJobAndByFloorType()
	{
		GameRun game = GameRun.Tower(Floor.FloorType.Residential, Floor.FloorType.Food, Floor.FloorType.Service, Floor.FloorType.Recreation);
		ResidentialFloor home = FloorManager.instance.GetFloor(2) as ResidentialFloor;
		home.Debug_AddCitizens();
		Worker employed = Resident(home, 0);
		employed.AssignJob(FloorManager.instance.GetFloor(4) as ProductFloor);
		game.Run(0.5f);
		game.Dismiss();

		Open(game, "Product(Clone)", "ProductMenu(Clone)");
		game.Do("tap pnocit0");
		List<Worker> all = Enumerable.Range(0, 5).Select(i => Resident(home, i)).ToList();
		List<string> names = Texts("NameText");
		Assert.Equal(employed.Name, names.Last());
		Assert.Equal(5, names.Count);

		for (int stat = 0; stat < 5; stat++)
		{
			game.Do("tap Stat" + (stat + 1));
			int[] shown = Texts("NameText").Select(n => all.First(w => w.Name == n).mStats[stat]).ToArray();
			Assert.Equal(shown.OrderByDescending(s => s).ToArray(), shown);
		}
		game.Do("tap Job");
		Assert.Equal(employed.Name, Texts("NameText").Last());
		game.Do("tap Exit", "tap Exit");

		Open(game, "Residential(Clone)", "ResidentsMenu(Clone)");
		game.Do("tap pcit1", "tap JobIcon");
		Assert.Equal(new[] { "No Job", "Brewery", "Hot Spring", "Theater" }, Texts("FloorNameText"));
		game.Do("tap Stat3");
		Assert.Equal(new[] { "No Job", "Theater", "Brewery", "Hot Spring" }, Texts("FloorNameText"));
		game.Do("tap Stat2");
		Assert.Equal(new[] { "No Job", "Hot Spring", "Brewery", "Theater" }, Texts("FloorNameText"));
	}

	// A job on the dream-job floor pays the dream-job reward (3 gems) once; taking it again later
	// pays nothing more.
	[Fact]
	public void TheDreamJobPaysItsGemsOnlyOnce()
	{
		GameRun game = GameRun.Tower(Floor.FloorType.Residential);
		ResidentialFloor home = FloorManager.instance.GetFloor(2) as ResidentialFloor;
		home.Debug_AddCitizens();
		Worker worker = Resident(home, 0);
		Floor.FloorType type = worker.DreamJobType;
		int index = Enumerable.Range(0, FloorData.instance.NumFloorsOfType(type)).First(i => FloorData.instance.GetFloorEntry(type, i) == worker.DreamJobFloorEntry);
		ProductFloor dream = FloorManager.instance.CreateFloor(type, index) as ProductFloor;
		ProductFloor other = FloorManager.instance.CreateFloor(type == Floor.FloorType.Food ? Floor.FloorType.Service : Floor.FloorType.Food, 0) as ProductFloor;
		game.Run(0.5f);

		Open(game, "Residential(Clone)", "ResidentsMenu(Clone)");
		game.Do("tap pcit0", "tap JobIcon", "tap ResidentsJobListItem1(Clone) 2", "tap Yes");
		Assert.Contains("Citizen Placed In Dream Job 3 " + worker.Name, game.Show());
		Assert.Equal(3, PlayerData.instance.HardMoney);
		Assert.True(worker.InDreamJob);
		Assert.Equal(Worker.HappyRating.Happy, worker.GetHappyRating());
		game.Do("tap OK");

		worker.AssignJob(other);
		Assert.False(worker.InDreamJob);
		worker.AssignJob(dream);
		Assert.True(worker.InDreamJob);
		game.Run(0.5f);
		Assert.DoesNotContain("Citizen Placed In Dream Job", game.Show());
		Assert.Equal(3, PlayerData.instance.HardMoney);
	}

	// A product floor takes three workers: once full it is not offered in a resident's job list,
	// its menu offers no hire, and a hire confirmed after it filled up does nothing.
	[Fact]
	public void AFullProductFloorTakesNobodyMore()
	{
		GameRun game = GameRun.Tower(Floor.FloorType.Residential, Floor.FloorType.Food);
		ResidentialFloor home = FloorManager.instance.GetFloor(2) as ResidentialFloor;
		home.Debug_AddCitizens();
		ProductFloor shop = FloorManager.instance.GetFloor(3) as ProductFloor;
		Resident(home, 0).AssignJob(shop);
		Resident(home, 1).AssignJob(shop);
		game.Run(0.5f);
		game.Dismiss();

		Open(game, "Residential(Clone)", "ResidentsMenu(Clone)");
		game.Do("tap pcit3", "tap JobIcon", "tap ResidentsJobListItem1(Clone) 2");
		Resident(home, 2).AssignJob(shop);
		game.Do("tap Yes");
		Assert.Null(Resident(home, 3).WorkFloor);
		Assert.Equal(3, shop.NumCitizens());
		Assert.False(shop.CanAddCitizen());

		game.Dismiss();
		game.Do("tap Exit", "tap Exit", "tap Exit");
		Open(game, "Residential(Clone)", "ResidentsMenu(Clone)");
		game.Do("tap pcit3", "tap JobIcon");
		Assert.Equal(new[] { "No Job" }, Texts("FloorNameText"));
		game.Do("tap Exit", "tap Exit", "tap Exit");
		Open(game, "Product(Clone)", "ProductMenu(Clone)");
		Assert.Empty(game.mHost.Controls("pnocit0").Concat(game.mHost.Controls("pnocit2")));
	}

	// The citizens list of the main menu scrolls with a drag: the rows then show the later
	// residents, and a tapped row opens the details of the resident it shows.
	[Fact]
	public void TheCitizensListScrollsToTheLaterResidents()
	{
		GameRun game = GameRun.Tower(Floor.FloorType.Residential, Floor.FloorType.Residential, Floor.FloorType.Residential, Floor.FloorType.Residential);
		foreach (Floor floor in FloorManager.instance.GetFloorsOfType(Floor.FloorType.Residential))
		{
			((ResidentialFloor)floor).Debug_AddCitizens();
		}
		List<string> names = CitizenManager.instance.GetCitizenList().Select(c => c.Name).ToList();
		Assert.Equal(20, names.Count);

		// Two pages of six rows show twelve residents at first.
		game.Do("key menu", "tap Denzins");
		List<string> before = Texts("NameText");
		Assert.Equal(12, before.Distinct().Count());
		Assert.Subset(names.ToHashSet(), before.ToHashSet());

		game.Do("drag ScrollInput 400");
		List<string> after = Texts("NameText");
		List<string> later = after.Except(before).ToList();
		Assert.NotEmpty(later);
		Assert.Equal(20, before.Union(after).Distinct().Count());

		int row = after.IndexOf(later[0]) + 1;
		game.Do("tap ResidentsListItem1(Clone) " + row);
		Assert.Contains("Name: " + later[0], game.Lines());
	}
}
