/*
 * Turns the assigned electricity object on and off on request, and logs a warning instead when no
 * object is assigned.
 */
using UnityEngine;

public class FritzZapperFx : MonoBehaviour
{
    public GameObject ElectricityGameObject;

    public void StartElectricity()
    {
        if (ElectricityGameObject)
        {
            // Only the active state changes; the object is neither created nor destroyed here.
            ElectricityGameObject.SetActive(true);
        }
        else
        {
            Log.Warning("Missing reference to ElectricityGameObject");
        }
    }

    public void StopElectricity()
    {
        if (ElectricityGameObject)
        {
            ElectricityGameObject.SetActive(false);
        }
        else
        {
            Log.Warning("Missing reference to ElectricityGameObject");
        }
    }
}
