using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorsaNix.Foundation
{
	/// <summary>
	/// Calls queued from any thread, such as the socket threads, run in their order on the main
	/// thread, in Update.
	/// </summary>
	public class EventManager : MonoBehaviour
	{
		public static EventManager Instance;

		readonly Queue<Action> _queuedEvents = new Queue<Action>();

		void Awake()
		{
			Instance = this;
		}

		public void QueueEvent(Action action)
		{
			lock (_queuedEvents)
			{
				_queuedEvents.Enqueue(action);
			}
		}

		public void QueueEvent<T>(Action<T> action, T value)
		{
			QueueEvent(() => action(value));
		}

		void Update()
		{
			while (true)
			{
				Action action;
				lock (_queuedEvents)
				{
					if (_queuedEvents.Count == 0)
						return;
					action = _queuedEvents.Dequeue();
				}
				action();
			}
		}
	}
}
