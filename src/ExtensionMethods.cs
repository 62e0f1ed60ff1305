using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Small helpers the board, its chips and the level editor share.
/// </summary>
public static class ExtensionMethods
{
	/// <summary>
	/// A copy as a binary serializer's round trip makes it: every field, public or private, copied deep, but the
	/// [NonSerialized] ones, which are left at their default. Engine objects, types and delegates are shared.
	/// </summary>
	public static T DeepCopy<T>(this T source)
	{
		return (T)Copy(source, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
	}

	static object Copy(object value, Dictionary<object, object> copies)
	{
		if (value == null || value is string || value is UnityEngine.Object || value is MemberInfo || value is Delegate)
			return value;
		var type = value.GetType();
		if (type.IsPrimitive || type.IsEnum)
			return value;
		object copy;
		if (copies.TryGetValue(value, out copy))
			return copy;
		var array = value as Array;
		if (array != null)
		{
			var arrayCopy = (Array)array.Clone();
			copies[value] = arrayCopy;
			for (int i = 0; i < array.Length; i++)
				arrayCopy.SetValue(Copy(array.GetValue(i), copies), i);
			return arrayCopy;
		}
		copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
		copies[value] = copy;
		for (var t = type; t != null; t = t.BaseType)
			foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (!field.IsNotSerialized)
					field.SetValue(copy, Copy(field.GetValue(value), copies));
		return copy;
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

	/// <summary>
	/// Shuffles the list where it stands (Fisher-Yates) with the given random source.
	/// </summary>
	public static void RandomizeInPlace<T>(this IList<T> list, System.Random random)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = random.Next(i + 1);
			T item = list[i];
			list[i] = list[j];
			list[j] = item;
		}
	}

	/// <summary>
	/// The items in a random order drawn from the engine's random state.
	/// </summary>
	public static IEnumerable<T> RandomizeOrder<T>(this IEnumerable<T> source)
	{
		var list = source.ToList();
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T item = list[i];
			list[i] = list[j];
			list[j] = item;
		}
		return list;
	}

	/// <summary>
	/// Flies the object onto the target (following it) in duration seconds, growing to
	/// blockScaleFactorOnCome times its size on the way. For the last scaleDownDuration seconds it
	/// shrinks back to its own size, and onTrigger is called as that part begins.
	/// </summary>
	public static IEnumerator FlyTowardsAndScaleToTarget(this GameObject subject, Transform target, float duration, float blockScaleFactorOnCome = 1f, float scaleDownDuration = 0f, Action onTrigger = null)
	{
		Vector3 startPosition = subject.transform.position;
		Vector3 startScale = subject.transform.localScale;
		Vector3 grownScale = startScale * blockScaleFactorOnCome;
		float growDuration = Mathf.Max(0f, duration - scaleDownDuration);
		bool triggered = false;
		float time = 0f;
		while (subject && target && time < duration)
		{
			subject.transform.position = Vector3.Lerp(startPosition, target.position, time / duration);
			if (time < growDuration)
			{
				subject.transform.localScale = Vector3.Lerp(startScale, grownScale, time / growDuration);
			}
			else
			{
				if (!triggered)
				{
					triggered = true;
					if (onTrigger != null)
						onTrigger();
				}
				subject.transform.localScale = Vector3.Lerp(grownScale, startScale, (time - growDuration) / scaleDownDuration);
			}
			time += Time.smoothDeltaTime;
			yield return 0;
		}
		if (!triggered && onTrigger != null)
			onTrigger();
		if (subject && target)
		{
			subject.transform.position = target.position;
			subject.transform.localScale = startScale;
		}
	}

	/// <summary>
	/// An item picked with the engine's random state.
	/// </summary>
	public static T Random<T>(this IList<T> list)
	{
		return list[UnityEngine.Random.Range(0, list.Count)];
	}

	/// <summary>
	/// Page number page (from 0) of the list cut in pages of pageSize items; the last page may be shorter.
	/// </summary>
	public static List<T> GetPage<T>(this List<T> list, int page, int pageSize)
	{
		return list.Skip(page * pageSize).Take(pageSize).ToList();
	}

	public static string ToCsvString(this IEnumerable<string> values, string separator)
	{
		return string.Join(separator, values);
	}

	public static string NormalizeSlashes(this string path)
	{
		return path.Replace('\\', '/');
	}

	static readonly JsonSerializerSettings StringSerializerSettings = new JsonSerializerSettings
	{
		TypeNameHandling = TypeNameHandling.All,
		Converters = { new DelegateConverter() }
	};

	/// <summary>
	/// JSON text of a value with its types named; a delegate is written as its calls (method and target), so
	/// DeserializeFromString gives back a delegate that calls the same methods.
	/// </summary>
	public static string SerializeToString<T>(this T value)
	{
		return JsonConvert.SerializeObject(value, typeof(T), StringSerializerSettings);
	}

	public static T DeserializeFromString<T>(this string text)
	{
		return string.IsNullOrEmpty(text) ? default(T) : JsonConvert.DeserializeObject<T>(text, StringSerializerSettings);
	}

	class DelegateConverter : JsonConverter
	{
		const BindingFlags AnyMethod = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		public override bool CanConvert(Type objectType)
		{
			return typeof(Delegate).IsAssignableFrom(objectType);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteStartArray();
			foreach (var call in ((Delegate)value).GetInvocationList())
			{
				writer.WriteStartObject();
				writer.WritePropertyName("type");
				writer.WriteValue(call.Method.DeclaringType.AssemblyQualifiedName);
				writer.WritePropertyName("method");
				writer.WriteValue(call.Method.Name);
				writer.WritePropertyName("parameters");
				writer.WriteStartArray();
				foreach (var parameter in call.Method.GetParameters())
					writer.WriteValue(parameter.ParameterType.AssemblyQualifiedName);
				writer.WriteEndArray();
				writer.WritePropertyName("target");
				serializer.Serialize(writer, call.Target, typeof(object));
				writer.WriteEndObject();
			}
			writer.WriteEndArray();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;
			Delegate result = null;
			foreach (var call in JArray.Load(reader))
			{
				var parameters = call["parameters"].Select(p => Type.GetType((string)p, true)).ToArray();
				var method = Type.GetType((string)call["type"], true).GetMethod((string)call["method"], AnyMethod, null, parameters, null);
				result = Delegate.Combine(result, method.IsStatic ? Delegate.CreateDelegate(objectType, method)
					: Delegate.CreateDelegate(objectType, call["target"].ToObject<object>(serializer), method));
			}
			return result;
		}
	}
}
