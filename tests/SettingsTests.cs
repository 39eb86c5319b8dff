using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

// Job 22: the settings menu, its credits and legal pages.
public class SettingsTests
{
	// Job 22: the notification toggle turns notifications off, which clears the list
	// so that leaving schedules none, and they stay off after a restart until turned on again; the
	// menu offers no cloud button on this build.
	[Fact]
	public void NotificationToggleClearsTheListAndStaysOffAfterARestart()
	{
		GameRun game = GameRun.Playing();
		game.Do("key menu", "tap Settings");
		string screen = game.Show();
		Assert.Contains("Notifications: Enabled", screen);
		Assert.Contains("ResetButton: SM Reset Game", screen);
		Assert.DoesNotContain("ICloudButton", screen);
		game.Do("quit");
		Assert.NotEmpty(ANotificationManager.Notifications);

		GameRun next = new GameRun(game.mDataFolder, false);
		next.Do("wait 0.5", "key menu", "tap Settings", "tap Notifications");
		Assert.Contains("Notifications: Disabled", next.Show());
		Assert.Empty(ANotificationManager.Notifications);
		Assert.False(ANotificationManager.Enabled);
		next.Do("quit");
		Assert.Empty(ANotificationManager.Notifications);

		GameRun last = new GameRun(game.mDataFolder, false);
		last.Do("wait 0.5", "key menu", "tap Settings");
		Assert.Contains("Notifications: Disabled", last.Show());
		Assert.False(PlayerData.instance.AllowNotifications);
		last.Do("tap Notifications");
		Assert.Contains("Notifications: Enabled", last.Show());
		Assert.True(ANotificationManager.Enabled);
	}

	// Music and sound turned off are saved, but every start sets both from the sound setting of
	// the carrier's SDK, which answers after the load: on sets full volume, anything else mutes.
	[Fact]
	public void MusicAndSoundFollowTheSdkSettingAtEachStart()
	{
		GameRun game = GameRun.Playing();
		game.Do("key menu", "tap Settings", "tap Music", "tap Sound", "tap Exit", "quit");
		Assert.Equal(0f, PlayerPrefs.GetFloat(SaveData.MUSIC_VOLUME_KEY));
		Assert.Equal(0f, PlayerPrefs.GetFloat(SaveData.SFX_VOLUME_KEY));

		GameRun next = new GameRun(game.mDataFolder, false);
		next.Do("wait 0.5");
		Assert.Equal(1f, AudioManager.instance.MusicVolume);
		Assert.Equal(1f, AudioManager.instance.SFXVolume);

		GameObject.Find("Main").SendMessage("CheckSDKBeginMusicSeting", "0");
		Assert.Equal(0f, AudioManager.instance.MusicVolume);
		Assert.True(AudioManager.instance.SFXDisabled);
		Assert.Equal(0f, PlayerPrefs.GetFloat(SaveData.MUSIC_VOLUME_KEY));
	}

	// The credits list every credit line and scroll on their own after two seconds; a touch holds
	// them until it is let go. The legal page shows the build tag and the legal texts.
	[Fact]
	public void CreditsScrollAndLegalShowsItsText()
	{
		GameRun game = GameRun.Playing();
		game.Do("key menu", "tap Settings", "tap Credits");
		string screen = game.Show();
		Assert.Contains("Title: SM Credits", screen);
		Assert.Contains("LineText: Credits 073", screen);
		Assert.Contains("LineText: Credits 001", screen);
		Assert.Contains("LineText: Credits 001 Android", screen);
		UIScrollList list = Engine.AllGameObjects().Select(g => g.GetComponent<UIScrollList>()).Single(l => l != null);
		Assert.Equal(0f, list.ScrollPosition);

		game.Do("wait 2");
		float position = list.ScrollPosition;
		Assert.True(position > 0f);
		POINTER_INFO press = new POINTER_INFO();
		press.evt = POINTER_INFO.INPUT_EVENT.PRESS;
		list.OnInput(ref press);
		game.Do("wait 0.2");
		Assert.Equal(position, list.ScrollPosition);

		game.Do("tap Exit", "tap Legal");
		screen = game.Show();
		Assert.Contains("Title: SM About", screen);
		Assert.Contains("LineText: unknown", screen);
		Assert.Contains("LineText: Legal Usage", screen);
		Assert.Contains("LineText: Legal Title", screen);
	}
}
