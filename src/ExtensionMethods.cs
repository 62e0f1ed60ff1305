using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Small helpers the board, its chips and the level editor share.
/// </summary>
public static class ExtensionMethods
{
	static readonly JsonSerializerSettings DeepCopySettings = new JsonSerializerSettings
	{
		TypeNameHandling = TypeNameHandling.Auto,
		ObjectCreationHandling = ObjectCreationHandling.Replace,
		ReferenceLoopHandling = ReferenceLoopHandling.Ignore
	};

	/// <summary>
	/// A copy made through the level-file serializer: whatever a level file keeps is copied, the
	/// rest (JsonIgnore, NonSerialized) is left at its default.
	/// </summary>
	public static T DeepCopy<T>(this T source)
	{
		if (source == null)
			return default(T);
		var json = JsonConvert.SerializeObject(source, typeof(T), DeepCopySettings);
		return JsonConvert.DeserializeObject<T>(json, DeepCopySettings);
	}

	/// <summary>
	/// The value of the public field or property with this name, or null when there is none.
	/// </summary>
	public static object GetMemberByName(this object target, string memberName)
	{
		var type = target.GetType();
		var field = type.GetField(memberName, BindingFlags.Instance | BindingFlags.Public);
		if (field != null)
			return field.GetValue(target);
		var property = type.GetProperty(memberName, BindingFlags.Instance | BindingFlags.Public);
		return property != null && property.GetIndexParameters().Length == 0 ? property.GetValue(target, null) : null;
	}

	public static int ToInt(this string text, int defaultValue = 0)
	{
		int value;
		return int.TryParse(text, out value) ? value : defaultValue;
	}

	/// <summary>
	/// Reparents and keeps the object's own local scale.
	/// </summary>
	public static void SetParentNoScale(this Transform transform, Transform parent, bool worldPositionStays = true)
	{
		var scale = transform.localScale;
		transform.SetParent(parent, worldPositionStays);
		transform.localScale = scale;
	}

	public static Color SetAlpha(this Color color, float alpha)
	{
		return new Color(color.r, color.g, color.b, alpha);
	}

	/// <summary>
	/// Swaps the named clips of the animator's controller through an override controller, made
	/// on the first call and reused after.
	/// </summary>
	public static void ReplaceClips(this Animator animator, Dictionary<string, AnimationClip> clips, ref AnimatorOverrideController overrideController)
	{
		if (overrideController == null)
			overrideController = new AnimatorOverrideController(animator.runtimeAnimatorController);
		foreach (var clip in clips)
		{
			if (clip.Value != null)
				overrideController[clip.Key] = clip.Value;
		}
		animator.runtimeAnimatorController = overrideController;
	}

	/// <summary>
	/// Types deriving from T in T's assembly, by name.
	/// </summary>
	public static Type[] DerivedTypes<T>(bool includeAbstract, bool includeSelf)
	{
		return typeof(T).Assembly.GetTypes()
			.Where(t => typeof(T).IsAssignableFrom(t) && (includeSelf || t != typeof(T)) && (includeAbstract || !t.IsAbstract))
			.OrderBy(t => t.Name)
			.ToArray();
	}
}
