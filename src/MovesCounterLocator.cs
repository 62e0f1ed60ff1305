/*
 * Converts the moves counter's position from UI camera space into game camera world space at the
 * board's depth. The transform is stored statically in Start, so the conversion works only after
 * an instance has started.
 */
using UnityEngine;

public class MovesCounterLocator : MonoBehaviour
{
    static Transform _thisTransform;

    public static Vector3 GetMoveCounterInFieldSpace()
    {
        Camera uiCam = GameObject.Find("UI_Camera").GetComponent<Camera>();
        Vector3 screenPosition = uiCam.WorldToScreenPoint(_thisTransform.position);
        // The z value is the distance from the game camera to the board, so the resulting world
        // point lies in the board's plane.
        Vector3 localPosition = Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.GameCamera.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, Board.Active.transform.position.z - Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.GameCamera.transform.position.z));
        return localPosition;
    }

    void Start()
    {
        _thisTransform = gameObject.transform;
    }
}
