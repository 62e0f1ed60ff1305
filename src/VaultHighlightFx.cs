/*
 * Fires the BeginOutro trigger on the effect's Animator, which is looked up again if Awake hasn't
 * run.
 */
using UnityEngine;

public class VaultHighlightFx : MonoBehaviour {

    Animator _animator;

    void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    public void PlayOutro()
    {
        if(_animator == null)
        {
            _animator = GetComponent<Animator>();
        }

        if (_animator)
        {
            _animator.SetTrigger("BeginOutro");
        }
    }
}
