/*
 * Turns a drop cell to face a gravity side while turning its content canvas the opposite way so
 * the multiplier text keeps its orientation.
 */
using UnityEngine;
using UnityEngine.UI;

public class DropCell : MonoBehaviour {
    static readonly Vector3 ROTATION_BOTTOM = new Vector3(0, 0, 0);
    static readonly Vector3 ROTATION_LEFT = new Vector3(0, 0, -90.0f);
    static readonly Vector3 ROTATION_RIGHT = new Vector3(0, 0, 90.0f);
    static readonly Vector3 ROTATION_TOP = new Vector3(0, 0, 180.0f);
    
    [SerializeField] Canvas ContentContainer;
    public string DropMultiplierText {
        get {
            return DropMultiplierLabel.text;
        }
        set {
            DropMultiplierLabel.text = value;
        }
    }
    [SerializeField] Text DropMultiplierLabel;
    
    /// <summary>
    /// The cell gets the side's z-angle and the container gets its negation, so for Right the cell
    /// turns 90 degrees and the container -90 degrees, netting zero.
    /// </summary>
    public void SetGravityRotation(Side side) {
        switch (side) {
            case Side.Top:
                transform.rotation = Quaternion.Euler(ROTATION_TOP);
                ContentContainer.transform.localRotation = Quaternion.Euler(-ROTATION_TOP);
                break;
            case Side.Bottom:
                transform.rotation = Quaternion.Euler(ROTATION_BOTTOM);
                ContentContainer.transform.rotation = Quaternion.Euler(-ROTATION_BOTTOM);
                break;
            case Side.Right:
                transform.rotation = Quaternion.Euler(ROTATION_RIGHT);
                ContentContainer.transform.localRotation = Quaternion.Euler(-ROTATION_RIGHT);
                break;
            case Side.Left:
                transform.rotation = Quaternion.Euler(ROTATION_LEFT);
                ContentContainer.transform.localRotation = Quaternion.Euler(-ROTATION_LEFT);
                break;
            default:
                // Any other Side value throws.
                throw new System.Exception("not handled direction");
        }
    }
}
