// Stand-in for UnityEngine (UI): the selectable controls. A click the host feeds through IPointerClickHandler acts as on a device:
// a button invokes onClick, a toggle flips isOn, when the control is active, enabled and interactable.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;

		protected bool CanTakeClick(PointerEventData eventData) =>
			isActiveAndEnabled && interactable && eventData.button == PointerEventData.InputButton.Left;
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (CanTakeClick(eventData)) onClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		bool on;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn
		{
			get => on;
			set { if (on == value) return; on = value; onValueChanged.Invoke(value); }
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (CanTakeClick(eventData)) isOn = !isOn;
		}
	}

	public class Slider : Selectable
	{
		/// <summary>
		/// In this stub the value is a plain property: unlike Unity's Slider, it is not clamped to
		/// minValue and maxValue, and setting it raises no onValueChanged event.
		/// </summary>
		public float value { get; set; }
	}

	public class Scrollbar : Selectable
	{
		float size0 = 0.2f;
		public float size { get => size0; set => size0 = Mathf.Clamp01(value); }
	}

	public class InputField : Selectable
	{
		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }
		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		string current = "";
		public SubmitEvent onEndEdit = new SubmitEvent();
		public OnChangeEvent onValueChanged = new OnChangeEvent();

		public string text
		{
			get => current;
			set { value = value ?? ""; if (current == value) return; current = value; onValueChanged.Invoke(value); }
		}

		/// <summary>Host feed: a person types text into the field and leaves it.</summary>
		public void EnterText(string typed)
		{
			text = typed;
			onEndEdit.Invoke(text);
		}
	}

	public class Dropdown : Selectable
	{
		[Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		public class OptionData
		{
			public string text;
			public OptionData(string text) { this.text = text; }
		}

		int value0;
		public Text captionText;
		public DropdownEvent onValueChanged = new DropdownEvent();
		public List<OptionData> options { get; set; } = new List<OptionData>();

		public int value
		{
			get => value0;
			set
			{
				value = Mathf.Clamp(value, 0, Math.Max(0, options.Count - 1));
				if (value0 == value) return;
				value0 = value;
				RefreshShownValue();
				onValueChanged.Invoke(value);
			}
		}

		public void ClearOptions() { options.Clear(); value0 = 0; RefreshShownValue(); }

		public void AddOptions(List<string> names)
		{
			foreach (var n in names) options.Add(new OptionData(n));
			RefreshShownValue();
		}

		public void RefreshShownValue()
		{
			if (captionText != null) captionText.text = value0 < options.Count ? options[value0].text : "";
		}
	}
}
