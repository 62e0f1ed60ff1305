/*
 * Drives the map's region progress HUD. Awake publishes the instance through the static m. The
 * Init coroutine waits until the profile, the map camera and a regions assistant with at least two
 * regions exist, then StartState applies the camera's region and zoom. The map then calls
 * MapStartedZooming and MapStartedRegionChange, and both go through SetMenuQuick. For zoom 1
 * (world) SetMenuQuick hides the region view and brings up the top bar. For zoom 0 (region) it
 * removes the top bar and runs RegionBarOn, which refills progress, stamps, unlock state, titles
 * and stars. Camera input is blocked during each switch and re-enabled by a delayed inputOn.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine.UI;

public class RegionProgress : MonoBehaviour {

	[Header("Animators")] [Space(10)]
	public Animator MenuController;
	public Animator MenuStatesControler;

	[Header("Flags")] [Space(10)]
	public bool arrowsEnabled;
	public bool detailViewEnabled;
	public bool stampChallengeEnabled;
	public bool stampTreeEnabled;

	[Space(10)]
	public GameObject RegionBar;
	public Transform RegionScrollParent;
	public TextMeshProUGUI regionTitle;
	public Localize[] regionTitles;
	public TextMeshProUGUI regionTitlePerfected;
	public TextMeshProUGUI[] progressPercent;
	public Scrollbar progressScrollBar;

	public GameObject buttonNextRegion;
	public GameObject buttonPrevRegion;

	[Header("Normal view")] [Space(10)]
	public GameObject stampChallenge; // image,  full alpha if perfected
	public GameObject stampChallengeLit;

	public GameObject stampTree; // image,  full alpha if perfected
	public GameObject stampTreeLit;

	[Header("Normal view, perfected")]	[Space(10)]

	public GameObject panelNormal;
	public GameObject panelPerfected;
	public Image fillImage;
	public Sprite fillNormal;
	public Sprite fillPerfected;

	[Space(10)] [Header("Detail View")]

	public GameObject detailsChallenge;
	public GameObject detailsTree;

	public float TopBarDisableDelay = 0.4f;
	public float detailViewYoffset = -292f;
	public float animatedStartY = -140f;
	/// <summary>
	/// True while the detail view is open; toggled only by detailButtonPressed, and only when zoom
	/// is 0.
	/// </summary>
	bool detail;
	/// <summary>
	/// Last progress shown, treated by setVisibleProgress as a fraction where 1 means complete;
	/// animateProgress starts from it.
	/// </summary>
	float percentProgress;

	[Header("Localize text")]
	[Space(10)]
	public string regionString = "Region ";


	[HideInInspector]
	public static RegionProgress m;

	[HideInInspector]
	public int currentRegion = -1;

	[Header("Stars")]
	public TextMeshProUGUI starCounter;

	/// <summary>
	/// inInit keeps a second Init from running alongside the first. initDone blocks the map
	/// callbacks until StartState has run. zoom is the last zoom SetMenuQuick applied, with -1
	/// meaning none, so the first SetMenuQuick call is never skipped.
	/// </summary>
	private bool inInit = false;
	private bool initDone = false;
	int zoom = -1;

	/// <summary>
	/// Features switched off in the inspector have their stamps, detail panels and arrows hidden
	/// here; null references are skipped.
	/// </summary>
	void Awake() {

		m = this;

		if (!stampChallengeEnabled) {
			if(stampChallenge)
				stampChallenge.SetActive(false);
			if(detailsChallenge)
				detailsChallenge.SetActive(false);
		}

		if (!stampTreeEnabled) {
			if(stampTree)
				stampTree.SetActive(false);
			if(detailsTree)
				detailsTree.SetActive(false);
		}

		if (!arrowsEnabled) {
			if(buttonNextRegion)
				buttonNextRegion.SetActive(false);

			if(buttonPrevRegion)
				buttonPrevRegion.SetActive(false);
		}
	}





	// Use this for initialization
	void Start () {
		// On first activation OnEnable has already started Init, so this second Init sees inInit
		// set and exits at once.
		StartCoroutine(Init());
	}

	// Update is called once per frame
	void Update () {

	}

	void OnEnable() {
		StartCoroutine(Init());
	}

	// Disabling stops the coroutines, an Init still waiting among them: the next OnEnable starts it again.
	void OnDisable() {
		inInit = false;
	}

	public void reInit() {

		// A zoom of 0 is forgotten so StartState's SetMenuQuick shows the region view again; a
		// zoom of 1 is kept, so an already applied world view is not re-triggered.
		if (zoom != 1)
			zoom = -1;

		StartState();
	}

	IEnumerator Init() {

		if (inInit) {
			yield break;
		}

		inInit = true;

		// Both bars are hidden and the scroll parent parked at animatedStartY before any waiting,
		// so nothing shows until the map data is ready.
		TopBarOff();
		RegionBar.SetActive(false);
		Vector3 detailPos = RegionScrollParent.localPosition;
		detailPos.y =  animatedStartY;
		RegionScrollParent.localPosition = detailPos;

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		// Polls once per frame in a fixed order: the local profile, this object being active, the
		// map camera, then the regions assistant.
		while (MonoService<ProfileAssistant>.Instance.LocalProfile == null) {
			yield return null;
		}

		yield return null;
		yield return null;

		while (!gameObject.activeInHierarchy) {
			yield return null;
		}

		while (MapAssistant.Camera == null) {
			yield return null;
		}

		while (RegionsAssistant.Instance == null) {
			yield return null;
		}

		// (an event map's single region is left for the main map's, which loads after the event map is gone)
		while (RegionsAssistant.Instance == null || RegionsAssistant.Instance.Regions.Length < 2) {
			yield return null;
		}

		yield return null;
		yield return null;

		// The bar hidden above comes back also when the zoom is the one the HUD was last set for (the map shown again).
		reInit();

		inInit = false;
	}



	protected void StartState() {
	
		// A negative camera region is raised to 0; for example, -1 gives region 0.
		currentRegion = Mathf.Max(0, MapAssistant.Camera.CurrentRegion);
		initDone = true;
		
		int useZoom = MapAssistant.Camera.curZoom;
		// Any zoom outside 0..1 is pinned to the nearer end; for example, 3 becomes 1 and -2
		// becomes 0.
		useZoom = Mathf.Clamp(useZoom, 0, 1);

		if (useZoom == 0) {
			MonoService<UIAssistant>.Instance.ShowPage("MapScreenWorldViewProgressUI");
		}

		SetMenuQuick(true, useZoom, false);
	}



	public void MapStartedRegionChange(int newRegion) {

		if (!initDone)
			return;

		// An open region view is hidden first; SetMenuQuick below shows it again for the new
		// region, because regionChange bypasses its same-zoom check.
		if (zoom == 0) {
			MenuController.SetTrigger("HideRegionView");
		}

		currentRegion = newRegion;

		percentProgress = getProgress();

		// A region change always targets zoom 0, so clouds are told to zoom only when the stored
		// zoom is something else.
		int useZoom = 0;

		if (CloudManager.m != null) {
			if (useZoom != zoom)
				CloudManager.m.MapStartedZooming(useZoom);
		
			CloudManager.m.MapStartRegionChange(newRegion);
		}

		if (BirdManager.m != null) {
			BirdManager.m.SetSpawnBirdDelay(1f);
		}

		SetMenuQuick(true, useZoom, false, true);
	}

	public void MapStartedZooming(int zoomingIn) { //makes top bar appear and plays
		
		if(!initDone)
			return;

		// Clouds get the raw zoomingIn, compared with the stored zoom before clamping.
		if (CloudManager.m != null && zoomingIn != zoom) {
			CloudManager.m.MapStartedZooming(zoomingIn);
		}

		if (BirdManager.m != null) {
			BirdManager.m.SetSpawnBirdDelay(1f);
		}

		zoomingIn = Mathf.Clamp(zoomingIn, 0, 1);

		SetMenuQuick(false, zoomingIn, false);
	}






	public void ButtonNextRegion() {
	}






	public void ButtonPreviousRegion() {
	}



	public void detailButtonPressed() {

		if(!detailViewEnabled)
			return;

		if (!initDone)
			return;


		//restrict
		int buttonCount = 0;
		int buttonCountDone = 0;

		if (stampChallengeEnabled)
			buttonCount++;

		if (stampTreeEnabled)
			buttonCount++;

		if (cherryComplete())
			buttonCountDone++;
		if (challengeComplete())
			buttonCountDone++;
		if (treeComplete())
			buttonCountDone++;


		if(buttonCountDone >= buttonCount)
			return;

	
		// The detail view toggles only in the region view, and camera input stays blocked for as
		// long as it is open.
		if (zoom == 0) {
			detail = !detail;
		
			MapAssistant.Camera.DisableAllInput = detail;

			// The scroll parent's local position is captured before the animator triggers and
			// written back after them.
			Vector3 reset = RegionScrollParent.localPosition;

			if (detail) {
				MenuController.SetTrigger("ShowDetailView");
			
				if (arrowsEnabled) {
					buttonNextRegion.SetActive(false);
					buttonPrevRegion.SetActive(false);
				}
			} else {
				MenuController.SetTrigger("HideDetailView");
			
				if (arrowsEnabled) {
					buttonNextRegion.SetActive(true);
					buttonPrevRegion.SetActive(true);
				}
			}

			RegionScrollParent.localPosition = reset;
		}
	}


	/// <summary>
	/// Input is handed back to the camera 0.5 s after the top bar page is shown.
	/// </summary>
	private void TopBarOn() {
		MonoService<UIAssistant>.Instance.ShowPage("MapScreenTopBar", false, true);

		StartCoroutine(inputOn(0.5f));
	}
	
	private void TopBarOff() {
		MonoService<UIAssistant>.Instance.ShowPage("MapScreenWorldViewProgressUI", false, true);
	}

	/// <summary>
	/// After the optional delay, activates the bar and refills its data. fillRegionData stops every
	/// coroutine on this component, so inputOn is started only after that call. It then fills the
	/// details if that view is open and triggers the region view. Camera input comes back 0.4 s
	/// later.
	/// </summary>
	IEnumerator RegionBarOn(float delay = 0f) {

		if (delay > 0f)
			yield return new WaitForSeconds(delay);

		RegionBar.SetActive(true);

		fillRegionData(true);

		if (detail)
			fillRegionDetails();

		RegionBar.SetActive(true);
	
		MenuController.SetTrigger("ShowRegionView");

		StartCoroutine(inputOn(0.4f));

	}

	IEnumerator inputOn(float delay = 0f) {
	
		if(delay > 0f)
			yield return new WaitForSeconds(delay);

		MapAssistant.Camera.DisableAllInput = false;
	}

	IEnumerator DelayTurnOnTopbar(float delay) {
		yield return new WaitForSeconds(delay);

		TopBarOn();
	}

	// zoom 0 is closest (region) and 1 means zoomed out (world)
	void SetMenuQuick(bool instant, int zoomingIn, bool detailView, bool regionChange = false) {

		if(!initDone)
			return;

		// Skips when the requested zoom is already applied, unless a region change forces a
		// refresh.
		if (zoom == zoomingIn && !regionChange)
			return;

		zoom = zoomingIn;

		// Zoom 1 hides the region view and shows the top bar after TopBarDisableDelay (0.4 s by
		// default), which unblocks input 0.5 s later. Zoom 0 removes the top bar and starts
		// RegionBarOn after 0.35 s for a region change, or 0.25 s otherwise.
		if (zoomingIn != 0) {
			MenuController.SetTrigger("HideRegionView");

			MapAssistant.Camera.DisableAllInput = true;

			StartCoroutine(DelayTurnOnTopbar(TopBarDisableDelay));
		} else {
			TopBarOff();

			MapAssistant.Camera.DisableAllInput = true;

			if (regionChange) {
				StartCoroutine(RegionBarOn(0.35f));
			} else {
				StartCoroutine(RegionBarOn(0.25f));
			}
		}
	}








	void fillRegionDetails() {
	}


	public void showUnlockRegionAnim() {
		// Plays the unlock state, then resets UnlockLevel to 0.
		MenuStatesControler.Play("LockedToUnlocked");
		MenuStatesControler.SetInteger("UnlockLevel", 0);
	}


	void fillRegionData(bool instant = true) {

		float progress = 0f;

		progress = getProgress();

		// Stopping all coroutines also ends an Init that is still waiting, so inInit is cleared to
		// let a later OnEnable start Init again.
		StopAllCoroutines();
		inInit = false;

		// The animated count-up runs when instant is false or while the B key is held; otherwise
		// the value is shown at once and stored.
		if (!instant || Input.GetKey(KeyCode.B)) {
			StartCoroutine(animateProgress(progress));
		} else {
			setVisibleProgress(progress);
			percentProgress = progress;
		}

		if (stampChallengeEnabled && stampChallengeLit != null) {
			if (challengeComplete()) {
				stampChallengeLit.SetActive(true);
			} else {
				stampChallengeLit.SetActive(false);
			}
		}
		
		if (stampTreeEnabled && stampTreeLit != null) {
			if (treeComplete()) {
				stampTreeLit.SetActive(true);
			} else {
				stampTreeLit.SetActive(false);
			}
		}

		bool maxCompletedOnAvatarRegion = RegionsAssistant.Instance.IsMaxCompletedOnAvatarRegion();
		bool regionLocked = !RegionsAssistant.Instance.IsRegionUnlocked(currentRegion);
		bool inUnlockTransition = MapCamera.main.inRegionUnlockTransition;

		// UnlockLevel is chosen in this order. It is 0 during an unlock transition, for a locked
		// region, or for zero progress unless the avatar region is max-completed. It is 2, with
		// the perfected fill and the display pinned to 1, for progress of 1 or more. Otherwise it
		// is 1 with the normal fill; for example, 0.45 on an unlocked region gives 1.
		if (inUnlockTransition || regionLocked || (progress == 0f && !maxCompletedOnAvatarRegion)) {
			MenuStatesControler.SetInteger("UnlockLevel", 0);
		} else if(progress >= 1f) {
			MenuStatesControler.SetInteger("UnlockLevel", 2);
			fillImage.sprite = fillPerfected;
			setVisibleProgress(1f);
		} else {
			MenuStatesControler.SetInteger("UnlockLevel", 1);
			fillImage.sprite = fillNormal;
		}

		// Every non-null title gets the current region's localization key and is re-localized at
		// once.
		string key = Region.LocalizationKey(currentRegion);

		foreach (Localize localize in regionTitles) {
			if (localize) {
				localize.SetTerm(key, null);
				localize.OnLocalize(true);
			}
		}
		SetStarsCounter();
	}



	bool cherryComplete() {

		// An index past the region list counts as not complete; otherwise 60 or more collected
		// stars completes it.
		if (currentRegion >= RegionsAssistant.Instance.Regions.Length)
			return false;

		if (RegionsAssistant.Instance.Regions[currentRegion].StarsCollectedInThisRegion() >= 60)
			return true;

		return false;
	}

	bool challengeComplete() {

		return false;
	}

	bool treeComplete() {

		return false;
	}


	/// <summary>
	/// Moves linearly from percentProgress to the target as lerp gains Time.deltaTime each frame,
	/// so it takes about one second. It then pins the final value and stores it. For example, going
	/// from 0.2 to 0.8 shows about 0.5 after half a second.
	/// </summary>
	IEnumerator animateProgress(float finalPercent) {

		float lerp = 0f;
		
		float startPercent = percentProgress;
		float endPercent = finalPercent;
		
		yield return null;
		
		while (lerp < 1f) {
			
			lerp = Mathf.Clamp01(lerp);
			
			float percent = Mathf.Lerp(startPercent, endPercent, lerp);
			
			setVisibleProgress(percent);
			
			yield return null;
			
			lerp += Time.deltaTime; // seconds;
		}
		
		setVisibleProgress(finalPercent);
		
		percentProgress = finalPercent;

	}

	void setVisibleProgress(float percent) {

		string progressString;
		
		// The text shows whole percent truncated, and is blank at 1 or more; for example, 0.456
		// shows "45%". The scrollbar size takes the raw value.
		if (percent >= 1f ) {
			progressString = "";
		} else {
			progressString = ((int)(percent * 100)).ToString() + "%";
		}
		
		foreach (TextMeshProUGUI progPercent in progressPercent) {
			progPercent.text = progressString;
		}

		progressScrollBar.size = percent;
	}


	float getProgress() {
		// A missing region list or an out-of-range index gives 0 with a logged warning.
		if (RegionsAssistant.Instance.Regions == null || currentRegion >= RegionsAssistant.Instance.Regions.Length || currentRegion < 0) {
			Debug.LogWarning("WARNING! missing region data or non setup region. getProgress() " + currentRegion);
			return 0f;
		}

		return RegionsAssistant.Instance.Regions[currentRegion].GetCompletionPercent();
	}


	public void SetStarsCounter() {
	
		// Same bounds check as getProgress, but leaves the counter unchanged and logs nothing.
		if (RegionsAssistant.Instance.Regions == null || currentRegion >= RegionsAssistant.Instance.Regions.Length || currentRegion < 0) {
			return;
		}
	
		if (starCounter) {
			starCounter.text = RegionsAssistant.Instance.Regions[currentRegion].StarsCollectedInThisRegion() + "";
		}
	}

	public void ShowRegionProgressView() {
		MonoService<UIAssistant>.Instance.ShowPage("MapScreenRegionProgressView");
	}

	public void HideRegionProgressView() {
		MonoService<UIAssistant>.Instance.ShowPage("MapScreenTopBar");
	}


}
