/*
 * Lets an event call the Recycle extension on this GameObject through a parameterless method.
 */
using UnityEngine;

public class RecycleSelf : MonoBehaviour
{
    public void RecycleThisGameobject(){
        gameObject.Recycle();
    }
}
