// Stand-in for Unity's WWW (UnityEngine): local file:// paths and jar:file://...!/assets/<path>
// (the app package's assets, here Engine.StreamingAssetsFolder/<path>) are read from disk at once;
// there is no network, so any other URL (or a missing file) finishes with no text.
using System.IO;
using System.Text;

namespace UnityEngine
{
	public sealed class WWW
	{
		private byte[] mBytes = new byte[0];

		public WWW(string url)
		{
			string path = LocalPath(url);
			if (path != null && File.Exists(path))
				mBytes = File.ReadAllBytes(path);
		}

		private static string LocalPath(string url)
		{
			const string kAssets = "!/assets/";
			if (url.StartsWith("jar:file://"))
			{
				int assets = url.IndexOf(kAssets);
				if (assets < 0)
					return null;
				string rel = url.Substring(assets + kAssets.Length);
				return Path.Combine(Engine.StreamingAssetsFolder, rel.Replace('/', Path.DirectorySeparatorChar));
			}
			if (url.StartsWith("file://"))
				return url.Substring("file://".Length);
			return null;
		}

		public bool isDone { get { return true; } }
		public string text { get { return Encoding.UTF8.GetString(mBytes); } }
	}
}
