// Stand-in for Unity's Behaviour (UnityEngine): a component that can be enabled or disabled.
using System;

namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool mEnabled = true;

		public bool enabled
		{
			get { return mEnabled; }
			set
			{
				if (mEnabled == value)
					return;
				mEnabled = value;
				Lifecycle.EnabledChanged(this);
			}
		}
	}
}
