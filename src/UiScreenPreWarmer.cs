/*
 * Prewarms UI panels once, when the loading-screen intro finishes. Each listed panel in turn is
 * moved far off-screen, activated for one frame, then deactivated and moved back. The listener is
 * removed on first use when panels exist, and the flag stops later messages from running it again.
 * Awake stores the latest instance in a static field.
 */
using System.Collections;
using UnityEngine;
using SharedCore;

public class UiScreenPreWarmer : MonoBehaviour
{
	public GameObject[] PanelsToPrewarmOnLoadScreen;

	public static UiScreenPreWarmer Instance;

	private bool _cpanelsLoadingScreenWarmed;


	void OnEnable()
	{
		Messenger.AddListener(LoadingScreenIntroBehaviour.LoadingScreenIntroFinished, PrewarmCPanelsOnLoadingScreen);
	}


	void OnDisable()
	{
		Messenger.RemoveListener(LoadingScreenIntroBehaviour.LoadingScreenIntroFinished, PrewarmCPanelsOnLoadingScreen);
	}
	
	
	private void PrewarmCPanelsOnLoadingScreen()
	{
		if (!_cpanelsLoadingScreenWarmed)
		{
			if (PanelsToPrewarmOnLoadScreen != null && PanelsToPrewarmOnLoadScreen.Length > 0)
			{
				Messenger.RemoveListener(LoadingScreenIntroBehaviour.LoadingScreenIntroFinished, PrewarmCPanelsOnLoadingScreen);
				
				StartCoroutine(EnablePrewarmedCpanels());
			}

			_cpanelsLoadingScreenWarmed = true;
		}
	}
	
	
	private IEnumerator EnablePrewarmedCpanels()
	{
		for (int i = 0; i < PanelsToPrewarmOnLoadScreen.Length; i++)
		{
			Vector3 cachedLocation = PanelsToPrewarmOnLoadScreen[i].transform.position;
			// The distant position keeps the activated panel out of view during its frame.
			PanelsToPrewarmOnLoadScreen[i].transform.position = new Vector3(99999f, 99999f, -99999);
			PanelsToPrewarmOnLoadScreen[i].gameObject.SetActive(true);

			// Waiting one frame keeps the panel active for a full frame before it is hidden again.
			yield return null;

			PanelsToPrewarmOnLoadScreen[i].gameObject.SetActive(false);
			PanelsToPrewarmOnLoadScreen[i].transform.position = cachedLocation;
		}
	}


	private void Awake()
	{
		Instance = this;
	}
}
