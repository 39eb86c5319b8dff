using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class MenuTests
{
	// The game's source folder, beside the tests.
	static string SourceFolder()
	{
		DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
		while (dir != null && !File.Exists(Path.Combine(dir.FullName, "src", "Game.csproj")))
		{
			dir = dir.Parent;
		}
		return Path.Combine(dir.FullName, "src");
	}

	static Dictionary<string, KeyValuePair<string, string>> s_classes;

	// Each class of src: its text and its base class.
	static Dictionary<string, KeyValuePair<string, string>> Classes()
	{
		if (s_classes == null)
		{
			s_classes = new Dictionary<string, KeyValuePair<string, string>>();
			foreach (string file in Directory.GetFiles(SourceFolder(), "*.cs"))
			{
				string text = File.ReadAllText(file);
				MatchCollection found = Regex.Matches(text, @"^(?:public |internal )?(?:partial )?class (\w+)(?:\s*:\s*(\w+))?", RegexOptions.Multiline);
				for (int i = 0; i < found.Count; i++)
				{
					int end = i + 1 < found.Count ? found[i + 1].Index : text.Length;
					s_classes[found[i].Groups[1].Value] = new KeyValuePair<string, string>(text.Substring(found[i].Index, end - found[i].Index), found[i].Groups[2].Value);
				}
			}
		}
		return s_classes;
	}

	// What a lookup by name needs: an object of that name with that kind of control.
	static readonly Dictionary<string, string> s_lookupKinds = new Dictionary<string, string>
	{
		{ "ButtonEntry", "UIButton" }, { "SetInputDelegate", "UIButton" }, { "SetButtonVisible", "UIButton" },
		{ "DisableButtonCollider", "UIButton" }, { "SpriteTextEntry", "SpriteText" }, { "SetText", "SpriteText" },
		{ "SetTextVisible", "SpriteText" }, { "GetTextEntryIndex", "SpriteText" }, { "ToggleButtonEntry", "UIStateToggleBtn" },
		{ "SetPackedSpriteVisible", "PackedSprite" }, { "Find", "" }, { "FindChild", "" },
	};

	// The lookups by a literal name ("name|Kind") in a menu class and the classes it derives from,
	// up to BaseMenu (whose "Exit" lookup is checked on its own).
	static HashSet<string> LookedUpNames(string className)
	{
		HashSet<string> names = new HashSet<string>();
		Dictionary<string, KeyValuePair<string, string>> classes = Classes();
		for (string name = className; name != "BaseMenu" && classes.ContainsKey(name); name = classes[name].Value)
		{
			foreach (Match m in Regex.Matches(classes[name].Key, @"\b(" + string.Join("|", s_lookupKinds.Keys) + @")\s*\(\s*""([^""]+)""\s*[,)]"))
			{
				names.Add(m.Groups[2].Value.Split('/').Last() + "|" + s_lookupKinds[m.Groups[1].Value]);
			}
			// A name built from a number, "price" + i or "MenuStarburst" + i + "Sale": its first
			// member (0 or 1) must be there.
			foreach (Match m in Regex.Matches(classes[name].Key, @"\b(" + string.Join("|", s_lookupKinds.Keys) + @")\s*\(\s*""(\w+)""\s*\+\s*[^,;""]+?(?:\+\s*""(\w+)""\s*)?[,)]"))
			{
				names.Add(m.Groups[2].Value + "#" + m.Groups[3].Value + "|" + s_lookupKinds[m.Groups[1].Value]);
			}
		}
		return names;
	}

	// "name|" and "name|Kind" for the object and each of its controls.
	static IEnumerable<string> Entries(GameObject gob)
	{
		yield return gob.name + "|";
		foreach (string kind in new[] { "UIButton", "SpriteText", "UIStateToggleBtn", "PackedSprite" })
		{
			if (gob.GetComponent(kind) != null)
			{
				yield return gob.name + "|" + kind;
			}
		}
	}

	static IEnumerable<GameObject> Hierarchy(Transform t)
	{
		yield return t.gameObject;
		foreach (Transform child in t)
		{
			foreach (GameObject gob in Hierarchy(child))
			{
				yield return gob;
			}
		}
	}

	static HashSet<int> LiveIds()
	{
		return new HashSet<int>(Engine.AllGameObjects().Select(g => g.GetInstanceID()));
	}

	// The objects that appeared since, and the whole of the menu views they were made from (the
	// code may take a template out of the copy before the menu is drawn).
	static IEnumerable<string> NewEntries(HashSet<int> before)
	{
		foreach (GameObject gob in Engine.AllGameObjects().Where(g => !before.Contains(g.GetInstanceID())))
		{
			foreach (string entry in Entries(gob))
			{
				yield return entry;
			}
			GameObject view = gob.name.EndsWith("(Clone)") ? Resources.Load("Menus/" + gob.name.Replace("(Clone)", ""), typeof(GameObject)) as GameObject : null;
			if (view != null)
			{
				foreach (string entry in Hierarchy(view.transform).SelectMany(Entries))
				{
					yield return entry;
				}
			}
		}
	}

	// Builds the menu (or each form of it) through the game's own code and returns what appeared,
	// right away and in the next frames; a menu below EventNotification must find its Exit button.
	static HashSet<string> Build(GameRun game, List<string> faults, string className, Func<BaseMenu>[] builds)
	{
		HashSet<string> names = new HashSet<string>();
		foreach (Func<BaseMenu> build in builds)
		{
			HashSet<int> before = LiveIds();
			BaseMenu menu = build();
			names.UnionWith(NewEntries(before));
			if (menu == null || menu.GetType().Name != className)
			{
				faults.Add(className + " was not built");
			}
			else if ((int)menu.mMenuPrefabType < (int)UIHelper.MenuPrefab.EventNotification && menu.PrefabSprite.ButtonEntry("Exit") == null && !s_absent.Contains(className + " Exit"))
			{
				faults.Add(className + " has no Exit");
			}
			for (int i = 0; i < 3; i++)
			{
				Engine.RunFrame();
				names.UnionWith(NewEntries(before));
			}
			MenuManager.instance.CloseAllMenus();
			game.Run(0.2f);
		}
		return names;
	}

	// Lookups that find nothing in the game as it was made, which the code allows for: the
	// stocking screen has no work-stopped text (SetText skips it; shown, it would never go away),
	// and the task HUD is left by its Cancel button.
	static readonly HashSet<string> s_absent = new HashSet<string> { "FloorStockingProductMenu needworkers", "PrincessTaskHUD Exit" };

	// Every menu of UIHelper.MenuPrefab, built from its prefab view by its own class, finds each
	// control that its code looks up by name (a missing one would come back null).
	[Fact]
	public void EveryMenuFindsTheControlsItsCodeLooksUp()
	{
		GameRun game = GameRun.Playing();
		PlayerData.instance.AddHardMoney(500, PlayerData.HardMoneySource.TapJoy);
		ResidentialFloor home = (ResidentialFloor)FloorManager.instance.CreateFloor(Floor.FloorType.Residential, 0);
		ProductFloor shop = (ProductFloor)FloorManager.instance.CreateFloor(Floor.FloorType.Food, 0);
		shop.ProductManager[0].Debug_StartSellingProduct(0);
		shop.ProductManager[1].Stock(false);
		Floor hatchery = FloorManager.instance.CreateFloor(Floor.FloorType.Special, (int)SpecialFloor.SpecialFloorType.DragonHatchery);
		EmptyFloor empty = (EmptyFloor)FloorManager.instance.CreateFloor(Floor.FloorType.Empty);
		EmptyFloor toBuild = (EmptyFloor)FloorManager.instance.CreateFloor(Floor.FloorType.Empty);
		FloorManager.instance.StartConstruction(toBuild, Floor.FloorType.Retail);
		Citizen resident = home.MoveInNewCitizen();
		GameObject petObject = CitizenManager.instance.MakeNewPet(CitizenManager.PetType.Dragon, -1);
		CitizenController pet = hatchery.AddCharacterToFloor(petObject, Marker.MarkerType.LiveWorkEntrance, Floor.CitizenAddedMethod.Unspecified, 0.1f, true);
		game.Do("wait 0.5");
		FloorUnderConstruction construction = FloorManager.instance.FloorList.OfType<FloorUnderConstruction>().First();
		PrincessTask task = new PrincessTask();
		EventNotification notification = new EventNotification();

		var menus = new List<KeyValuePair<string, Func<BaseMenu>[]>>
		{
			new("MainMenu", new Func<BaseMenu>[] { () => new MainMenu() }),
			new("SettingsMenu", new Func<BaseMenu>[] { () => new SettingsMenu() }),
			new("StoreMenu", new Func<BaseMenu>[] { () => new StoreMenu() }),
			new("ElevatorMenu", new Func<BaseMenu>[] { () => new ElevatorMenu() }),
			new("FloorProductMenu", new Func<BaseMenu>[] { () => new FloorProductMenu(shop.ProductManager) }),
			new("ResidentsMenu", new Func<BaseMenu>[] { () => new ResidentsMenu(home) }),
			new("CitizenDetailsMenu", new Func<BaseMenu>[] { () => new CitizenDetailsMenu(resident.worker), () => new CitizenDetailsMenu(pet.Citizen as Denizen) }),
			new("CheatMenu", new Func<BaseMenu>[] { () => new CheatMenu() }),
			new("NextDoorKnockerCheatMenu", new Func<BaseMenu>[] { () => new NextDoorKnockerCheatMenu() }),
			new("OpenFeintCheatMenu", new Func<BaseMenu>[] { () => new OpenFeintCheatMenu() }),
			new("BankMenu", new Func<BaseMenu>[] { () => new BankMenu() }),
			new("BuildFloorCheatMenu", new Func<BaseMenu>[] { () => new BuildFloorCheatMenu() }),
			new("TributeCheatMenu", new Func<BaseMenu>[] { () => new TributeCheatMenu() }),
			new("TaskRewardCheatMenu", new Func<BaseMenu>[] { () => new TaskRewardCheatMenu() }),
			new("FloorStockingProductMenu", new Func<BaseMenu>[] { () => { FloorProductMenu.SpawnProductMenu(shop.ProductManager); return MenuManager.GetCurrentMenu(); } }),
			new("DenzinMenu", new Func<BaseMenu>[] { () => new DenzinMenu() }),
			new("CitizenJobMenu", new Func<BaseMenu>[] { () => new CitizenJobMenu(resident.worker, CitizenJobMenu.MenuMode.AssignJob, null) }),
			new("StatsMenu", new Func<BaseMenu>[] { () => new StatsMenu() }),
			new("TaxesMenu", new Func<BaseMenu>[] { () => new TaxesMenu(2) }),
			new("FloorIncubatorMenu", new Func<BaseMenu>[] { () => { hatchery.OnPlayerSelected(); return MenuManager.GetCurrentMenu(); } }),
			new("OpenFeintGameCenterMenu", new Func<BaseMenu>[] { () => new OpenFeintGameCenterMenu(OpenFeintGameCenterMenu.Mode.Achievements) }),
			new("PrincessTaskMenu", new Func<BaseMenu>[] { () => { task.UpdateTask(); return MenuManager.GetCurrentMenu(); }, () => new PrincessTaskMenu(task, true) }),
			new("CollectibleMenu", new Func<BaseMenu>[] { () => new CollectibleMenu() }),
			new("CreditsMenu", new Func<BaseMenu>[] { () => new CreditsMenu() }),
			new("LegalMenu", new Func<BaseMenu>[] { () => new LegalMenu() }),
			new("ICloudMenu", new Func<BaseMenu>[] { () => new ICloudMenu() }),
			new("MoveFloorMenu", new Func<BaseMenu>[] { () => new MoveFloorMenu(shop) }),
			new("BundlePackMenu", new Func<BaseMenu>[] { () => new BundlePackMenu() }),
			new("MerchantMenu", new Func<BaseMenu>[] { () => new MerchantMenu(-1) }),
			new("FloorUnderConstructionMenu", new Func<BaseMenu>[] { () => new FloorUnderConstructionMenu(construction) }),
			new("FloorTypeMenu", new Func<BaseMenu>[] { () => new FloorTypeMenu(empty, false), () => new FloorTypeMenu(empty, true) }),
			new("FriendDungeonCompareMenu", new Func<BaseMenu>[] { () => new FriendDungeonCompareMenu(DungeonNeighborhood.Type.OpenFeint) }),
			new("PrincessTaskHUD", new Func<BaseMenu>[] { () => new PrincessTaskHUD(task) }),
			new("EventNotificationMenu", new Func<BaseMenu>[] { () => new EventNotificationMenu(notification) }),
			new("Popup", new Func<BaseMenu>[] {
				() => Popup.CreateMessage("message"),
				() => Popup.CreateYesNo("yes or no", null),
				() => Popup.CreateOK("ok"),
				() => Popup.CreateOKWithMenuButton("gold", "menu", null, null, Popup.PopupType.OKWithGoldButton),
				() => Popup.CreateOKWithMenuButton("gems", "menu", null, null, Popup.PopupType.OKWithGemButton),
				() => Popup.CreateOKWithMenuButton("elevator", "menu", null, null, Popup.PopupType.OKWithElevatorButton),
				() => Popup.CreateOKWithMenuButton("general", "menu", null, null, Popup.PopupType.OKWithGeneralButton),
				() => Popup.CharacterDialog("dialog", null, Popup.CharacterDialogID.Princess),
				() => Popup.CreateBannerMenu("banner", "menu", null, null, Popup.PopupType.OKWithGeneralButton, Popup.BannerMenuType.Elevator) }),
		};

		List<string> faults = new List<string>();
		foreach (var menu in menus)
		{
			Engine.ScriptExceptions.Clear();
			HashSet<string> found;
			try
			{
				found = Build(game, faults, menu.Key, menu.Value);
			}
			catch (Exception e)
			{
				faults.Add(menu.Key + ": " + e.GetType().Name + " " + e.Message + " " + e.StackTrace.Split('\n')[0]);
				continue;
			}
			foreach (Exception e in Engine.ScriptExceptions.Where(e => e.ToString().Contains(menu.Key) || e.ToString().Contains("PrefabSprite")))
			{
				faults.Add(menu.Key + " (frame): " + e.GetType().Name + " " + e.Message + " " + e.StackTrace.Split('\n')[0]);
			}
			string[] missing = LookedUpNames(menu.Key).Where(n => !found.Contains(n) && !found.Contains(n.Replace("#", "0")) && !found.Contains(n.Replace("#", "1")) && !s_absent.Contains(menu.Key + " " + n.Split('|')[0])).OrderBy(n => n).Select(n => n.TrimEnd('|')).ToArray();
			if (missing.Length > 0)
			{
				faults.Add(menu.Key + " lacks " + string.Join(", ", missing));
			}
		}
		Assert.True(faults.Count == 0, string.Join("\n", faults));
	}

	// Job 24: the menu key and the HUD's buttons open the menus, each main-menu button opens its
	// menu and the back key closes the top one; with no menu open the back key leaves the game,
	// saving it first.
	[Fact]
	public void TheMainMenuAndHudOpenMenusAndTheBackKeyClosesThem()
	{
		GameRun game = GameRun.Playing();
		Assert.Contains("MenuButton: Menu", game.Show());
		string screen = game.Do("key menu").Show();
		Assert.Contains("[MainMenu(Clone)]", screen);
		Assert.DoesNotContain("MenuButton: Menu", screen);

		var buttons = new[]
		{
			new[] { "Gems", "StoreMenu" }, new[] { "Bank", "BankMenu" }, new[] { "Gifts", "Popup" },
			new[] { "Denzins", "Popup" }, new[] { "Collectibles", "CollectibleMenu" }, new[] { "Elevator", "UpgradeElevatorMenu" },
			new[] { "Settings", "SettingsMenu" }, new[] { "Stats", "StatsMenu" },
		};
		foreach (string[] button in buttons)
		{
			Assert.Contains("[" + button[1] + "(Clone)]", game.Do("tap " + button[0]).Show());
			screen = game.Do("key back").Show();
			Assert.DoesNotContain("[" + button[1] + "(Clone)]", screen);
			Assert.Contains("[MainMenu(Clone)]", screen);
		}
		screen = game.Do("key back").Show();
		Assert.DoesNotContain("[MainMenu(Clone)]", screen);
		Assert.Contains("MenuButton: Menu", screen);

		Assert.Contains("[BankMenu(Clone)]", game.Do("tap Coin").Show());
		Assert.Contains("[StoreMenu(Clone)]", game.Do("key back", "tap Gem").Show());
		Assert.Contains("[MainMenu(Clone)]", game.Do("key back", "tap MenuButton").Show());
		Assert.DoesNotContain("[MainMenu(Clone)]", game.Do("key back").Show());
		Assert.False(MenuManager.IsMenuActive());

		PlayerData.instance.AddSoftMoney(11);
		game.Do("key back", "wait 1");
		Assert.True(Engine.QuitRequested);
		Assert.Contains("Coin: 7,511", new GameRun(game.mDataFolder, false).Do("wait 0.5").Show());
	}

	// A tap on a menu's Exit closes that menu only, once: the menu below comes back and its own
	// Exit closes it in turn.
	[Fact]
	public void ExitClosesOnlyTheTopMenu()
	{
		GameRun game = GameRun.Playing();
		game.Do("key menu", "tap Settings");
		Assert.Equal(UIHelper.MenuPrefab.Settings, MenuManager.GetActiveMenuType());

		string screen = game.Do("tap Exit").Show();
		Assert.DoesNotContain("[SettingsMenu(Clone)]", screen);
		Assert.Equal(UIHelper.MenuPrefab.Main, MenuManager.GetActiveMenuType());
		Assert.True(MenuManager.GetCurrentMenu().Visible);

		screen = game.Do("tap Exit").Show();
		Assert.DoesNotContain("[MainMenu(Clone)]", screen);
		Assert.False(MenuManager.IsMenuActive());
		Assert.Contains("no visible control Exit", game.Do("tap Exit").mOutput.ToString());
	}
}
