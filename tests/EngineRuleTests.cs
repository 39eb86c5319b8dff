// The engine rules the game's scripts rest on, seen through the game's own classes.
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class EngineRuleTests
{
	private static int Covers()
	{
		return Engine.AllGameObjects().Count(g => g.name == "ScreenCover(Clone)");
	}

	// Main keeps one screen cover: a second enable adds none, a disable removes it at the end of the frame.
	[Fact]
	public void OverlayIsMadeOnceAndGoneAfterTheFrame()
	{
		GameRun game = GameRun.Playing();
		Assert.Equal(0, Covers());

		Main.instance.SetOverlayEnabled(true);
		Main.instance.SetOverlayEnabled(true);
		Assert.Equal(1, Covers());

		Main.instance.SetOverlayEnabled(false);
		Assert.Equal(1, Covers());
		game.Run(Host.kFrameTime);
		Assert.Equal(0, Covers());

		Main.instance.SetOverlayEnabled(false);
		Main.instance.SetOverlayEnabled(true);
		Assert.Equal(1, Covers());
	}

	// A singleton finds the scene's object, and a destroyed one is no longer handed out.
	[Fact]
	public void SingletonIsFoundInTheSceneAndClearedWhenDestroyed()
	{
		GameRun game = GameRun.Playing();
		Hud hud = Hud.instance;
		Assert.NotNull(hud);
		Assert.Same(Object.FindObjectOfType(typeof(Hud)), hud);

		Object.Destroy(hud.gameObject);
		game.Run(Host.kFrameTime);
		Assert.True(hud == null);
		Assert.Null(Hud.instance);
	}
}
