/*
 * Needs a Button on the same object, but adds no behavior.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class LevelButtonLocker : MonoBehaviour
{
}
