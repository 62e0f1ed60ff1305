/*
 * Triggers one scrollMaterialSheen by index and ignores negative or out-of-range indices, such as
 * the default -1.
 */
using UnityEngine;

public class sheenController : MonoBehaviour {
    public scrollMaterialSheen[] sheens;
	
	public void ActivateSheenTrigger(int sheenId = -1){
        if(sheenId >= 0 && sheenId < sheens.Length)
        {
            sheens[sheenId].ActivateSheenTrigger();
        }
	}
}
