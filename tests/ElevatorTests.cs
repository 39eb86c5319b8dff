// Jobs 10 and 11: visitors knock at the courtyard door, ride the elevator that the player drives with
// drags to their floor and tip; the elevator upgrade; VIPs and their abilities; thought bubbles and
// pokes on the jester. Floors are built with the game's own FloorManager calls (the build cheat's
// CreateFloor, StartConstruction), so the tests do not wait for a construction.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class ElevatorTests
{
	private static CourtYardFloor Court
	{
		get { return FloorManager.instance.GetCourtYardFloor; }
	}

	private static ElevatorControl Elevator
	{
		get { return Court.GetElevatorControl; }
	}

	private static bool Driving
	{
		get { return Court.GetDeliveryState() == CourtYardFloor.DeliveryState.ElevatorActive && Elevator.GetControlState() == ElevatorControl.ControlState.User; }
	}

	// Runs until the elevator has settled on a floor, and a moment more for what happens there.
	private static void Settle(GameRun game)
	{
		game.RunUntil(() => Elevator.IsStopped());
		game.Run(1f);
	}

	// Drives the elevator one floor down: a drag from the elevator to the bottom of the screen.
	private static void DriveDown(GameRun game)
	{
		game.Do("drag Elevator -2400");
		Settle(game);
	}

	// Drives the elevator one floor up: short drags in the middle of the screen, one after another.
	private static void DriveUp(GameRun game)
	{
		game.Do("drag Elevator 60", "drag Elevator 60", "drag Elevator 60");
		Settle(game);
	}

	// Waits for the knock and opens the door; an ordinary visitor then boards the elevator.
	private static void LetIn(GameRun game)
	{
		game.RunUntil(() => Court.GetDeliveryState() == CourtYardFloor.DeliveryState.DoorKnocking);
		game.Do("touch CourtYard(Clone)");
		game.RunUntil(() => Driving);
	}

	private static int Destination(GameRun game)
	{
		return int.Parse(game.Lines().First(l => l.StartsWith("FloorNumber: ")).Split(' ')[1]);
	}

	// The next knocker is this VIP; it knocks, is let in, walks up and is acknowledged, then boards.
	private static void LetInVIP(GameRun game, CitizenManager.VIPType type, VIP.VIPAbility ability, string enterDialog)
	{
		Court.SetForcedNextDoorKnocker(CitizenManager.CitizenType.VIP, (int)type, ability, 1);
		game.RunUntil(() => Court.GetDeliveryState() == CourtYardFloor.DeliveryState.DoorKnocking);
		game.Do("touch CourtYard(Clone)");
		game.RunUntil(() => Court.GetDeliveryState() == CourtYardFloor.DeliveryState.VIPAcknowledge);
		Assert.Contains("Text: " + enterDialog, game.Lines());
		game.Do("tap OK", "touch CourtYard(Clone)");
		game.RunUntil(() => Driving);
	}

	// Runs a part of a test and fails it if a script threw meanwhile (the engine logs and goes on).
	private static void WithoutExceptions(Action part)
	{
		Assert.DoesNotContain("Exception: ", GameRun.Log(part));
	}

	// Job 10: the knock shows at the door; the visitor rides to the floor on its sign, and a full
	// residential floor gives the tip instead of a new resident.
	[Fact]
	public void AVisitorRidesToItsFloorAndTips()
	{
		GameRun game = GameRun.Tower(Floor.FloorType.Residential);
		ResidentialFloor home = FloorManager.instance.GetFloor(2) as ResidentialFloor;
		home.Debug_AddCitizens();
		game.RunUntil(() => Court.GetDeliveryState() == CourtYardFloor.DeliveryState.DoorKnocking);
		Assert.True(Court.GetComponentInChildren<DoorController>().GetComponent<ParticleEmitter>().emit);
		Assert.Contains("[HudNotifications(Clone)]", game.Lines());

		game.Do("touch CourtYard(Clone)");
		game.RunUntil(() => Driving);
		Assert.False(Court.GetComponentInChildren<DoorController>().GetComponent<ParticleEmitter>().emit);
		List<string> lines = game.Lines();
		Assert.Contains("FloorNumber: 2 [UIButton]", lines);
		Assert.Contains("ElevatorDown:  [UIButton]", lines);

		DriveDown(game);
		game.RunUntil(() => PlayerData.instance.SoftMoney != 7500 || PlayerData.instance.HardMoney != 0);
		Assert.Equal(5, home.NumCitizens());
		// (2 floors * 2) ^ 1.5 = 8 coins, or now and then a gem instead.
		bool coins = PlayerData.instance.SoftMoney == 7508;
		bool gem = PlayerData.instance.HardMoney == 1;
		Assert.True(coins != gem);
		Assert.Contains(game.Lines(), l => coins ? l == "Text: 8" : l.StartsWith("Text: Tipped Gem Popup "));
		game.RunUntil(() => Court.GetDeliveryState() == CourtYardFloor.DeliveryState.Idle);
		game.RunUntil(() => Elevator.IsStopped());
		Assert.Equal(1, Elevator.GetClosestFloor());
	}

	// A visitor picks a random floor; the elevator stops only at floors and lets the visitor off
	// only at that floor (a stop on another floor leaves the player driving), and the next visitor
	// knocks some seconds after each visit.
	[Fact]
	public void TheVisitorLeavesOnlyAtItsOwnFloor()
	{
		GameRun game = GameRun.Tower(Floor.FloorType.Residential, Floor.FloorType.Food);
		(FloorManager.instance.GetFloor(2) as ResidentialFloor).Debug_AddCitizens();
		// Ordinary visitors only (a count below zero keeps the choice for every knock).
		Court.SetForcedNextDoorKnocker(CitizenManager.CitizenType.Worker, (int)CitizenManager.WorkerType.PeasantMale, VIP.VIPAbility.None, -1);
		int dest = 0;
		for (int visit = 0; visit < 12 && dest != 3; visit++)
		{
			LetIn(game);
			dest = Destination(game);
			Assert.InRange(dest, 2, 3);
			if (dest == 2)
			{
				DriveDown(game);
				Assert.NotEqual(CourtYardFloor.DeliveryState.ElevatorActive, Court.GetDeliveryState());
				game.RunUntil(() => Court.GetDeliveryState() == CourtYardFloor.DeliveryState.Idle);
				if (game.mHost.Controls("OK").Count > 0)
				{
					game.Do("tap OK");
				}
			}
		}
		Assert.Equal(3, dest);

		int coins = PlayerData.instance.SoftMoney;
		DriveDown(game);
		Assert.Equal(2, Elevator.GetClosestFloor());
		Assert.Equal(0f, Elevator.GetDistToClosestFloor());
		Assert.True(Driving);
		Assert.Equal(coins, PlayerData.instance.SoftMoney);

		DriveDown(game);
		Assert.NotEqual(CourtYardFloor.DeliveryState.ElevatorActive, Court.GetDeliveryState());
	}

	// The elevator menu sells the next level for its gem price; the new level brings its own
	// elevator and a higher top speed; without the gems the store is offered; the last level
	// cannot be upgraded.
	[Fact]
	public void TheElevatorUpgradeCostsGemsAndRaisesItsSpeed()
	{
		GameRun game = GameRun.Playing();
		ElevatorControl elevator = Court.GetElevatorControl;
		Assert.Equal(3f, elevator.mMaxElevatorSpeed);
		game.Do("key menu", "tap Elevator");
		Assert.Contains("Price: 60 [UIButton]", game.Lines());
		game.Do("tap ConfirmButton");
		Assert.Contains("Text: Not Enough Gems To Purchase", game.Lines());
		game.Do("tap OK");
		Assert.Equal(PlayerData.ElevatorLevel.One, PlayerData.instance.CurrentElevatorLevel);

		PlayerData.instance.AddHardMoney(100, PlayerData.HardMoneySource.Unspecified);
		game.Do("tap ConfirmButton");
		Assert.Contains("Text: Upgrade Elevator Elevator Name 1 60", game.Lines());
		game.Do("tap Yes");
		Assert.Equal(PlayerData.ElevatorLevel.Two, PlayerData.instance.CurrentElevatorLevel);
		Assert.Equal(40, PlayerData.instance.HardMoney);
		Assert.Equal(4f, elevator.mMaxElevatorSpeed);
		Assert.NotNull(GameObject.Find("Elevator_02(Clone)"));
		Assert.Null(GameObject.Find("Elevator_01(Clone)"));

		game.Do("tap Elevator");
		Assert.Contains("Price: 120 [UIButton]", game.Lines());
		game.Do("tap Exit");

		PlayerData.instance.CurrentElevatorLevel = PlayerData.ElevatorLevel.Five;
		game.Do("tap Elevator");
		List<string> lines = game.Lines();
		Assert.Contains("textName: Elevator Upgrade At Max", lines);
		Assert.Empty(game.mHost.Controls("ConfirmButton"));
	}

	// Job 11: an elf VIP, let off at a residential floor with residents, raises a resident's skill
	// by one or two; at a floor that cannot use him the popup says so, and "no" keeps driving.
	[Fact]
	public void AnElfRaisesAResidentsSkill()
	{
		GameRun game = GameRun.Tower(Floor.FloorType.Food, Floor.FloorType.Residential);
		ResidentialFloor home = FloorManager.instance.GetFloor(3) as ResidentialFloor;
		home.Debug_AddCitizens();
		List<Worker> residents = Enumerable.Range(0, 5).Select(i => home.GetCitizen(i).worker).ToList();
		foreach (Worker resident in residents)
		{
			for (int s = 0; s < 5; s++)
			{
				resident.mStats[s] = 1;
			}
		}
		LetInVIP(game, CitizenManager.VIPType.Elf, VIP.VIPAbility.ElfWorkerBonus, "Elf Worker Bonus Enter Dialog");

		DriveDown(game);
		Assert.Contains("Text: Elevator Deliver VIP To Unusable Floor", game.Lines());
		game.Do("tap No");
		Assert.Equal(ElevatorControl.ControlState.User, Court.GetElevatorControl.GetControlState());

		// At the deepest floor the elevator goes no further, and the question is not asked again
		// until the elevator comes back to the floor.
		DriveDown(game);
		Assert.Contains("Text: Elevator Deliver To This Floor Pretty Princess Apts", game.Lines());
		game.Do("tap No");
		DriveDown(game);
		Assert.Equal(-15f, Elevator.GetTransform().position.y);
		Assert.Empty(game.mHost.Controls("Yes"));
		DriveUp(game);
		Assert.Equal(2, Elevator.GetClosestFloor());
		game.Do("tap No");
		DriveDown(game);
		game.Do("tap Yes");
		game.RunUntil(() => game.Lines().Any(l => l.StartsWith("Text: Elf Buffed Citizen Skill Popup ")));

		Worker raised = residents.Single(w => Enumerable.Range(0, 5).Any(s => w.mStats[s] != 1));
		int skill = Enumerable.Range(0, 5).Single(s => raised.mStats[s] != 1);
		Assert.InRange(raised.mStats[skill], 2, 3);
		Assert.Contains("Text: Elf Buffed Citizen Skill Popup " + raised.Name + " " + raised.mStats.StatName(skill) + " " + raised.mStats[skill], game.Lines());
	}

	// A champion carrying a worker drops the worker into a residential floor with room.
	[Fact]
	public void AChampionBringsANewResident()
	{
		GameRun game = GameRun.Tower(Floor.FloorType.Residential, Floor.FloorType.Food);
		LetInVIP(game, CitizenManager.VIPType.Champion, VIP.VIPAbility.ChampionWorker, "Champion Worker Enter Dialog");
		DriveDown(game);
		game.Do("tap Yes");
		Floor home = FloorManager.instance.GetFloor(2);
		game.RunUntil(() => home.NumCitizens() == 1);
		game.Run(4f);
		Assert.Equal(1, home.NumCitizens());
		Assert.Contains("Text: Champion Delivered Worker Popup " + home.GetCitizen(0).Name + " Pretty Princess Apts", game.Lines());
		Assert.Contains(home.GetCitizen(0), CitizenManager.instance.GetCitizenList());
	}

	// A wizard let off at a product floor with a worker casts his stocking spell there.
	[Fact]
	public void AWizardCastsHisSpellOnAStaffedProductFloor()
	{
		GameRun game = GameRun.Tower(Floor.FloorType.Food, Floor.FloorType.Residential);
		ResidentialFloor home = FloorManager.instance.GetFloor(3) as ResidentialFloor;
		home.Debug_AddCitizens();
		home.GetCitizen(0).worker.AssignJob(FloorManager.instance.GetFloor(2) as ProductFloor);
		game.Run(0.5f);
		game.Dismiss();
		LetInVIP(game, CitizenManager.VIPType.Wizard, VIP.VIPAbility.WizardInstaStocking, "Wizard Gold Transfer Enter Dialog");
		DriveDown(game);
		Assert.Contains("Text: Elevator Deliver To This Floor Brewery", game.Lines());
		game.Do("tap Yes");
		game.RunUntil(() => game.Lines().Contains("Text: Wizard Stocked Floor Popup Brewery"));
	}

	// A dwarf let off at a floor under construction takes three hours off its five-hour build.
	[Fact]
	public void ADwarfSpeedsUpAConstruction()
	{
		WithoutExceptions(DwarfSpeedsUpAConstruction);
	}

	private static void DwarfSpeedsUpAConstruction()
	{
		GameRun game = GameRun.Tower(Floor.FloorType.Residential);
		EmptyFloor empty = FloorManager.instance.CreateFloor(Floor.FloorType.Empty) as EmptyFloor;
		FloorManager.instance.StartConstruction(empty, Floor.FloorType.Food, 0, 300);
		game.Do("wait 0.1");
		FloorUnderConstruction site = FloorManager.instance.GetFloor(3) as FloorUnderConstruction;
		LetInVIP(game, CitizenManager.VIPType.Dwarf, VIP.VIPAbility.InstantBuild, "Instant Build Enter Dialog");
		DriveDown(game);
		game.Do("tap No");
		DriveDown(game);
		Assert.Contains("Text: Elevator Deliver To This Floor Under Construction", game.Lines());
		game.Do("tap Yes");
		game.RunUntil(() => game.Lines().Contains("Text: Adventurer Sped Up Construction Popup"));
		// Of 300 minutes, 180 are taken off: 40% is left (GetPercentBuilt gives the part left).
		Assert.InRange(site.GetPercentBuilt(), 0.39f, 0.41f);
		Assert.InRange(site.GetTimeLeft(), 119f, 121f);
	}

	// The door knocks only once a residential floor exists.
	[Fact]
	public void TheDoorKnocksOnlyOnceAResidentialFloorExists()
	{
		GameRun game = GameRun.Tower(Floor.FloorType.Food);
		game.Run(15f);
		Assert.Equal(CourtYardFloor.DeliveryState.Idle, Court.GetDeliveryState());
		Assert.False(Court.GetComponentInChildren<DoorController>().GetComponent<ParticleEmitter>().emit);

		FloorManager.instance.CreateFloor(Floor.FloorType.Residential, 0);
		game.Run(1.5f);
		Assert.Equal(CourtYardFloor.DeliveryState.DoorKnocking, Court.GetDeliveryState());
	}

	// Job 11: thoughts start with the sixth floor; the first thought tapped pays a gem and shows
	// what the citizen thinks; later ones mostly pay coins; a tapped thought pays only once.
	[Fact]
	public void AThoughtBubblePaysWhenTapped()
	{
		GameRun game = GameRun.Tower(Floor.FloorType.Residential, Floor.FloorType.Food, Floor.FloorType.Food, Floor.FloorType.Food);
		game.RunUntil(() => GameObject.Find("ThoughtBubble(Clone)") != null);
		GameObject bubble = GameObject.Find("ThoughtBubble(Clone)");
		game.Do("touch ThoughtBubble(Clone)");
		List<string> lines = game.Lines();
		Assert.Equal(1, PlayerData.instance.HardMoney);
		Assert.Contains(lines, l => l.StartsWith("Text: Tipped Thought Bubble "));
		Assert.Contains(lines, l => l.StartsWith("ThoughtButton: ") && l.Contains(" Thought "));

		game.Do("touch ThoughtBubble(Clone)");
		Assert.Equal(1, PlayerData.instance.HardMoney);
		game.Do("tap OK", "tap ThoughtButton");
		Assert.True(bubble == null);
	}

	// The jester and the princess keep their own bodies in view; a poke on the jester makes him
	// fidget, and one poke in a thousand finds a gem.
	[Fact]
	public void PokingTheJesterSometimesFindsAGem()
	{
		WithoutExceptions(() =>
		{
			GameRun game = GameRun.Tower(Floor.FloorType.Residential);
			LetIn(game);
			CitizenController jester = Court.mJester;
			Assert.NotNull(jester.PropTransform);
			Assert.NotNull(FloorManager.instance.GetLobbyFloor.PrincessController.PropTransform);

			game.Do("touch Jester");
			for (int i = 0; i < 20000 && PlayerData.instance.HardMoney == 0; i++)
			{
				jester.OnPlayerSelected();
				game.Run(0f);
			}
			Assert.Contains("Text: Jester Poke Gem", game.Lines());
			Assert.Equal(1, PlayerData.instance.HardMoney);
		});
	}
}
