/*
 * Stores the IBlock given to Initialize for subclasses whose coroutine performs the collection.
 */
using UnityEngine;
using System.Collections;

public abstract class BlockCollector : MonoBehaviour
{
	protected IBlock _block;

	public virtual void Initialize (IBlock block)
	{
			_block = block;
	}
	
	public abstract IEnumerator PerformBlockCollection ();
}
