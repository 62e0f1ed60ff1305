// Stand-in for ProCamera2D (Com.LuisPedroFonseca.ProCamera2D): the 2D camera rig and its shake extension. The
// shake moves and turns the camera's object about where it stood, fading out over its duration.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
	public class ProCamera2D : MonoBehaviour
	{
		static ProCamera2D instance;
		Camera gameCamera;

		public static ProCamera2D Instance => instance ? instance : (instance = FindObjectOfType<ProCamera2D>());

		// The camera on the rig's object.
		public Camera GameCamera => gameCamera ? gameCamera : (gameCamera = GetComponent<Camera>());

		void Awake() => instance = this;
	}

	public class ShakePreset : ScriptableObject
	{
		public float Duration = 0.5f;
		public Vector2 Strength = new Vector2(10f, 10f);
		public int Vibrato = 10;
		public float Randomness = 0.1f;
		public float InitialAngle = -1f;
		public Vector3 Rotation;
		public float Smoothness = 0.1f;
	}

	public class ProCamera2DShake : MonoBehaviour
	{
		static ProCamera2DShake instance;

		public static ProCamera2DShake Instance => instance ? instance : (instance = FindObjectOfType<ProCamera2DShake>());

		// The named presets (set up in the scene).
		public List<ShakePreset> ShakePresets = new List<ShakePreset>();

		bool shaking;
		Vector3 restPosition;
		Quaternion restRotation;

		void Awake() => instance = this;

		public void ShakeUsingPreset(string presetName)
		{
			var preset = ShakePresets.Find(p => p && p.name == presetName);
			if (!preset) { Debug.LogWarning("No shake preset named " + presetName); return; }
			Shake(preset.Duration, preset.Strength, preset.Vibrato, preset.Randomness, preset.InitialAngle, preset.Rotation, preset.Smoothness);
		}

		public void Shake(float duration, Vector2 strength, int vibrato, float randomness, float initialAngle, Vector3 rotation, float smoothness)
		{
			StopAllCoroutines();
			if (!shaking) { restPosition = transform.localPosition; restRotation = transform.localRotation; }
			StartCoroutine(Shaking(duration, strength, Mathf.Max(1, vibrato), randomness, initialAngle, rotation, smoothness));
		}

		// The camera swings to the opposite side (give or take the randomness) vibrato times, each swing smaller.
		IEnumerator Shaking(float duration, Vector2 strength, int vibrato, float randomness, float initialAngle, Vector3 rotation, float smoothness)
		{
			shaking = true;
			float angle = initialAngle >= 0f ? initialAngle : Random.Range(0f, 360f), next = 0f;
			Vector3 offset = Vector3.zero, target = Vector3.zero, turn = Vector3.zero;
			for (float t = 0f; t < duration; t += Time.deltaTime)
			{
				float left = 1f - t / duration;
				if (t >= next)
				{
					next += duration / vibrato;
					angle += 180f + Random.Range(-randomness, randomness) * 360f;
					float a = angle * Mathf.Deg2Rad, side = Mathf.Sin(a);
					target = new Vector3(Mathf.Cos(a) * strength.x, side * strength.y) * left;
					turn = rotation * (side * left);
				}
				offset = Vector3.Lerp(offset, target, smoothness > 0f ? Time.deltaTime / smoothness : 1f);
				transform.localPosition = restPosition + offset;
				transform.localRotation = restRotation * Quaternion.Euler(turn);
				yield return null;
			}
			transform.localPosition = restPosition;
			transform.localRotation = restRotation;
			shaking = false;
		}
	}
}
