// Stand-in for the iCloud files plugin's FileManager: the folder iCloud/ in the data folder stands for the
// cloud. A local file's cloud path keeps its place below the data folder; saves, searches and loads answer
// in a later frame, as the cloud does. The answer is the game's own FileData (src/FileData.cs), which this
// library can't name, so the callbacks are taken as delegates of one FileData parameter and the FileData is
// made from that parameter's type; every callback in its OnCompleteActions gets it.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using UnityEngine;

public static class FileManager
{
	private static string CloudFolder
	{
		get { return Path.Combine(Engine.DataFolder, "iCloud"); }
	}

	public static bool CloudStorageAvailable
	{
		get { return CheckCloudStorageAvailability(); }
	}

	// The cloud is there when its folder is, or can be made.
	public static bool CheckCloudStorageAvailability()
	{
		try
		{
			Directory.CreateDirectory(CloudFolder);
		}
		catch (IOException)
		{
			return false;
		}
		return Directory.Exists(CloudFolder);
	}

	public static string ConvertLocalPathToCloudPath(string localPath)
	{
		if (string.IsNullOrEmpty(localPath))
		{
			return string.Empty;
		}
		string relative = Path.GetRelativePath(Engine.DataFolder, Path.GetFullPath(localPath));
		if (relative.StartsWith(".."))
		{
			relative = Path.GetFileName(localPath);
		}
		return Path.Combine(CloudFolder, relative);
	}

	public static void SaveFile(string cloudPath, byte[] data, Delegate onComplete)
	{
		bool saved = false;
		if (CheckCloudStorageAvailability())
		{
			Directory.CreateDirectory(Path.GetDirectoryName(cloudPath));
			File.WriteAllBytes(cloudPath, data);
			saved = true;
		}
		Answer(onComplete, cloudPath, saved, data);
	}

	// Looks for a file of that name anywhere in the cloud.
	public static void FindFilePathInCloud(string fileName, Delegate onComplete)
	{
		string found = null;
		if (CheckCloudStorageAvailability())
		{
			string[] matches = Directory.GetFiles(CloudFolder, fileName, SearchOption.AllDirectories);
			if (matches.Length > 0)
			{
				Array.Sort(matches, StringComparer.Ordinal);
				found = matches[0];
			}
		}
		Answer(onComplete, found ?? Path.Combine(CloudFolder, fileName), found != null, null);
	}

	public static void LoadFile(string cloudPath, Delegate onComplete)
	{
		bool exists = cloudPath != null && File.Exists(cloudPath);
		Answer(onComplete, cloudPath, exists, exists ? File.ReadAllBytes(cloudPath) : null);
	}

	private static void Answer(Delegate onComplete, string path, bool exists, byte[] data)
	{
		Type fileDataType = onComplete.Method.GetParameters()[0].ParameterType;
		object fileData = Activator.CreateInstance(fileDataType, path, onComplete);
		fileDataType.GetProperty("Exists").SetValue(fileData, exists);
		fileDataType.GetProperty("Data").SetValue(fileData, data);
		fileDataType.GetProperty("ContainerID").SetValue(fileData, CloudFolder);
		NativeSession.Post(() =>
		{
			foreach (Delegate action in (IEnumerable)fileDataType.GetProperty("OnCompleteActions").GetValue(fileData))
			{
				action.DynamicInvoke(fileData);
			}
		});
	}
}
