// Stand-in for UnityEngine (engine core): ISerializationCallbackReceiver. Instantiate calls OnBeforeSerialize on a
// [Serializable] value before copying its fields and OnAfterDeserialize on the copy after.
namespace UnityEngine
{
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}
}
