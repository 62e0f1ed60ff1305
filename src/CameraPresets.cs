/*
 * Four camera presets: three sizes plus Norvedex.
 */
using UnityEngine;

public enum CameraPresets
{
    Small,
    Medium,
    Large,
    Norvedex
}
