using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

// Jobs 21, 23, 26 and 27: friends and achievements, notifications, gift code and offers, music and sound;
// with the check that achievements are kept (SettingsTests holds the one that notifications turned
// off are cleared).
public class ServiceTests
{
	private const string kHighScoreBoard = "955136";
	private const string kVisitingBoard = "955126";

	// The OpenFeint stand-in's server: the local user, who has approved OpenFeint, and the friends' scores.
	private static void OpenFeintServer(GameRun game, params string[] scores)
	{
		string folder = Path.Combine(game.mDataFolder, "OpenFeint");
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "player.txt"), "me\tMe\n");
		File.WriteAllLines(Path.Combine(folder, "leaderboard_" + kHighScoreBoard + ".txt"), scores);
	}

	// OpenFeint starts with its first use, and signs the approved user in a frame later.
	private static void SignInToOpenFeint(GameRun game)
	{
		Assert.False(GrOpenFeint.instance.IsOnline);
		game.Do("wait 0.2");
		Assert.True(GrOpenFeint.instance.IsOnline);
	}

	private static List<AudioSource> Playing(string clipName)
	{
		return Engine.AllGameObjects().Select(g => g.GetComponent<AudioSource>())
			.Where(a => a != null && a.isPlaying && a.clip != null && a.clip.name == clipName).ToList();
	}

	// Job 21: the friends' dungeons from the leaderboard, tallest first with the player's own among
	// them; visiting one downloads the file on the friend's score and shows that dungeon.
	[Fact]
	public void FriendsDungeonsAreComparedAndOneIsVisited()
	{
		GameRun game = GameRun.Playing();
		OpenFeintServer(game, "f1\tAlice\t12", "f2\tBob\t3", "me\tMe\t1");
		string blob = Path.Combine(game.mDataFolder, "OpenFeint", "blobs", kVisitingBoard, "f1");
		Directory.CreateDirectory(Path.GetDirectoryName(blob));
		using (BinaryWriter writer = new BinaryWriter(File.Create(blob)))
		{
			writer.Write("ver");
			writer.Write(200);
		}
		SignInToOpenFeint(game);

		// The main menu's Friends button is removed on this build; the compare menu opens as the
		// OpenFeint cheat menu and the return from a visit open it.
		new FriendDungeonCompareMenu(DungeonNeighborhood.Type.OpenFeint);
		game.Do("wait 0.2");
		string screen = game.Show();
		int alice = screen.IndexOf("ptext: Alice");
		int bob = screen.IndexOf("ptext: Bob");
		int me = screen.IndexOf("ptext: Me");
		Assert.True(alice >= 0 && alice < bob && bob < me, screen);
		Assert.Contains("FloorCountText: 12", screen);
		Assert.Contains("FloorCountText: 3", screen);
		// The player's own entry counts the completed floors of the tower, not the old score.
		Assert.Contains("FloorCountText: 0", screen);
		Assert.Equal(2, game.mHost.Controls("VisitButton(Clone)").Count);

		game.Do("tap VisitButton(Clone)");
		Assert.Contains("Text: Visit Friend Dungeon Confirm Alice", game.Show());
		game.Do("tap Yes", "wait 1");
		Assert.True(FloorManager.instance.IsVisiting);
		Assert.True(File.Exists(SaveManager.VisitingSavePath));
		screen = game.Show();
		Assert.DoesNotContain("FriendDungeonCompare", screen);
		Assert.Contains("ReturnButton: Return", screen);
	}

	// Without OpenFeint the game's failure message shows and closes the menu; with no friends the
	// player stands alone; Game Center, never signed in on this build, answers with no connection.
	[Fact]
	public void FriendsWithoutServiceOrFriendsShowTheGameMessages()
	{
		GameRun game = GameRun.Playing();
		new FriendDungeonCompareMenu(DungeonNeighborhood.Type.OpenFeint);
		game.Do("wait 0.2");
		Assert.Contains("Text: Visit Friend Dungeon Load Failure", game.Show());
		game.Do("tap OK");
		Assert.DoesNotContain("FriendDungeonCompare", game.Show());

		OpenFeintServer(game);
		SignInToOpenFeint(game);
		new FriendDungeonCompareMenu(DungeonNeighborhood.Type.OpenFeint);
		game.Do("wait 0.2");
		string screen = game.Show();
		Assert.Contains("ptext: Me", screen);
		Assert.DoesNotContain("ptext: Alice", screen);
		Assert.Empty(game.mHost.Controls("VisitButton(Clone)"));
		game.Do("tap Exit");

		new FriendDungeonCompareMenu(DungeonNeighborhood.Type.GameCenter);
		game.Do("wait 0.2");
		Assert.Contains("Text: No Internet Connection", game.Show());
	}

	// An achievement the game reports is kept across a restart and unlocked on OpenFeint
	// when the player signs in.
	[Fact]
	public void AnEarnedAchievementIsKeptAndUnlockedOnOpenFeint()
	{
		GameRun game = GameRun.Playing();
		Assert.False(Achievements.instance[Achievements.eType.Earn25Gems]);
		PlayerData.instance.AddHardMoney(25, PlayerData.HardMoneySource.Unspecified);
		Assert.True(Achievements.instance[Achievements.eType.Earn25Gems]);
		game.Do("quit");

		GameRun next = new GameRun(game.mDataFolder, false);
		next.Do("wait 0.5");
		Assert.True(Achievements.instance[Achievements.eType.Earn25Gems]);
		Assert.False(Achievements.instance[Achievements.eType.Earn250Gems]);

		OpenFeintServer(next);
		SignInToOpenFeint(next);
		string unlocked = File.ReadAllText(Path.Combine(next.mDataFolder, "OpenFeint", "achievements.txt"));
		Assert.Equal("1412752", unlocked.Trim());
	}

	// Job 23: leaving the game schedules the reminders (a floor's construction, the return to the
	// game); coming back clears them.
	[Fact]
	public void LeavingSchedulesRemindersAndComingBackClearsThem()
	{
		GameRun game = GameRun.Playing();
		game.Do("touch Construction", "tap Yes", "wait 0.5", "tap OK", "tap Menu5");
		Engine.SendApplicationPause(true);
		List<ANotificationManager.Notification> list = ANotificationManager.Notifications;
		Assert.Equal(2, list.Count);
		Assert.Equal("Notification Construction Complete 2", list[0].Text);
		Assert.InRange((list[0].FireTime - DateTime.UtcNow).TotalMinutes, 14, 15);
		Assert.StartsWith("Notification Return To Game", list[1].Text);
		Assert.InRange((list[1].FireTime - DateTime.UtcNow).TotalHours, 71.9, 72);

		game.Do("key home");
		Assert.Empty(ANotificationManager.Notifications);
	}

	// Job 26: the gift code brings the goods that the gift server holds for this device, gems ("B")
	// and gold ("A"), each once.
	[Fact]
	public void GiftCodeGoodsReachTheHudOnce()
	{
		GameRun game = GameRun.Playing();
		File.WriteAllLines(Path.Combine(game.mDataFolder, "goods.txt"), new[] { "B25", "A1000" });
		int coins = PlayerData.instance.SoftMoney;
		int gems = PlayerData.instance.HardMoney;
		game.Do("key menu", "tap GGN(Clone)", "wait 0.2");
		string screen = game.Show();
		Assert.Contains("Text: MM Get Gold1000", screen);
		Assert.Contains("Gem: " + (gems + 25), screen);
		Assert.Contains("Coin: " + (coins + 1000).ToString("N0"), screen);
		game.Do("tap OK");
		Assert.Contains("Text: MM Get Gems25", game.Show());

		game.Do("tap OK", "tap GGN(Clone)", "wait 0.2");
		Assert.DoesNotContain("[Popup(Clone)]", game.Show());
		Assert.Equal(gems + 25, PlayerData.instance.HardMoney);
		Assert.Equal(coins + 1000, PlayerData.instance.SoftMoney);
	}

	// Job 27: the ambient music starts after the load and plays at the music volume; turning music
	// off in the settings silences it; the track changes when it ends; the stinger of a finished
	// floor plays, and the next one plays once it has ended.
	[Fact]
	public void MusicAndStingersPlayAtTheMusicVolume()
	{
		GameRun game = GameRun.Playing();
		game.Do("wait 1.5");
		AudioSource music = Assert.Single(Playing("BGM_Ambient_Base_01"));
		Assert.Equal(1f, music.volume);

		game.Do("key menu", "tap Settings", "tap Music");
		Assert.Equal(0f, AudioManager.instance.MusicVolume);
		Assert.Equal(0f, music.volume);
		game.Do("tap Music");
		Assert.Equal(1f, music.volume);
		game.Do("tap Exit", "tap Exit");

		game.Do("touch Construction", "tap Yes", "wait 0.5", "tap OK", "tap Menu0", "touch Construction(Clone)", "tap Button");
		Assert.True(music.isPlaying);
		Assert.NotEqual("BGM_Ambient_Base_01", music.clip.name);
		Assert.Single(Playing("Sting_Floor_Complete_01"));
		MusicManager.instance.PlayerStinger(MusicManager.StingerID.DenizenMoveIn);
		Assert.Empty(Playing("Sting_Denizen_MoveIn_01"));
		game.Do("wait 5");
		Assert.Empty(Playing("Sting_Floor_Complete_01"));
		MusicManager.instance.PlayerStinger(MusicManager.StingerID.DenizenMoveIn);
		Assert.Single(Playing("Sting_Denizen_MoveIn_01"));
	}

	// Job 27: a menu tap plays its event from the UI theme of the sound effects scene at the sound
	// volume, and with sound off none plays; the elevator's loop plays from its level's theme.
	[Fact]
	public void SoundEffectsPlayFromTheirThemesUnlessSoundIsOff()
	{
		GameRun game = GameRun.Playing();
		AudioSource loop = Assert.Single(Playing("Elevator1_Loop"));
		Assert.True(loop.loop);

		game.Do("key menu");
		List<AudioSource> before = Playing("UI_Select");
		game.Do("tap Settings");
		AudioSource played = Assert.Single(Playing("UI_Select").Except(before));
		Assert.Equal(1f, played.volume);

		game.Do("tap Sound");
		Assert.True(AudioManager.instance.SFXDisabled);
		Assert.Equal(0f, SoundThemeManager.Instance.masterVolume);
		before = Playing("UI_Select");
		game.Do("tap Legal");
		Assert.Empty(Playing("UI_Select").Except(before));
		game.Do("key back", "key back", "key back");

		PlayerData.instance.AddHardMoney(60, PlayerData.HardMoneySource.Unspecified);
		game.Do("key menu", "tap Elevator", "tap ConfirmButton", "tap Yes");
		Assert.Single(Playing("Elevator2_Loop"));
		Assert.Empty(Playing("Elevator1_Loop"));
	}
}
