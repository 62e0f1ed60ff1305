using UnityEngine;
using UnityEngine.Events;
using System;
using SharedCore;

//This component makes the OnRetrieve and OnRecycle messages available in the editor
public class PooledComponentUnityEvents : PooledComponentInterface {

	public UnityEvent onRetrieveEvent;
	public UnityEvent onRecycleEvent;

	public Action onRetrieve;
	public Action onRecycle;

	[SerializeField]
	string RecycleWhenMessageRecieved;
	
	PooledObject self;

	public void Start(){
		// The copy's PooledObject may sit on a parent, and the copy may be inactive, so inactive
		// ones are included.
		self = this.GetComponentInParentIncludeInactive<PooledObject>();

		if(!string.IsNullOrEmpty(RecycleWhenMessageRecieved)) {
			Messenger.AddListener(RecycleWhenMessageRecieved, RecycleMessageListener);
		}
	}

	void RecycleMessageListener(){
		// An idle copy ignores the message.
		if(self && self.Active) {
			self.Recycle();
		}
		else if(self == null) {
			//if self is null, then the poolObject may not have initialized yet - perhaps it's also on-start script is being called.
			gameObject.Recycle();
		}
	}

	public void OnDestroy(){
		// Uses the same message name as Start so the listener is removed.
		if(!string.IsNullOrEmpty(RecycleWhenMessageRecieved)) {
			Messenger.RemoveListener(RecycleWhenMessageRecieved, RecycleMessageListener);
		}
	}

	public override void OnRetrieve() {
		onRetrieveEvent.Invoke();
		if(onRetrieve != null) onRetrieve();
	}
	
	public override void OnRecycle() {
		onRecycleEvent.Invoke();
		if(onRecycle != null) onRecycle();
	}

}
