// The host's part of the game, as Unity's player does it on the device: it starts the intro scene,
// runs frames, turns typed commands into touches and keys, and prints what is on the screen.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Player
{
	public class Host
	{
		public const float kFrameTime = 1f / 30f;
		public const float kFramesAfterCommand = 0.5f;
		public const int kMaxIntroFrames = 300;

		private TextWriter mOut;

		public Host(TextWriter output)
		{
			mOut = output;
		}

		public bool Quit
		{
			get { return Engine.QuitRequested; }
		}

		// Starts the app and runs the main scene's first half second.
		public void Start()
		{
			Load();
			RunFrames(kFramesAfterCommand, false);
		}

		// Starts the app as the device does: the intro scene, whose IntroMovie loads the main scene
		// once the update check has answered. Returns when the main scene's objects have woken, before
		// a frame of theirs has run.
		public void Load()
		{
			Engine.LoadScene("Scenes/IntroMovie");
			for (int i = 0; i < kMaxIntroFrames && UnityEngine.Object.FindObjectOfType(typeof(Main)) == null; i++)
			{
				Engine.RunFrame();
			}
		}

		public void RunFrames(float seconds, bool keepPace)
		{
			int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / kFrameTime));
			Stopwatch clock = Stopwatch.StartNew();
			for (int i = 0; i < frames && !Engine.QuitRequested; i++)
			{
				Engine.RunFrame();
				if (keepPace)
				{
					int ahead = (int)((i + 1) * kFrameTime * 1000f - clock.ElapsedMilliseconds);
					if (ahead > 0)
					{
						Thread.Sleep(ahead);
					}
				}
			}
		}

		// Runs one command line; returns false when the line is not a command.
		public bool Run(string line)
		{
			string[] words = line.Trim().Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#"))
			{
				return true;
			}
			string arg = words.Length > 1 ? words[1] : null;
			int n = 1;
			float number;
			switch (words[0])
			{
			case "tap":
				if (words.Length > 2 && !int.TryParse(words[2], out n))
				{
					return Unreadable(line);
				}
				Tap(arg, n);
				break;
			case "touch":
				Touch(arg, 0f);
				break;
			case "drag":
				if (words.Length < 3 || !TryParse(words[2], out number))
				{
					return Unreadable(line);
				}
				Touch(arg, number);
				break;
			case "type":
				string text = line.Trim().Substring(4).Trim();
				if (!iPhoneKeyboard.HostType(text))
				{
					mOut.WriteLine("no keyboard is open");
				}
				break;
			case "key":
				if (arg == "home")
				{
					// the app goes to the background, and the user comes back to it
					Engine.SendApplicationPause(true);
					Engine.SendApplicationPause(false);
				}
				else if (arg == "back" || arg == "menu")
				{
					Input.SetKeyDown(arg == "menu" ? KeyCode.Menu : KeyCode.Escape);
				}
				else
				{
					mOut.WriteLine("unknown key in: " + line.Trim());
					return false;
				}
				break;
			case "wait":
				if (!TryParse(arg, out number))
				{
					return Unreadable(line);
				}
				RunFrames(number, true);
				return true;
			case "show":
				mOut.Write(Show());
				return true;
			case "quit":
				Leave();
				return true;
			default:
				mOut.WriteLine("unknown command: " + words[0]);
				return false;
			}
			RunFrames(kFramesAfterCommand, false);
			return true;
		}

		private static bool TryParse(string word, out float number)
		{
			return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
		}

		private bool Unreadable(string line)
		{
			mOut.WriteLine("can't read the number in: " + line.Trim());
			return false;
		}

		// The user leaves the game: Android pauses the app, then it quits.
		public void Leave()
		{
			Engine.SendApplicationPause(true);
			Application.Quit();
			Engine.RunFrame();
		}

		// PrefabSprite hides a menu by sliding it to x = 2.5, off the screen; MenuScrollManager parks
		// unused list rows at x = 1.5, and menus move single controls off the screen too.
		public static bool OnScreen(GameObject gob)
		{
			return gob.activeInHierarchy && gob.transform.root.position.x < 1.5f && gob.transform.position.x < 1.5f;
		}

		// Visible controls of that name, the newest top-level object (the top menu) first.
		public List<AutoSpriteControlBase> Controls(string name)
		{
			return Engine.AllGameObjects()
				.Where(g => g.name == name && OnScreen(g))
				.SelectMany(g => g.GetComponents<AutoSpriteControlBase>())
				.Where(c => !c.IsHidden() && c.controlIsEnabled)
				.OrderByDescending(c => c.transform.root.gameObject.GetInstanceID())
				.ToList();
		}

		private void Tap(string name, int n)
		{
			List<AutoSpriteControlBase> controls = Controls(name);
			if (n < 1 || n > controls.Count)
			{
				mOut.WriteLine("no visible control " + name + (n > 1 ? " " + n : ""));
				return;
			}
			UIManager.instance.Tap(controls[n - 1]);
		}

		private GameObject WorldObject(string name)
		{
			return Engine.AllGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}

		// A touch on a world object: down, moved by dy pixels over a few frames, up.
		private void Touch(string name, float dy)
		{
			GameObject gob = WorldObject(name);
			if (gob == null)
			{
				mOut.WriteLine("no object " + name);
				return;
			}
			Vector3 p = Camera.main.WorldToScreenPoint(gob.transform.position);
			Vector2 pos = new Vector2(p.x, p.y);
			Input.SetTouch(TouchPhase.Began, pos, gob);
			Engine.RunFrame();
			int steps = dy == 0f ? 0 : 10;
			for (int i = 1; i <= steps; i++)
			{
				Input.SetTouch(TouchPhase.Moved, pos + new Vector2(0f, dy * i / steps), gob);
				Engine.RunFrame();
			}
			Input.SetTouch(TouchPhase.Ended, pos + new Vector2(0f, dy), gob);
		}

		// A world object that takes a touch (OnTouch sends it OnPlayerSelected).
		private static bool Touchable(GameObject gob)
		{
			return gob.GetComponents<MonoBehaviour>().Any(c => c.GetType().GetMethod("OnPlayerSelected",
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null);
		}

		// The screen as text: every visible text and control, under its top-level object; a floor
		// shows its number and name.
		public string Show()
		{
			StringBuilder sb = new StringBuilder();
			var groups = new SortedDictionary<int, List<string>>();
			var titles = new Dictionary<int, string>();
			foreach (GameObject gob in Engine.AllGameObjects())
			{
				if (!OnScreen(gob))
				{
					continue;
				}
				string line = null;
				SpriteText text = gob.GetComponent<SpriteText>();
				AutoSpriteControlBase control = gob.GetComponent<AutoSpriteControlBase>();
				AutoSpriteControlBase owner = gob.transform.parent != null ? gob.transform.parent.GetComponent<AutoSpriteControlBase>() : null;
				Floor floor = gob.GetComponent<Floor>();
				if (control != null && !control.IsHidden())
				{
					// a disabled control shows its text but takes no tap
					line = gob.name + ": " + (control.spriteText != null ? control.spriteText.PlainText : control.Text ?? "") + (control.controlIsEnabled ? " [" + control.GetType().Name + "]" : "");
				}
				else if (text != null && !text.IsHidden() && !string.IsNullOrEmpty(text.PlainText) && (owner == null || owner.spriteText != text))
				{
					line = gob.name + ": " + text.PlainText;
				}
				else if (floor != null)
				{
					line = "floor " + floor.GetFloorNumber + ": " + floor.GetFloorName + " [" + floor.GetType().Name + "]";
				}
				else if (Touchable(gob))
				{
					line = gob.name + " [touch]";
				}
				if (line == null)
				{
					continue;
				}
				GameObject root = gob.transform.root.gameObject;
				int id = root.GetInstanceID();
				if (!groups.ContainsKey(id))
				{
					groups[id] = new List<string>();
					titles[id] = root.name;
				}
				groups[id].Add(line.Replace("\n", " / "));
			}
			foreach (var group in groups)
			{
				sb.AppendLine("[" + titles[group.Key] + "]");
				foreach (string line in group.Value)
				{
					sb.AppendLine("  " + line);
				}
			}
			return sb.ToString();
		}
	}
}
