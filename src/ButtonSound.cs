/*
 * Plays the "button_press" sound through AudioAssistant whenever the required Button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof (Button))]
public class ButtonSound : MonoBehaviour
{
	private void Start()
	{
		GetComponent<Button>().onClick.AddListener(OnClick);
	}

	public void OnClick()
	{
		AudioAssistant.Shot("button_press");
	}
}
