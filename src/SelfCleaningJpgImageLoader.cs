/*
 * JPEG loader variant that clears the Image's sprite whenever the component is disabled.
 */
using UnityEngine;

public class SelfCleaningJpgImageLoader : JpegImageLoader
{
    void OnDisable()
    {
        CleanUp();
    }
}
