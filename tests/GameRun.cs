// Starts the game as the player does, in a fresh data folder, and runs the player's commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

using Assert = Xunit.Assert;

public class GameRun
{
	public Host mHost;
	public StringWriter mOutput = new StringWriter();
	public string mDataFolder;

	// A new game in a new data folder; a data folder given again is the next start on that device.
	// Without the tutorial, the game starts as the editor's "disable tutorial" setting starts it.
	public GameRun(string dataFolder = null, bool tutorial = true)
	{
		mDataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Engine.Reset(mDataFolder);
		RestartGameStatics();
		mHost = new Host(mOutput);
		mHost.Load();
		// Hud's Awake seeds the draws with the clock; the tests draw the same at each run.
		UnityEngine.Random.seed = 1;
		PlayerData.instance.mEditorDisableTutorial = !tutorial;
		Run(Host.kFramesAfterCommand);
	}

	// The game's other static fields as they stand before the first start.
	private static Dictionary<FieldInfo, object> s_firstStatics;

	// Each start is a new process on the device: the game's singletons (a static field of the
	// class's own type) are made anew, and its other static fields start from their first values.
	private static void RestartGameStatics()
	{
		bool first = s_firstStatics == null;
		if (first)
		{
			s_firstStatics = new Dictionary<FieldInfo, object>();
		}
		foreach (Type type in typeof(Main).Assembly.GetTypes())
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (field.IsLiteral || field.IsInitOnly || type.ContainsGenericParameters)
				{
					continue;
				}
				if (field.FieldType == type)
				{
					field.SetValue(null, null);
				}
				else if (first)
				{
					s_firstStatics[field] = field.GetValue(null);
				}
				else
				{
					field.SetValue(null, s_firstStatics[field]);
				}
			}
		}
	}

	// A new game past the notification question and the loading, without the tutorial.
	public static GameRun Playing()
	{
		GameRun game = new GameRun(null, false);
		game.Do("tap Yes", "wait 1");
		return game;
	}

	public string Show()
	{
		return mHost.Show();
	}

	public GameRun Do(params string[] commands)
	{
		foreach (string command in commands)
		{
			Assert.True(mHost.Run(command), command);
		}
		return this;
	}

	// A new game past the first question, with these floors built at once (lobby 0, courtyard 1,
	// then 2, 3, ...), as the build cheat builds them.
	public static GameRun Tower(params Floor.FloorType[] types)
	{
		GameRun game = Playing();
		foreach (Floor.FloorType type in types)
		{
			FloorManager.instance.CreateFloor(type, 0);
		}
		game.Do("wait 0.1");
		return game;
	}

	// Runs frames without keeping pace with the clock.
	public void Run(float seconds)
	{
		mHost.RunFrames(seconds, false);
	}

	// Runs frames until the game is in that state (at most a minute of game time).
	public void RunUntil(Func<bool> done)
	{
		for (int i = 0; i < 600 && !done(); i++)
		{
			Run(0.1f);
		}
		Assert.True(done(), Show());
	}

	// Closes the popups that are open (such as a reward that a job may bring).
	public void Dismiss()
	{
		for (int i = 0; i < 5 && mHost.Controls("OK").Count > 0; i++)
		{
			Do("tap OK");
		}
	}

	// What the game logged (standard error) while the part ran.
	public static string Log(Action part)
	{
		StringWriter log = new StringWriter();
		TextWriter error = Console.Error;
		Console.SetError(log);
		try
		{
			part();
		}
		finally
		{
			Console.SetError(error);
		}
		return log.ToString();
	}

	// The lines of the screen, trimmed.
	public List<string> Lines()
	{
		return Show().Split('\n').Select(l => l.Trim()).ToList();
	}

	// The game's text for an ID, built with its values.
	public static string Text(GameText.ID id, params object[] p)
	{
		return p.Length == 0 ? GameText.GetString(id) : GameText.BuildString(id, p);
	}
}
