/*
 * Static wrappers that forward camera shake requests to the ProCamera2D shake singleton, either by
 * preset name or by explicit preset values.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

public static class CameraHelper 
{
	public static string OnCameraShake
	{
		// Builds the message name from the full type name of string, so the result is
		// "System.String.OnCameraShake".
		get	{	return typeof(string) + ".OnCameraShake";	}
	}

	public static void ShakeUsingPreset(CameraPresets magnitude)
	{ 
		ProCamera2DShake.Instance.ShakeUsingPreset(magnitude.ToString());
	}
	public static void ShakeUsingPreset(string preset)
	{ 
		ProCamera2DShake.Instance.ShakeUsingPreset(preset);
	}
    public static void Shake(ShakePreset preset)
    {
        ProCamera2DShake.Instance.Shake(preset.Duration, preset.Strength, preset.Vibrato, preset.Randomness, preset.InitialAngle, preset.Rotation, preset.Smoothness);
    }
}
