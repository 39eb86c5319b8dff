using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class StartTests
{
	// Job 1: a new game asks about notifications first, then stands with its floors and the HUD
	// (started without the first-play tutorial, whose first step hides the HUD).
	[Fact]
	public void NewGameAsksAboutNotificationsThenShowsTheHud()
	{
		GameRun game = new GameRun(null, false);
		string screen = game.Show();
		Assert.Contains("Initial Push Message", screen);
		Assert.Contains("Yes:", screen);

		game.Do("tap Yes", "wait 1");
		screen = game.Show();
		Assert.DoesNotContain("Initial Push Message", screen);
		Assert.Contains("Coin: 7,500", screen);
		Assert.Contains("FloorCount: 1", screen);
	}

	// Job 1, the other answer: "No" turns notifications off, so leaving schedules none, and the
	// question is not asked again at the next start. The cover over the loading game goes once
	// answered, and the music starts.
	[Fact]
	public void AnsweringNoLeavesNotificationsOff()
	{
		GameRun game = new GameRun(null, false);
		Assert.NotNull(GameObject.Find("ScreenCover(Clone)"));
		game.Do("tap No", "wait 1.5");
		Assert.Null(GameObject.Find("ScreenCover(Clone)"));
		Assert.Null(GameObject.Find("FriendsLoading(Clone)"));
		Assert.Contains(Object.FindObjectsOfType(typeof(AudioSource)), a => ((AudioSource)a).clip != null && ((AudioSource)a).clip.name.EndsWith("BGM_Ambient_Base_01"));
		Assert.Contains("Coin: 7,500", game.Show());
		Assert.False(ANotificationManager.Enabled);
		game.Do("quit");
		Assert.Empty(ANotificationManager.Notifications);

		Assert.DoesNotContain("Initial Push Message", new GameRun(game.mDataFolder, false).Do("wait 0.5").Show());
	}
}
