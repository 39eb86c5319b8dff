// Stand-in for java.io.File as src reaches it (getPath).
namespace AndroidJava
{
	internal class File
	{
		private readonly string mPath;

		public File(string path)
		{
			mPath = path;
		}

		public string getPath()
		{
			return mPath;
		}
	}
}
