/*
 * Tags a GameObject with a material name held in a string.
 */
using UnityEngine;

public class MaterialIdentifier : MonoBehaviour
{
	public string MaterialName;
}
