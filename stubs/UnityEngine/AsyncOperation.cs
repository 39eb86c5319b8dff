// Stand-in for Unity's AsyncOperation (UnityEngine): done once the work it stands for has run
// (unloading at once, a level load at the end of the frame).
using System;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool mDone;

		internal AsyncOperation(bool done) { mDone = done; }

		public bool isDone { get { return mDone; } }
	}
}
