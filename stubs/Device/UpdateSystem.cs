// Stand-in for the content update system (downloads of new data bundles): the game's data is all here, so
// when it starts it finds no download needed and reports Finished through StateChangeHandler. Handlers of
// objects already destroyed are passed over.
using System;
using UnityEngine;

public class UpdateSystem : MonoBehaviour
{
	public enum UpdateState
	{
		DownloadBundle,
		Error,
		Finished
	}

	public class StateChangeEventArgs : EventArgs
	{
		public StateChangeEventArgs(UpdateState state)
		{
			State = state;
		}

		public UpdateState State { get; private set; }
	}

	public static event EventHandler<StateChangeEventArgs> StateChangeHandler;

	private void Start()
	{
		SetState(UpdateState.Finished);
	}

	private void SetState(UpdateState state)
	{
		if (StateChangeHandler == null)
		{
			return;
		}
		StateChangeEventArgs args = new StateChangeEventArgs(state);
		foreach (EventHandler<StateChangeEventArgs> handler in StateChangeHandler.GetInvocationList())
		{
			UnityEngine.Object owner = handler.Target as UnityEngine.Object;
			if (handler.Target is UnityEngine.Object && owner == null)
			{
				StateChangeHandler -= handler;
				continue;
			}
			handler(this, args);
		}
	}
}
