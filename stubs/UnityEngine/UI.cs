// A plain stand-in for the Unity engine: the UI slider, text and button, and the events that the
// scene wires them to.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction ();
	public delegate void UnityAction<T0> (T0 arg0);

	public class UnityEvent
	{
		List<UnityAction> listeners = new List<UnityAction> ();

		public void AddListener (UnityAction call) { listeners.Add (call); }
		public void Invoke ()
		{
			foreach (UnityAction call in listeners.ToArray ())
				call ();
		}
	}

	public class UnityEvent<T0>
	{
		List<UnityAction<T0>> listeners = new List<UnityAction<T0>> ();

		public void AddListener (UnityAction<T0> call) { listeners.Add (call); }
		public void Invoke (T0 arg0)
		{
			foreach (UnityAction<T0> call in listeners.ToArray ())
				call (arg0);
		}
	}
}

namespace UnityEngine.UI
{
	public class Slider : Behaviour
	{
		public class SliderEvent : UnityEvent<float> { }

		public float minValue, maxValue = 1;
		public RectTransform handleRect;
		public SliderEvent onValueChanged = new SliderEvent ();
		float current;

		/// <summary>Clamped to the range; a change invokes onValueChanged.</summary>
		public float value
		{
			get { return current; }
			set
			{
				value = Mathf.Clamp (value, minValue, maxValue);
				if (value == current)
					return;
				current = value;
				onValueChanged.Invoke (value);
			}
		}
	}

	public class Text : Behaviour
	{
		public string text = "";
	}

	public class Button : Behaviour
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent ();
	}
}
