// Stand-in for the Unity engine: the uGUI components used (Text, Button); nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text { get; set; } = "";
	}

	public class Button : MonoBehaviour
	{
		// Listeners added by code are not copied by Instantiate, as in Unity.
		[field: NonSerialized]
		public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

		public class ButtonClickedEvent
		{
			private readonly List<Action> _listeners = new List<Action>();

			public void AddListener(Action call) => _listeners.Add(call);

			// What a tap on the button runs.
			public void Invoke()
			{
				foreach (Action call in _listeners.ToArray())
					call();
			}
		}
	}
}
