using System.Collections;
using UnityEngine;

/** A base class for under types including specific collectors. */
public abstract class UnderCollector : MonoBehaviour {
	/** The under script related to the collector. */
	public Under Under;

	/** This method should be implemented to specify how breaking this under should work. */
	public abstract IEnumerator PerformUnderCollection();

	/** Set up the Under reference. */
	protected virtual void Awake() {
		// Under comes from the same GameObject; a subclass that overrides Awake must call this
		// base.
		Under = GetComponent<Under>();
	}
}
