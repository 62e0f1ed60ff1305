using UnityEngine;
using UnityEngine.UI;

public class BoostMeterIcon : MonoBehaviour
{
    public GameObject[] iconParticles;


    /// <summary>
    /// Disable boost icon particles.
    /// </summary>
    public void AnimationDisableParticles()
    {
        // Every entry must be assigned; an empty array does nothing.
        for (var i = 0; i < iconParticles.Length; i++)
        {
            iconParticles[i].SetActive(false);
        }
    }

    /// <summary>
    /// Enable boost icon particles.
    /// </summary>
    public void AnimationEnableParticles()
    {
        for (var i = 0; i < iconParticles.Length; i++)
        {
            iconParticles[i].SetActive(true);
        }
    }
}
