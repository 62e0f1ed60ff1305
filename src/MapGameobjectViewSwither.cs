using UnityEngine;

public class MapGameobjectViewSwither : MonoBehaviour
{
	/// <summary>
	///  SetActive(true) when component enabled
	/// </summary>
	public GameObject[] EnableWhenActive;

	/// <summary>
	///  SetActive(false) when component enabled
	/// </summary>
	public GameObject[] EnableWhenInActive;

	public void OnEnable()
	{
		TurnSwitch(true);
	}

	public void OnDisable()
	{
		TurnSwitch(false);
	}

	/// <summary>
	/// Both arrays must be assigned with no null entries. Enabling shows the first set and hides
	/// the second, and disabling reverses both.
	/// </summary>
	private void TurnSwitch(bool isOn)
	{
		for(int i = 0; i < EnableWhenActive.Length; i++)
		{
			EnableWhenActive[i].SetActive(isOn);
		}

		for(int i = 0; i < EnableWhenInActive.Length; i++)
		{
			EnableWhenInActive[i].SetActive(!isOn);
		}
	}

}
