/*
 * Shows a tutorial speech popup configured from CutSceneManager's scenario data on enable. It
 * picks the character graphic, sets the text through a localization term or a marked raw string,
 * and chooses how the popup is dismissed. When blocking, the next button is shown, or, with no
 * button, a finished first touch recycles the popup. Otherwise the popup waits for the
 * TutorialStepDone message.
 */
using System.Collections;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using Prime31;
using UnityEngine;
using SharedCore;

public class TutorialPopup: MonoBehaviour
{
	public string nonLocalizedPrefix = "[!]";
	public GameObject dozerVisible;
	public GameObject breckyVisible;
	public GameObject rudyVisible;
	public GameObject frankVisible;
	public GameObject fritzVisible;
	public GameObject gregVisible;
	public GameObject nextButton;
	public Localize LocalizeText;
	public Text textUI;
	public TextMeshProUGUI textTMP;

	private bool blockNextStep = false; //this is the opposite of the field in the cutScene script
	
	/// <summary>
	/// Records whether the TutorialStepDone listener was added, so Unregister removes it at most
	/// once, whether the popup is dismissed or disabled.
	/// </summary>
	private bool registered;
	
	void OnEnable()
	{
		// The darkener is checked only after a one-frame delay, not at enable time.
		StartCoroutine( HiLightNextFrame() );
		string character = CutSceneManager.Instance._scenarioTempData["CharacterName"].ToString().ToLower();
		string sayTextKey = CutSceneManager.Instance._scenarioTempData["LocalizationText"].ToString();
		// The scenario data must hold CharacterName, LocalizationText and BlockNextStep, the last
		// as a boxed bool.
		blockNextStep = (bool)CutSceneManager.Instance._scenarioTempData["BlockNextStep"];

		DisplayCharacter(character);
		SetLocalizationText(sayTextKey);

		if( nextButton )
		{
			nextButton.SetActive (blockNextStep); //hide if tutorial should perform blocking
		}
		registered = !blockNextStep;
		if ( !blockNextStep )
		{
			Messenger.AddListener( "TutorialStepDone", DismissTutorial ); //this will be invoked when the tutorial step should end
    	}
	}

	IEnumerator HiLightNextFrame()
	{
		yield return 0;
		if( Darkener.m.IsActive )
		{
			Darkener.m.hiLightObject( this.gameObject );
		}
	}
	
	void Unregister()
	{
	    if( registered )
	    {
    	    Messenger.RemoveListener("TutorialStepDone", DismissTutorial);
	    }
	    registered = false;
	}

    void OnDisable ()
    {
    	Unregister();
    }
    
    public void DismissTutorial ()
    {
    	Unregister();
    	this.gameObject.Recycle();
    }

	void DisplayCharacter(string character)
	{
		// The name is lower-cased before comparison, so at most one graphic is shown and an
		// unknown name hides them all.
		if(dozerVisible != null)
			dozerVisible.SetActive(character == "dozer");
		if(breckyVisible != null)
			breckyVisible.SetActive(character == "brecky");
		if(rudyVisible != null)
			rudyVisible.SetActive(character == "rudy");
		if(frankVisible != null)
			frankVisible.SetActive(character == "frank");
		if(fritzVisible != null)
			fritzVisible.SetActive(character == "fritz");
		if(gregVisible != null)
			gregVisible.SetActive(character == "greg");
	}

	private void SetLocalizationText(string sayTextKey) {

		// Without a known term or a Localize component, the raw key is shown after
		// nonLocalizedPrefix; for example, key Intro_1 displays as [!]Intro_1.
		if(LocalizationManager.GetTermData(sayTextKey) == null || !LocalizeText) {

			if(LocalizeText)
			{
				LocalizeText.enabled = false;
			}
			if(textUI)
			{
				textUI.text = nonLocalizedPrefix + sayTextKey;
			}
			if(textTMP)
			{
				textTMP.text = nonLocalizedPrefix + sayTextKey;
			}
		} else {

			LocalizeText.enabled = true;
			LocalizeText.Term = sayTextKey;
			LocalizeText.OnLocalize(true);
		}
	}
	
	void Update () {
		if( nextButton == null && blockNextStep )
		{
			// Only the first live touch is checked, and the popup is recycled in the frame that
			// touch's phase is Ended.
			if( TouchKitLite.instance.liveTouches.Count > 0 && TouchKitLite.instance.liveTouches[0].phase == TouchPhase.Ended )
			{
				this.gameObject.Recycle();
			}
		}
	}
	
}
