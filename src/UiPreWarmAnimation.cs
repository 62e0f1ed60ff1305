/*
 * Samples legacy Animation components when a loading-screen-finished or title-play-button-shown
 * message arrives, listening only while enabled. WarmUp forwards to WarmUp2, which walks the
 * direct children from last to first. For each child that has children of its own, and when
 * preWarmAnimation is set, it samples every active Animation anywhere under this object. The same
 * components can therefore be sampled once per such child.
 */
using SharedCore;
using UnityEngine;

public class UiPreWarmAnimation : MonoBehaviour
{
    public bool preWarmAnimators;
    public bool preWarmAnimation = true;
    void OnEnable()
	{
		Messenger.AddListener("LoadingScreen.OnLoadingScreenFinished", WarmUp);
        Messenger.AddListener("TitlePlayButtonShown", WarmUp);
    }
	
	void OnDisable()
	{
		Messenger.RemoveListener("LoadingScreen.OnLoadingScreenFinished", WarmUp);
        Messenger.RemoveListener("TitlePlayButtonShown", WarmUp);
    }
	
	private void WarmUp()
	{
        WarmUp2();
	}

    private void WarmUp2()
    {
        if (preWarmAnimation || preWarmAnimators)
        {
            int count = 0;
            for (int i = (this.transform.childCount - 1); i >= 0; i--)
            {
                Transform child = this.transform.GetChild(i);

				if (child.childCount > 0)
				{
                    if (preWarmAnimation)
                    {
                        var anims = GetComponentsInChildren<Animation>();
                        for (int a = 0; a < anims.Length; a++)
                        {
                            if (anims[a] != null)
                            {
                                if (anims[a].gameObject.activeInHierarchy)
                                {
                                    // Sample applies the animation's current state once without
                                    // playing it.
                                    anims[a].Sample();
                                    count++;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    void Start()
    {
    }

}
