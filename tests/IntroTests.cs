// Job 29: the intro movie. The player starts the app as the device does, with the intro scene (a
// camera and the IntroMovie object), whose code loads "MainScene" once the update check has answered.
using System;
using System.IO;
using Player;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class IntroTests
{
	// Job 29: the intro plays the logo movie and keeps the screen on; once the update check has
	// answered it loads the main scene, which takes over the data tables the intro made, and a new
	// game starts: the first question, then the first-play tutorial.
	[Fact]
	public void TheIntroPlaysAndGoesOnToTheMainScene()
	{
		Engine.Reset(Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N")));
		Host host = new Host(new StringWriter());
		Assert.Contains("PlayMovie Zenmetor_logo_480x800.3gp", GameRun.Log(host.Start));
		Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
		Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(IntroMovie)));
		Assert.Null(GameObject.Find("UpdateSystem"));
		Assert.Single(Engine.AllGameObjects(), g => g.name == "DynamicValueGrabber");
		Assert.Single(Engine.AllGameObjects(), g => g.name == "Main Camera");

		Assert.Contains("Text: Initial Push Message", host.Show());
		host.Run("tap Yes");
		host.RunFrames(1f, false);
		string screen = host.Show();
		Assert.Contains("floor 1: Court Yard [CourtYardFloor]", screen);
		Assert.Contains("[TapIndicator(Clone)]", screen);
	}
}
