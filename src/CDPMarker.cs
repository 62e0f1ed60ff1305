/*
 * Plays an outro animation when a global message fires. While enabled, the component listens for
 * the "OnEffectDestroy" message carrying a Board and, when it arrives, sets the Animator's
 * "OutroAnimation" flag.
 */
using SharedCore;
using UnityEngine;

[RequireComponent(typeof(Animator))]
[RequireComponent (typeof(AnimationEvent))]
public class CDPMarker : MonoBehaviour 
{
	public Animator m_Animator;
	
	/// <summary>
	/// The message name is built from the Board type's name plus ".OnEffectDestroy", so senders and
	/// listeners must build it the same way.
	/// </summary>
	public static string OnEffectDestroy { get { return typeof(Board) + ".OnEffectDestroy"; } }
	
	void Awake()
	{
		if(m_Animator == null)
			m_Animator = GetComponent <Animator>();
	}

	void OnEnable()
	{
		Messenger.AddListener<Board>(OnEffectDestroy, GoToOutroState);
	}

	void OnDisable()
	{
		// Removing the listener here pairs with OnEnable, so a disabled marker does not react to
		// the message.
		Messenger.RemoveListener<Board>(OnEffectDestroy, GoToOutroState);
	}

	void GoToOutroState(Board b)
	{
		if (m_Animator) m_Animator.SetBool("OutroAnimation", true);
	}
}
