// Stand-in for Unity's TextAsset (UnityEngine): a text file loaded from Resources.
using System;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal byte[] mBytes = new byte[0];

		private TextAsset() { Engine.RegisterOther(this); }

		public string text { get { return Encoding.UTF8.GetString(mBytes); } }
		public override string ToString() { return text; }
	}
}
