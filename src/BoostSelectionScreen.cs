/*
 * A MonoBehaviour whose Start and Update methods are both empty.
 */
using UnityEngine;

public class BoostSelectionScreen : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
    }
}
