using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class TutorialTests
{
	// The first-play tutorial step by step, as a new player answers it (castle "Camelot",
	// princess "Aurora"). Each step ends where the next one asks for something.
	public static readonly string[] kNameCastle = { "tap Yes", "wait 8", "type Camelot", "wait 8" };
	public static readonly string[] kJesterIntro = { "tap Yes", "tap Yes", "wait 3" };
	public static readonly string[] kFirstFloor = { "touch Construction", "tap Yes", "wait 2", "tap OK" };
	public static readonly string[] kAssignHomeFloor = { "touch Empty(Clone)", "tap Menu5", "wait 1" };
	public static readonly string[] kHurryHomeFloor = { "touch Construction(Clone)", "tap Button", "wait 2", "tap OK", "wait 10" };
	// the visitor rides the elevator from the courtyard down to the new home floor
	public static readonly string[] kRecruitDenizens = { "touch CourtYard(Clone)", "wait 5", "drag Residential(Clone) 1", "drag Residential(Clone) 1", "wait 6" };
	public static readonly string[] kSecondFloor = { "tap Yes", "wait 2", "touch Construction", "tap Yes", "wait 2", "tap OK", "touch Empty(Clone)", "tap Menu0", "wait 1", "touch Construction(Clone)", "tap Button", "wait 2", "tap OK", "wait 1" };
	// the job list's first row is "no job", the second the new food floor
	public static readonly string[] kAssignWorkers = { "touch Residential(Clone)", "tap pcit0", "tap JobIcon", "tap ResidentsJobListItem1(Clone) 2", "wait 1", "tap Yes", "wait 1" };
	public static readonly string[] kStartProject = { "touch Product(Clone)", "tap PButton0", "wait 1" };
	public static readonly string[] kCompleteProject = { "touch Product(Clone)", "tap HurryButton", "wait 1", "tap Yes", "wait 2", "touch Product(Clone)", "wait 1" };
	public static readonly string[] kNamePrincess = { "tap Yes", "wait 4", "type Aurora", "wait 1" };
	public static readonly string[] kPrincessIntro = { "tap Yes", "wait 1", "tap Yes", "wait 1", "tap Yes", "wait 2" };

	// The whole tutorial of a new game, from the notification question to the normal game.
	public static readonly string[] kWholeTutorial = new[] { kNameCastle, kJesterIntro, kFirstFloor, kAssignHomeFloor,
		kHurryHomeFloor, kRecruitDenizens, kSecondFloor, kAssignWorkers, kStartProject, kCompleteProject, kNamePrincess,
		kPrincessIntro }.SelectMany(s => s).ToArray();

	// Runs the commands; a wait runs its frames at once instead of keeping pace with the clock.
	public static GameRun Play(GameRun game, params string[] commands)
	{
		foreach (string command in commands)
		{
			if (command.StartsWith("wait "))
			{
				game.Run(float.Parse(command.Substring(5), CultureInfo.InvariantCulture));
			}
			else
			{
				game.Do(command);
			}
		}
		return game;
	}

	// Job 3: the tutorial names the castle, then moves on only when the asked thing is done, up to
	// naming the princess and the starting gems.
	[Fact]
	public void NewPlayerIsGuidedThroughEveryStepAndNamesCastleAndPrincess()
	{
		GameRun game = new GameRun();
		Play(game, "tap Yes", "wait 8");
		Assert.Contains(GameRun.Text(GameText.ID.EnterNameQuestCastleName), game.Show());

		Play(game, "type Camelot", "wait 8");
		Assert.DoesNotContain(Engine.ScriptExceptions, e => e.ToString().Contains("GameTutorial"));
		Assert.Equal("Camelot", PlayerData.instance.CastleName);
		Assert.Contains("Castle Camelot", game.Show());
		Assert.Contains(GameRun.Text(GameText.ID.TutorialJesterIntro1, "Camelot"), game.Show());

		Play(game, kJesterIntro);
		Assert.Contains(GameRun.Text(GameText.ID.TutorialFirstFloor1), game.Show());
		Play(game, kFirstFloor);
		Assert.Contains("FloorCount: 2", game.Show());
		Play(game, kAssignHomeFloor);
		Assert.Contains(GameRun.Text(GameText.ID.TutorialHurryHome1), game.Show());
		Play(game, kHurryHomeFloor);
		Assert.Contains(GameRun.Text(GameText.ID.TutorialAnswerDoor1), game.Show());
		Play(game, kRecruitDenizens);
		Floor home = FloorManager.instance.GetFloor(2);
		Assert.Equal(Floor.FloorType.Residential, home.GetFloorType);
		Assert.Contains(GameRun.Text(GameText.ID.TutorialRecruitDenizens2, home.GetCitizen(0).Name, home.GetFloorName), game.Show());
		Play(game, kSecondFloor);
		ProductFloor shop = FloorManager.instance.GetFloor(3) as ProductFloor;
		Assert.Equal(Floor.FloorType.Food, shop.GetFloorType);
		Assert.Contains(GameRun.Text(GameText.ID.TutorialAssignWorkers1, shop.GetFloorName, home.GetFloorName), game.Show());
		Play(game, kAssignWorkers);
		string product = shop.ProductManager[0].Name;
		Assert.Contains(GameRun.Text(GameText.ID.TutorialStartProject1, shop.GetCitizen(0).Name, product), game.Show());
		Play(game, kStartProject);
		Assert.Contains(GameRun.Text(GameText.ID.TutorialCompleteProject1, product), game.Show());
		Play(game, kCompleteProject);
		Assert.Contains(GameRun.Text(GameText.ID.NamePrincessPeasantIntro), game.Show());

		Play(game, "tap Yes", "wait 4");
		Assert.Contains(GameRun.Text(GameText.ID.EnterNameQuestPrincessName), game.Show());
		Play(game, "type Aurora", "wait 1");
		Assert.Equal("Aurora", PlayerData.instance.PrincessName);
		Assert.Contains(GameRun.Text(GameText.ID.NamePrincessPrincessIntro, "Aurora"), game.Show());

		int gems = PlayerData.instance.HardMoney;
		Play(game, kPrincessIntro);
		Assert.False(Princess.instance.IsInTutorial());
		Assert.Equal(gems + 5, PlayerData.instance.HardMoney);
		Assert.Contains("Gem: " + (gems + 5), game.Show());
		Assert.Contains("PrincessName: Princess Aurora", game.Show());
		Assert.DoesNotContain("Tutorial", game.Show());
	}

	// An empty name keeps the castle name picked at random from the castle names; a longer name is
	// cut to ten letters.
	[Fact]
	public void AnEmptyCastleNameKeepsTheDefaultAndALongOneIsCutToTenLetters()
	{
		GameRun game = Play(new GameRun(), "tap Yes", "wait 8", "type", "wait 1");
		Assert.DoesNotContain("no keyboard is open", game.mOutput.ToString());
		string name = PlayerData.instance.CastleName;
		Assert.Contains(name, Enumerable.Range((int)GameText.ID.CastleNameFirst, GameText.ID.CastleNameLast - GameText.ID.CastleNameFirst + 1)
			.Select(id => GameText.GetString((GameText.ID)id)));
		Assert.Contains("CastleName: Castle " + name, game.Show());

		game = Play(new GameRun(), "tap Yes", "wait 8", "type Camelotshire the Great", "wait 1");
		Assert.Equal("Camelotshi", PlayerData.instance.CastleName);
		Assert.Contains("CastleName: Castle Camelotshi", game.Show());
	}

	// Floors can be bought only in the steps that ask for one, and the floor type menu offers only
	// the asked type: a home first, a food floor second.
	[Fact]
	public void FloorsAreBoughtOnlyWhenAskedAndOnlyOfTheAskedType()
	{
		GameRun game = Play(new GameRun(), kNameCastle);
		Play(game, kJesterIntro);
		Play(game, kFirstFloor);
		Play(game, "tap Menu0", "tap Menu5", "wait 1");
		Assert.Contains("no visible control Menu0", game.mOutput.ToString());
		Assert.Equal(Floor.FloorType.Construction, FloorManager.instance.GetFloor(2).GetFloorType);

		Play(game, "touch Construction", "wait 1");
		Assert.DoesNotContain(GameRun.Text(GameText.ID.PurchaseFloor, "500"), game.Show());
		Assert.Equal(3, FloorManager.instance.GetFloorCount());

		Play(game, kHurryHomeFloor);
		Play(game, kRecruitDenizens);
		Play(game, "tap Yes", "wait 2", "touch Construction");
		Assert.Contains(GameRun.Text(GameText.ID.PurchaseFloor, "500"), game.Show());
		Play(game, "tap Yes", "wait 2", "tap OK", "touch Empty(Clone)", "tap Menu5", "tap Menu0", "wait 1");
		Assert.Contains("no visible control Menu5", game.mOutput.ToString());
		Assert.Equal(Floor.FloorType.Construction, FloorManager.instance.GetFloor(3).GetFloorType);
		Play(game, "touch Construction(Clone)", "tap Button", "wait 2");
		Assert.Equal(Floor.FloorType.Food, FloorManager.instance.GetFloor(3).GetFloorType);
	}

	// A player who leaves during the tutorial finds it again at the start of the same step; once it
	// is done, the next start goes straight into the game.
	[Fact]
	public void TheTutorialResumesAtItsStepAndIsNotRepeatedOnceDone()
	{
		GameRun game = Play(new GameRun(), kNameCastle);
		Play(game, kJesterIntro);
		Play(game, "quit");
		game = Play(new GameRun(game.mDataFolder), "wait 3");
		Assert.True(Princess.instance.IsInTutorial());
		Assert.Contains(GameRun.Text(GameText.ID.TutorialFirstFloor1), game.Show());
		Assert.Contains("CastleName: Castle Camelot", game.Show());
		Play(game, kFirstFloor);
		Assert.Contains("FloorCount: 2", game.Show());

		game = Play(new GameRun(), kWholeTutorial);
		Play(game, "quit");
		game = Play(new GameRun(game.mDataFolder), "wait 8");
		Assert.False(Princess.instance.IsInTutorial());
		Assert.DoesNotContain("Tutorial", game.Show());
		Assert.Contains("PrincessName: Princess Aurora", game.Show());
		Assert.Contains("FloorCount: 3", game.Show());
	}
}
