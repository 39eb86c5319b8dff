// The game's text: Resources/Text/English.txt read by GameText, and the device's language.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class TextTests
{
	// Each ID reads the line written under its own name, to the last one.
	[Fact]
	public void EveryIdReadsItsOwnLine()
	{
		GameRun.Playing();
		string[] lines = File.ReadAllLines(Path.Combine(Engine.ResourcesFolder, "Text", "English.txt"));
		foreach (GameText.ID id in new[] { GameText.ID.Sale, GameText.ID.DaysLeft, GameText.ID.EmptyFloor, GameText.ID.InitialPushMessage, GameText.ID.Num - 1 })
		{
			string name = Enum.GetName(typeof(GameText.ID), id);
			string line = lines.Single(l => l.StartsWith(name + "="));
			Assert.Equal(line.Substring(name.Length + 2), GameText.GetString(id));
		}
		Assert.Equal("Days Left 3", GameText.BuildString(GameText.ID.DaysLeft, 3));
	}

	// A device language with no text file shows English, also Chinese, the language GameText
	// holds before its first load.
	[Theory]
	[InlineData("French")]
	[InlineData("Chinese")]
	public void LanguageWithoutTextShowsEnglish(string language)
	{
		Environment.SetEnvironmentVariable("GAME_LANGUAGE", language);
		try
		{
			GameRun game = new GameRun();
			Assert.Contains("Initial Push Message", game.Show());
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_LANGUAGE", null);
		}
	}
}
