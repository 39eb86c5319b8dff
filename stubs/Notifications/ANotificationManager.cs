// Stand-in for the local-notifications plugin's ANotificationManager: scheduled notifications are kept in a
// list in the data folder (notifications.txt: "enabled <0|1>", then one "<fire time UTC, ISO 8601>\t<text>"
// line each). A notification whose time has come counts as shown (active) until cleared; while notifications
// are turned off nothing new is scheduled. The remote list named in Init can't be fetched (no network).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class ANotificationManager
{
	public class Notification
	{
		public DateTime FireTime;
		public string Text;
	}

	private const string kFileName = "notifications.txt";

	// Host hook: whether notifications are on, as last toggled (on when never toggled).
	public static bool Enabled
	{
		get
		{
			bool enabled;
			Load(out enabled);
			return enabled;
		}
	}

	// Host hook: every kept notification, shown or still to come, soonest first.
	public static List<Notification> Notifications
	{
		get
		{
			bool enabled;
			return Load(out enabled);
		}
	}

	public static void Init(bool local, bool remote, string remoteListUrl, string channel)
	{
		if (remote)
		{
			Debug.Log("Notifications: remote list " + remoteListUrl + " not fetched: no network");
		}
	}

	public static void ToggleEnabled(bool enabled)
	{
		bool wasEnabled;
		List<Notification> list = Load(out wasEnabled);
		Save(enabled, list);
	}

	public static void ScheduleNotificationSecFromNow(int seconds, string text)
	{
		bool enabled;
		List<Notification> list = Load(out enabled);
		if (!enabled)
		{
			Debug.Log("Notifications: off, not scheduled: " + text);
			return;
		}
		Notification notification = new Notification();
		notification.FireTime = DateTime.UtcNow.AddSeconds(seconds);
		notification.Text = text;
		list.Add(notification);
		Save(enabled, list);
		Debug.Log("Notifications: scheduled in " + seconds + " s: " + text);
	}

	// Drops the notifications already shown.
	public static void ClearActiveNotifications()
	{
		bool enabled;
		List<Notification> list = Load(out enabled);
		DateTime now = DateTime.UtcNow;
		list.RemoveAll(notification => notification.FireTime <= now);
		Save(enabled, list);
	}

	// Drops the notifications still to come.
	public static void ClearScheduledNotifications()
	{
		bool enabled;
		List<Notification> list = Load(out enabled);
		DateTime now = DateTime.UtcNow;
		list.RemoveAll(notification => notification.FireTime > now);
		Save(enabled, list);
	}

	private static string FilePath
	{
		get { return Path.Combine(Engine.DataFolder, kFileName); }
	}

	private static List<Notification> Load(out bool enabled)
	{
		enabled = true;
		List<Notification> list = new List<Notification>();
		if (!File.Exists(FilePath))
		{
			return list;
		}
		foreach (string line in File.ReadAllLines(FilePath))
		{
			if (line.StartsWith("enabled "))
			{
				enabled = line.Substring(8) == "1";
				continue;
			}
			int tab = line.IndexOf('\t');
			if (tab < 0)
			{
				continue;
			}
			Notification notification = new Notification();
			notification.FireTime = DateTime.Parse(line.Substring(0, tab), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			notification.Text = Unescape(line.Substring(tab + 1));
			list.Add(notification);
		}
		list.Sort((a, b) => a.FireTime.CompareTo(b.FireTime));
		return list;
	}

	private static void Save(bool enabled, List<Notification> list)
	{
		List<string> lines = new List<string>();
		lines.Add("enabled " + (enabled ? "1" : "0"));
		foreach (Notification notification in list)
		{
			lines.Add(notification.FireTime.ToString("o", CultureInfo.InvariantCulture) + "\t" + Escape(notification.Text));
		}
		File.WriteAllLines(FilePath, lines);
	}

	private static string Escape(string text)
	{
		return (text ?? string.Empty).Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
	}

	private static string Unescape(string text)
	{
		System.Text.StringBuilder result = new System.Text.StringBuilder();
		for (int i = 0; i < text.Length; ++i)
		{
			char c = text[i];
			if (c == '\\' && i + 1 < text.Length)
			{
				char next = text[++i];
				result.Append(next == 'n' ? '\n' : next == 'r' ? '\r' : next == 't' ? '\t' : next);
			}
			else
			{
				result.Append(c);
			}
		}
		return result.ToString();
	}
}
