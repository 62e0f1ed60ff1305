/*
 * Holds two editable endpoint positions as a scene component, with no behaviour of its own.
 */
using UnityEngine;

namespace BezierCurves
{
	public class Line : MonoBehaviour {
		public Vector3 p0;
		public Vector3 p1;
	}
}
