using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class SaveTests
{
	// Job 2: what the player built is saved on leaving and the next start stands as it was left.
	[Fact]
	public void LeavingSavesAndTheNextStartRestoresTheTower()
	{
		GameRun game = GameRun.Playing();
		PlayerData.instance.AddSoftMoney(1234);
		PlayerData.instance.AddHardMoney(9, PlayerData.HardMoneySource.TapJoy);
		Floor home = FloorManager.instance.CreateFloor(Floor.FloorType.Residential, 0);
		ProductFloor shop = (ProductFloor)FloorManager.instance.CreateFloor(Floor.FloorType.Food, 0);
		SpecialFloor hatchery = (SpecialFloor)FloorManager.instance.CreateFloor(Floor.FloorType.Special, (int)SpecialFloor.SpecialFloorType.DragonHatchery);
		Citizen resident = home.MoveInNewCitizen();
		resident.worker.AssignJob(shop);
		string residentName = resident.worker.Name;
		GameObject pet = CitizenManager.instance.MakeNewPet(CitizenManager.PetType.Dragon, -1);
		hatchery.AddCharacterToFloor(pet, Marker.MarkerType.LiveWorkEntrance, Floor.CitizenAddedMethod.Unspecified, 0.1f, true);
		CitizenManager.instance.UpdatePetCount();
		PlayerData.instance.AddTaskCompleted();
		PlayerData.instance.AddTaskCompleted();
		CollectibleManager.instance.MarkCollectibleEarned(0, 1);
		CollectibleManager.instance.MarkCollectibleEarned(0, 1);
		game.Do("wait 0.5");
		// 9, and the gems of a dream job if the resident's is the brewery
		int gems = PlayerData.instance.HardMoney;
		game.Do("quit");
		Assert.True(Engine.QuitRequested);

		GameRun next = new GameRun(game.mDataFolder, false);
		string screen = next.Do("wait 0.5").Show();
		Assert.DoesNotContain("Initial Push Message", screen);
		Assert.Contains("Coin: 8,734", screen);
		Assert.Contains("Gem: " + gems, screen);
		Assert.Contains("floor 2: Pretty Princess Apts [ResidentialFloor]", screen);
		Assert.Contains("floor 3: Brewery [ProductFloor]", screen);
		Assert.Contains("floor 4: ", screen);
		Assert.Contains("[IncubatorFloor]", screen);
		Assert.Contains("CitizenCount: 1", screen);
		Citizen loaded = FloorManager.instance.GetFloor(2).GetCitizen(0);
		Assert.Equal(residentName, loaded.worker.Name);
		Assert.True(loaded.worker.HasJob);
		Assert.Equal(1, CitizenManager.instance.GetNumPets());
		Assert.Equal(2, PlayerData.instance.NumTasksCompleted);

		screen = next.Do("key menu", "tap Collectibles").Show();
		Assert.Contains("Count1: 2", screen);
	}

	// The game saves as it goes: a start after a run that never left the game (killed) loads what
	// the last exchange at the bank saved.
	[Fact]
	public void AnExchangeAtTheBankIsSavedWithoutLeaving()
	{
		GameRun game = GameRun.Playing();
		PlayerData.instance.AddHardMoney(5, PlayerData.HardMoneySource.TapJoy);
		game.Do("tap Coin", "tap sell0", "tap Yes", "wait 1");
		Assert.Contains("Coin: 7,750", game.Show());

		Assert.Contains("Coin: 7,750", new GameRun(game.mDataFolder, false).Do("wait 0.5").Show());
	}

	// The old file saves live in the app's folder (Main.SaveFilePath), which the game finds once
	// per process; each test that writes one removes them again.
	static void RemoveFileSaves()
	{
		foreach (string path in new[] { SaveManager.AutoSavePath, SaveManager.BackupSavePath })
		{
			foreach (string suffix in new[] { "", "_old", "_bad" })
			{
				File.Delete(path + suffix);
			}
		}
	}

	static void WriteFileSave(string path, byte[] bytes)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, bytes);
	}

	// A save of the first (Canadian) release, version 9, as SaveData.LoadGameLegacy and CanadaSave
	// read it: a residence, a brewery and a dragon hatchery with two eggs; a peasant woman working at
	// the brewery, a goblin with no job and a dragon, all dreaming of the first service floor. The
	// goblin lives on the given floor.
	static byte[] Version9Save(int goblinHomeFloor)
	{
		MemoryStream stream = new MemoryStream();
		BinaryWriter w = new BinaryWriter(stream);
		w.Write("ver"); w.Write(9);
		w.Write(0.5f); w.Write(0.25f);
		w.Write("playerData");
		w.Write(20000); w.Write(3); w.Write(0); w.Write(0); w.Write(DateTime.Now.ToBinary());
		w.Write(4); w.Write(0); w.Write("Ann"); w.Write("Keep"); w.Write(0); w.Write(0); w.Write(true);
		for (int i = 0; i < 4; i++)
		{
			w.Write(DateTime.Now.ToBinary());
		}
		w.Write("floors"); w.Write(5);
		w.Write("floor"); w.Write((int)Floor.FloorType.Residential); w.Write(0); w.Write(0);
		w.Write("floor"); w.Write((int)Floor.FloorType.Food); w.Write(0); w.Write(0);
		for (int i = 0; i < FloorProductManager.kMaxProductCount; i++)
		{
			w.Write(0); w.Write(0); w.Write(0); w.Write(0f); w.Write(DateTime.Now.ToBinary());
		}
		w.Write("floor"); w.Write((int)Floor.FloorType.Special); w.Write((int)SpecialFloor.SpecialFloorType.DragonHatchery); w.Write(0);
		w.Write(true);
		foreach (Incubator.IncubatorState state in new[] { Incubator.IncubatorState.Incubating, Incubator.IncubatorState.Incubating, Incubator.IncubatorState.Empty })
		{
			w.Write((int)state); w.Write(0f); w.Write(0f); w.Write(0f); w.Write(0);
		}
		w.Write("citizens"); w.Write(3);
		WriteVersion9Citizen(w, Citizen.CitizenSaveDataCanada.CitizenType.PeasantFemale, 2, 3, "\u0007\u0001\u0002\u0003\u0004");
		WriteVersion9Citizen(w, Citizen.CitizenSaveDataCanada.CitizenType.Goblin, goblinHomeFloor, 0, "\u0001\u0001\u0001\u0001\u0001");
		WriteVersion9Citizen(w, Citizen.CitizenSaveDataCanada.CitizenType.Dragon, 2, 0, "\u0001\u0001\u0001\u0001\u0001");
		w.Write("end");
		return stream.ToArray();
	}

	static void WriteVersion9Citizen(BinaryWriter w, Citizen.CitizenSaveDataCanada.CitizenType type, int home, int work, string stats)
	{
		w.Write("citizen");
		w.Write(home); w.Write(work);
		w.Write((short)0); w.Write((short)0); w.Write((short)0); w.Write((short)3); w.Write((short)14);
		w.Write((int)Citizen.CitizenSaveDataCanada.VIPType.None); w.Write((int)type);
		w.Write(false); w.Write((char)Floor.FloorType.Service); w.Write('\0');
		foreach (char stat in stats)
		{
			w.Write(stat);
		}
		w.Write(0); w.Write(0f); w.Write(0);
	}

	// Tutorial flags of a player past the first-play tutorial: TutorialStarted and SpecialFloorIntro.
	const int TutorialDone = (1 << (int)PlayerData.TutorialFlag.TutorialStarted) | (1 << (int)PlayerData.TutorialFlag.SpecialFloorIntro);

	// A save of release 1.3.2 (version 28) holding only the player data, with the MD5 key that
	// LoadGameLegacy checks: the hash of the whole file with the key's 16 bytes zeroed.
	static byte[] Version28Save(int coins)
	{
		MemoryStream stream = new MemoryStream();
		BinaryWriter w = new BinaryWriter(stream);
		w.Write("ver"); w.Write(28); w.Write(DateTime.Now.ToBinary());
		long keyPos = stream.Position;
		w.Write(new byte[16]);
		w.Write(1f); w.Write(1f);
		w.Write("playerData");
		w.Write(coins); w.Write(0); w.Write(0); w.Write(0); w.Write(DateTime.Now.ToBinary());
		w.Write(4); w.Write(0); w.Write("Ann"); w.Write("Keep"); w.Write(0); w.Write(TutorialDone); w.Write(true);
		w.Write(0); w.Write(0); w.Write((short)0); w.Write((short)0); w.Write(DateTime.Now.ToBinary()); w.Write(DateTime.Now.ToBinary());
		for (int i = 0; i < 4; i++)
		{
			w.Write(DateTime.Now.ToBinary());
		}
		w.Write(false); w.Write(false);
		w.Write("end");
		byte[] bytes = stream.ToArray();
		byte[] key = MD5.HashData(bytes);
		Array.Copy(key, 0, bytes, keyPos, 16);
		return bytes;
	}

	// A first-release save is read as CanadaSave converts it: citizens become workers with names,
	// each dragon and each egg past the first in the hatchery becomes a pet, with a notice. The next
	// save is in today's format, with the old file set aside.
	[Fact]
	public void AFirstReleaseSaveIsReadAndConverted()
	{
		GameRun game = new GameRun(null, false);
		try
		{
			RemoveFileSaves();
			WriteFileSave(SaveManager.AutoSavePath, Version9Save(2));
			string screen = game.Do("tap Yes", "wait 1").Show();
			Assert.Contains("Coin: 20,000", screen);
			Assert.Contains("Gem: 3", screen);
			Assert.Contains("floor 2: Pretty Princess Apts [ResidentialFloor]", screen);
			Assert.Contains("floor 3: Brewery [ProductFloor]", screen);
			Assert.Contains("[IncubatorFloor]", screen);
			Assert.Contains("Update Notice 1", screen);
			Assert.Contains("CitizenCount: 3", screen);
			Assert.Equal(2, CitizenManager.instance.GetCitizenList().Count(c => c.pet != null));
			Worker woman = FloorManager.instance.GetFloor(2).GetCitizen(0).worker;
			Worker goblin = FloorManager.instance.GetFloor(2).GetCitizen(1).worker;
			Assert.Equal(CitizenManager.WorkerType.PeasantFemale, woman.WorkerType);
			Assert.True(woman.HasJob);
			Assert.Equal(7, woman[0]);
			Assert.Equal(CitizenManager.WorkerType.LastNormalCitizenIndex, goblin.WorkerType);
			Assert.False(goblin.HasJob);
			Assert.True(PlayerData.instance[PlayerData.TutorialFlag.TutorialStarted]);

			game.Do("quit");
			Assert.False(File.Exists(SaveManager.AutoSavePath));
			Assert.True(File.Exists(SaveManager.AutoSavePath + "_old"));
			screen = new GameRun(game.mDataFolder, false).Do("wait 0.5").Show();
			Assert.Contains("Coin: 20,000", screen);
			Assert.Contains("CitizenCount: 3", screen);
			Assert.Equal(2, CitizenManager.instance.GetNumPets());
		}
		finally
		{
			RemoveFileSaves();
		}
	}

	// Damaged file saves, as LoadGameLegacy handles them: an empty autosave gives way to the backup;
	// a file whose key does not match its content is refused with a message and a new game starts;
	// a citizen whose home floor is missing is left out and the autosave is kept as "_bad".
	[Fact]
	public void DamagedFileSavesAreHandledAsTheLoaderSays()
	{
		try
		{
			GameRun game = new GameRun(null, false);
			RemoveFileSaves();
			WriteFileSave(SaveManager.AutoSavePath, new byte[0]);
			WriteFileSave(SaveManager.BackupSavePath, Version9Save(2));
			Assert.Contains("Coin: 20,000", game.Do("tap Yes", "wait 1").Show());

			game = new GameRun(null, false);
			RemoveFileSaves();
			WriteFileSave(SaveManager.AutoSavePath, Version28Save(30000));
			Assert.Contains("Coin: 30,000", game.Do("tap Yes", "wait 1").Show());

			game = new GameRun(null, false);
			RemoveFileSaves();
			byte[] damaged = Version28Save(30000);
			damaged[damaged.Length - 20] ^= 0x40;
			WriteFileSave(SaveManager.AutoSavePath, damaged);
			string screen = game.Do("tap Yes", "wait 1").Show();
			Assert.Contains("Visit Friend Dungeon Load Failure", screen);
			Assert.Contains("Coin: 7,500", screen);
			Assert.Contains("floor 1: Court Yard", screen);

			game = new GameRun(null, false);
			RemoveFileSaves();
			byte[] lostHome = Version9Save(9);
			WriteFileSave(SaveManager.AutoSavePath, lostHome);
			screen = game.Do("tap Yes", "wait 1").Show();
			Assert.Equal(lostHome, File.ReadAllBytes(SaveManager.AutoSavePath + "_bad"));
			Assert.Contains("CitizenCount: 2", screen);
			Assert.Contains("floor 3: Brewery [ProductFloor]", screen);
		}
		finally
		{
			RemoveFileSaves();
		}
	}
}
