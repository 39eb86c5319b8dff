using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class StartTests
{
	// Job 1: a new game asks about notifications first, then stands with its floors and the HUD.
	[Fact]
	public void NewGameAsksAboutNotificationsThenShowsTheHud()
	{
		GameRun game = new GameRun();
		string screen = game.Show();
		Assert.Contains("Initial Push Message", screen);
		Assert.Contains("Yes:", screen);

		game.Do("tap Yes", "wait 1");
		screen = game.Show();
		Assert.DoesNotContain("Initial Push Message", screen);
		Assert.Contains("Coin: 7,500", screen);
		Assert.Contains("FloorCount: 1", screen);
	}
}
