using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// This is a very bad serializable data type to put any Action, input, or serilizable object, into and serialize into ugly json (when you whant a type safe but serlizable Action
/// </summary>
/// <remarks>
/// Like with every note in this code base, please don't target other people's .ToJson() serialization. If you're using this object as a field in another object and plan to serialize the other object, before you do, target the object this object is going to your serilization methods.
/// </remarks>
[Serializable]
public class SerializedAction {
    private Action action;
    [SerializeField]
    private string serializedData;

    public SerializedAction() {
    }

    public object[] Targets {
        get {
            // This needs a non-null delegate from Get(); a null one throws here.
            return ((MulticastDelegate)Get()).GetInvocationList().Select(d => d.Target).ToArray();
        }
    }

    public void Invoke() {
        var action = Get();
        if (action != null) {
            action();
        }
    }

    public void Add(Action handler) {
        ChangeAction(() => {
            // Combining with null yields just the handler, and removing the last handler yields
            // null.
            action = (Action)Delegate.Combine(Get(), handler);
        });
    }

    public void Remove(Action handler) {
        ChangeAction(() => {
            action = (Action)Delegate.Remove(Get(), handler);
        });
    }

    public Action Get() {
        if (action == null) {
            // This is deserialized once and then cached. Later changes go through ChangeAction,
            // which writes serializedData back.
            action = serializedData.DeserializeFromString<Action>();
        }
        return action;
    }


    private void ChangeAction(Action change) {
        // The change runs first and reads Get(), so stored handlers are loaded before being
        // combined and are not overwritten.
        change();
        serializedData = action.SerializeToString();
    }
}
