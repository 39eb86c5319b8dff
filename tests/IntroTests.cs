// Job 29: the intro movie. The player starts the main scene directly; on the device the intro is a
// scene of its own that the app starts first, holding a camera and the IntroMovie object. The tests
// make those two as that scene would and run frames until IntroMovie has loaded "MainScene".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class IntroTests
{
	// The intro scene: its camera and the IntroMovie object (Awake plays the movie and starts the
	// update check).
	private static void StartIntro()
	{
		Engine.Reset(Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N")));
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		new GameObject("IntroMovie").AddComponent<IntroMovie>();
	}

	private static bool MainSceneLoaded()
	{
		return GameObject.Find("Main") != null;
	}

	// Job 29: the intro plays the logo movie and keeps the screen on; once the update check has
	// answered it loads the main scene, which takes over the data tables the intro made, and a new
	// game starts: the first question, then the first-play tutorial.
	[Fact]
	public void TheIntroPlaysAndGoesOnToTheMainScene()
	{
		StringWriter log = new StringWriter();
		TextWriter error = Console.Error;
		Console.SetError(log);
		try
		{
			StartIntro();
		}
		finally
		{
			Console.SetError(error);
		}
		Assert.Contains("PlayMovie Zenmetor_logo_480x800.3gp", log.ToString());
		Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
		Assert.NotNull(GameObject.Find("UpdateSystem"));

		for (int frame = 0; frame < 30 && !MainSceneLoaded(); frame++)
		{
			Engine.RunFrame();
		}
		Assert.True(MainSceneLoaded());
		Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(IntroMovie)));
		Assert.Null(GameObject.Find("UpdateSystem"));
		Assert.Single(Engine.AllGameObjects(), g => g.name == "DynamicValueGrabber");
		Assert.Single(Engine.AllGameObjects(), g => g.name == "Main Camera");

		Host host = new Host(new StringWriter());
		host.RunFrames(Host.kFramesAfterCommand, false);
		Assert.Contains("Text: Initial Push Message", host.Show());
		host.Run("tap Yes");
		host.RunFrames(1f, false);
		string screen = host.Show();
		Assert.Contains("floor 1: Court Yard [CourtYardFloor]", screen);
		Assert.Contains("[TapIndicator(Clone)]", screen);
	}

	// Until the update check answers there are no data tables, and the intro waits.
	[Fact]
	public void TheIntroWaitsForTheUpdateCheck()
	{
		StartIntro();
		UnityEngine.Object.DestroyImmediate(GameObject.Find("UpdateSystem"));
		for (int frame = 0; frame < 30; frame++)
		{
			Engine.RunFrame();
		}
		Assert.False(MainSceneLoaded());
		Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(IntroMovie)));
		Assert.Null(GameObject.Find("DynamicValueGrabber"));
	}

	// The update check of a running game: when the data tables are older than the game and the
	// device is online, coming back to the game asks for the update (the native alert of NUF)
	// instead of going on.
	[Fact]
	public void ComingBackOnlineWithOlderTablesAsksForTheUpdate()
	{
		StartIntro();
		for (int frame = 0; frame < 30 && !MainSceneLoaded(); frame++)
		{
			Engine.RunFrame();
		}
		Host host = new Host(new StringWriter());
		host.RunFrames(Host.kFramesAfterCommand, false);
		host.Run("tap Yes");
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Assert.DoesNotContain("Alert: ", Resume());

		string tables = File.ReadAllText(Path.Combine(Engine.ResourcesFolder, "DataBundle", "DataTables.txt"));
		Assert.True(DataBundleRuntime.Load(tables.Replace("\"DataBundleVersion\": {\"mValue\": 91}", "\"DataBundleVersion\": {\"mValue\": 90}")));
		Assert.Contains("Alert: Force Update Title: Force Update Body [Force Update Accept -> http", Resume());
	}

	// The app goes to the background and comes back; returns the log of the return.
	private static string Resume()
	{
		Engine.SendApplicationPause(true);
		StringWriter log = new StringWriter();
		TextWriter error = Console.Error;
		Console.SetError(log);
		try
		{
			Engine.SendApplicationPause(false);
			Engine.RunFrame();
		}
		finally
		{
			Console.SetError(error);
		}
		return log.ToString();
	}
}
