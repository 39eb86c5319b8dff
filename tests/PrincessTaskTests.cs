using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class PrincessTaskTests
{
	// the food floor keeps selling meanwhile: a few coins come in besides the task's
	private const int kSales = 10;

	// After the tutorial the tower has a home and a food floor selling its first product; the fifth
	// floor starts the princess's tasks, and the first is ready 15 seconds later.
	private static GameRun TaskReady()
	{
		GameRun game = TutorialTests.Play(new GameRun(), TutorialTests.kWholeTutorial);
		return TutorialTests.Play(game, "touch Construction", "tap Yes", "wait 2", "tap OK", "wait 1", "tap Exit", "wait 16");
	}

	private static string Product()
	{
		return ((ProductFloor)FloorManager.instance.GetFloor(3)).ProductManager[0].Name;
	}

	// The coins that the results menu says the task paid.
	private static int ShownReward(GameRun game)
	{
		string line = game.Show().Split('\n').First(l => l.StartsWith("  BonusTime: "));
		return int.Parse(Regex.Match(line, @"(\d+)\s*$").Groups[1].Value);
	}

	// A finger held on the lower third of the screen drives the elevator down.
	private static void HoldElevatorDown(float seconds)
	{
		Vector2 p = new Vector2(Screen.width / 2f, Screen.height / 10f);
		Input.SetTouch(TouchPhase.Began, p, null);
		Engine.RunFrame();
		for (int i = 0; i < seconds * 30f; i++)
		{
			Input.SetTouch(TouchPhase.Stationary, p, null);
			Engine.RunFrame();
		}
		Input.SetTouch(TouchPhase.Ended, p, null);
		Engine.RunFrame();
	}

	// Job 13: the princess offers a task, the HUD shows it while the jester rides to the floor,
	// the results pay the coins, and the next task comes after the delay.
	[Fact]
	public void APrincessTaskIsShownDoneAndPaidAndTheNextOneComes()
	{
		GameRun game = TaskReady();
		Assert.Equal(Princess.TaskState.Ready, Princess.instance.taskState);
		Assert.Contains("[TapIndicator(Clone)]", game.Show());

		TutorialTests.Play(game, "touch Princess", "wait 1");
		string screen = game.Show();
		Assert.Contains("Instruction: " + GameRun.Text(GameText.ID.TaskInstructionMenu, Product()), screen);
		Assert.Contains("PrincessName: " + GameRun.Text(GameText.ID.Princess, "Aurora"), screen);
		Assert.Contains("BonusTime: ", screen);

		TutorialTests.Play(game, "tap Yes", "wait 1");
		screen = game.Show();
		Assert.Contains("[PrincessTaskHUD(Clone)]", screen);
		Assert.Contains("Instruction: " + GameRun.Text(GameText.ID.TaskInstructionHUD, Product()), screen);
		Assert.Contains("Cancel:", screen);
		Assert.DoesNotContain("Coin:", screen);

		// the jester waits in the elevator past the bonus time, then rides down to floor 3
		int coins = PlayerData.instance.SoftMoney;
		TutorialTests.Play(game, "wait 9", "drag Empty(Clone) 1", "drag Empty(Clone) 1", "drag Empty(Clone) 1",
			"drag Empty(Clone) 1", "drag Empty(Clone) 1", "wait 5");
		screen = game.Show();
		Assert.Contains("Instruction: " + GameRun.Text(GameText.ID.TaskResultMenuSad), screen);
		Assert.Contains("BonusTimeFooting: " + GameRun.Text(GameText.ID.TaskBonusLost), screen);
		int reward = ShownReward(game);
		Assert.InRange(reward, 3 * 15, 3 * 19);
		Assert.InRange(PlayerData.instance.SoftMoney - coins - reward, 0, kSales);

		TutorialTests.Play(game, "tap Yes", "wait 1");
		screen = game.Show();
		Assert.DoesNotContain("[PrincessTaskMenu(Clone)]", screen);
		Assert.Contains("Coin: " + PlayerData.instance.SoftMoney.ToString("N0"), screen);
		Assert.Equal(Princess.TaskState.None, Princess.instance.taskState);

		// stock for the next ten minutes of selling
		((ProductFloor)FloorManager.instance.GetFloor(3)).ProductManager[0].NumStocked = 100;
		TutorialTests.Play(game, "wait 590");
		Assert.Equal(Princess.TaskState.None, Princess.instance.taskState);
		TutorialTests.Play(game, "wait 15");
		Assert.Equal(Princess.TaskState.Ready, Princess.instance.taskState);
	}

	// Reaching the floor within the bonus time multiplies the coins by five and wins a bonus: gems,
	// more coins or a collectible.
	[Fact]
	public void AQuickRideEarnsFiveTimesTheCoinsAndABonus()
	{
		GameRun game = TaskReady();
		TutorialTests.Play(game, "touch Princess", "wait 1", "tap Yes");
		int coins = PlayerData.instance.SoftMoney;
		int gems = PlayerData.instance.HardMoney;
		HoldElevatorDown(2.5f);
		TutorialTests.Play(game, "wait 10");

		string screen = game.Show();
		Assert.Contains("Instruction: " + GameRun.Text(GameText.ID.TaskResultMenu, Product()), screen);
		int reward = ShownReward(game);
		Assert.InRange(reward, 5 * 3 * 15, 5 * 3 * 19);
		Assert.Equal(0, reward % 5);
		int extraCoins = PlayerData.instance.SoftMoney - coins - reward;
		extraCoins = extraCoins <= kSales ? 0 : extraCoins;
		int extraGems = PlayerData.instance.HardMoney - gems;
		Assert.True((extraGems >= 1 && extraGems <= 2 && extraCoins == 0) ||
			(extraGems == 0 && extraCoins >= 2 * reward && extraCoins <= 3 * reward + kSales) ||
			(extraGems == 0 && extraCoins == 0 && screen.Contains("TrayHeading: ")), screen);
	}

	// Job 14: the bonus of a task done in time, when it is the last piece of a collectible set (as
	// the task reward cheat chooses it), completes the set in the task menu; going on fades the set
	// out, closes the menu and brings the completion dialog, whose OK gives the set's reward.
	[Fact]
	public void ATaskBonusThatCompletesASetShowsItAndGivesTheReward()
	{
		GameRun game = TaskReady();
		CollectibleManager collectibles = CollectibleManager.instance;
		for (int i = 0; i < 4; i++)
		{
			collectibles.MarkCollectibleEarned(0, i);
		}
		game.Dismiss();
		new TaskRewardCheatMenu();
		try
		{
			TutorialTests.Play(game, "wait 0.1", "tap Menu0", "tap Menu1", "tap Menu1", "tap Menu1", "tap Menu1", "tap Exit",
				"touch Princess", "wait 1", "tap Yes");
			HoldElevatorDown(2.5f);
			TutorialTests.Play(game, "wait 10");
			string set = GameRun.Text(collectibles.mCollectibleSets[0].mDisplayName);
			Assert.Contains("TrayHeading: " + GameRun.Text(GameText.ID.TaskCollectibleComplete, set), game.Show());

			TutorialTests.Play(game, "tap Yes", "wait 2");
			string screen = game.Show();
			Assert.DoesNotContain("[PrincessTaskMenu(Clone)]", screen);
			Assert.Contains("Text: " + GameRun.Text(GameText.ID.Collectible_FirstCompletion, set, 0), screen);
			Assert.Contains("floor 5: Smuggler [ProductFloor]", screen);
			game.Do("tap OK");
			Assert.Contains("Text: Construction Completed Powerhouse Smuggler", game.Show());
		}
		finally
		{
			TaskRewardCheatMenu.ResetCheat();
		}
	}

	// A task is offered only while some product floor sells at least ten of a product; the offer
	// is taken back when none does.
	[Fact]
	public void ATaskIsOfferedOnlyWhileAProductSellsTenOrMore()
	{
		GameRun game = TaskReady();
		FloorProduct product = ((ProductFloor)FloorManager.instance.GetFloor(3)).ProductManager[0];
		Assert.True(product.IsSelling);

		product.NumStocked = 9;
		game.Run(0f);
		Assert.Equal(Princess.TaskState.None, Princess.instance.taskState);
		Assert.DoesNotContain("[TapIndicator(Clone)]", game.Show());
		TutorialTests.Play(game, "touch Princess", "wait 1");
		Assert.DoesNotContain("[PrincessTaskMenu(Clone)]", game.Show());

		product.NumStocked = 10;
		game.Run(0f);
		Assert.Equal(Princess.TaskState.Ready, Princess.instance.taskState);
	}

	// Turning the offer down, or quitting the task, pays nothing; Cancel asks first, and "no" lets
	// the task go on.
	[Fact]
	public void TurningDownOrQuittingATaskPaysNothing()
	{
		GameRun game = TaskReady();
		int coins = PlayerData.instance.SoftMoney;
		TutorialTests.Play(game, "touch Princess", "wait 1", "tap No", "wait 1");
		Assert.InRange(PlayerData.instance.SoftMoney - coins, 0, kSales);
		Assert.DoesNotContain("[PrincessTaskMenu(Clone)]", game.Show());
		Assert.Equal(Princess.TaskState.None, Princess.instance.taskState);

		((ProductFloor)FloorManager.instance.GetFloor(3)).ProductManager[0].NumStocked = 100;
		TutorialTests.Play(game, "wait 605", "touch Princess", "wait 1", "tap Yes", "wait 1");
		coins = PlayerData.instance.SoftMoney;
		TutorialTests.Play(game, "tap Cancel");
		Assert.Contains(GameRun.Text(GameText.ID.TaskQuit), game.Show());
		TutorialTests.Play(game, "tap No");
		Assert.DoesNotContain(GameRun.Text(GameText.ID.TaskQuit), game.Show());
		Assert.Contains("Cancel:", game.Show());
		Assert.Equal(Princess.TaskState.Active, Princess.instance.taskState);

		TutorialTests.Play(game, "tap Cancel", "tap Yes", "wait 1");
		string screen = game.Show();
		Assert.DoesNotContain("[PrincessTaskHUD(Clone)]", screen);
		Assert.Contains("Coin:", screen);
		Assert.Equal(Princess.TaskState.None, Princess.instance.taskState);
		Assert.InRange(PlayerData.instance.SoftMoney - coins, 0, kSales);
	}
}
