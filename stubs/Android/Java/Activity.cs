// Stand-in for android.app.Activity as src reaches it (getDir): the app's private folders are folders in
// the data folder, named as Android names them ("app_" + name), made on demand.
using System.IO;
using UnityEngine;

namespace AndroidJava
{
	internal class Activity
	{
		public File getDir(string name, int mode)
		{
			string path = Path.Combine(Engine.DataFolder, "app_" + name);
			Directory.CreateDirectory(path);
			return new File(path);
		}
	}
}
