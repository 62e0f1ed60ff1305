/*
 * Moves child transforms continuously around a rectangle in the XZ plane whose opposite corners
 * are two marker transforms, or only along its first x edge in single-line mode. Start captures
 * the corner positions, hides the markers and gives each child a starting distance along the path.
 * Each frame, Update advances every distance by the same amount, wraps it and turns it into a
 * world position with GetPathPos. Points on the first and last edges take their height from
 * corner1, the other two edges from corner2.
 */
using UnityEngine;

public class BoxPath : MonoBehaviour
{
	public bool activated = true;
	
	public Transform corner1;
	public Transform corner2;

	// a line only
	public bool singleLine;

	public bool evenSpreadObjects = true;

	public float moveSpeed = 1f;

	private Vector3 point1;
	private Vector3 point2;

	public Transform[] children;

	private float[] pathPos;
	private float pathLength;

	private int lastSegment = -1;

	void Start()
	{
		if(corner1 == null || corner2 == null)
		{
			Log.Error("BoxPath corner is null");
			activated = false;
			return;
		}

		if(children.Length == 0)
		{
			Log.Error("BoxPath objectContainer has no child objects to move");
			activated = false;
			return;
		}

		point1 = corner1.position;
		point2 = corner2.position;

		corner1.gameObject.SetActive(false);
		corner2.gameObject.SetActive(false);
		
		Vector3 dist = point2 - point1;
		dist.y = 0;

		// Perimeter of the rectangle: corners 4 apart in x and 2 in z give 2*(4+2) = 12.
		pathLength = 2*(Mathf.Abs (dist.x) + Mathf.Abs (dist.z));

		pathPos = new float[children.Length];
		int len = children.Length;
		// Spacing over the full perimeter: 12 with 4 children gives starts 0, 3, 6 and 9.
		float step = pathLength/len;

		for(int i=0; i<len; ++i)
		{
			Transform child = children[i];

			if(singleLine)
			{
				float segLen = Mathf.Abs (dist.x);
				// Single-line spacing uses only the x edge, so 4 children on a 4-long edge start
				// at 0, 1, 2 and 3.
				step = segLen/len;

				if(evenSpreadObjects)
				{
					pathPos[i] = step*i;
					
					if(pathPos[i] >= pathLength)
					{
						pathPos[i] -= pathLength;
					}
				}
				else
				{
					pathPos[i] = (step*i);
					// The random offset is under 0.8 of a step, so each child stays inside its own
					// slot and the order is kept.
					pathPos[i] += (step*Random.value)*0.8f;
					
					if(pathPos[i] >= pathLength)
					{
						pathPos[i] -= pathLength;
					}
					
					if(pathPos[i] < 0)
					{
						pathPos[i] += pathLength;
					}
				}
			}
			else
			{
				if(evenSpreadObjects)
				{
					pathPos[i] = step*i;
					
					if(pathPos[i] >= pathLength)
					{
						pathPos[i] -= pathLength;
					}
				}
				else
				{
					pathPos[i] = (step*i);
					pathPos[i] += (step*Random.value)*0.8f;
					
					if(pathPos[i] >= pathLength)
					{
						pathPos[i] -= pathLength;
					}
					
					if(pathPos[i] < 0)
					{
						pathPos[i] += pathLength;
					}
				}
			}
		}
	}

	/// <summary>
	/// Distance 0 to lenX runs along x from point1, up to lenX+lenZ along z to point2, then along x
	/// back from point2, and the last lenZ along z back to point1; distance 0 and pathLength both
	/// give point1.
	/// </summary>
	private Vector3 GetPathPos(float distance)
	{
		Vector3 edge = point1;
		Vector3 dist = point2 - point1;
		dist.y = 0;

		float lenX = Mathf.Abs (dist.x);
		float lenZ = Mathf.Abs (dist.z);

		int segment = -1;

		if(distance <= lenX)
		{
			edge = point1;
			float len = distance;
			edge.x += Mathf.Sign (dist.x)*len;
			segment = 1;
		}
		else if(distance >= pathLength - lenZ)
		{
			edge = point1;
			float len = pathLength - distance;
			edge.z += Mathf.Sign (dist.z)*len;
			segment = 4;
		}
		else if(distance <= lenX + lenZ)
		{
			float len = (lenX+lenZ) - distance;
			edge = point2;
			edge.z -= Mathf.Sign (dist.z)*len;
			segment = 2;
		}
		else
		{
			float len = distance - (lenX+lenZ);
			edge = point2;
			edge.x -=  Mathf.Sign (dist.x)*len;
			segment = 3;
		}

		return edge;
	}

	void Update()
	{
		if (!activated) {
			return;
		}

		// Scaling by frame time keeps the speed in world units per second whatever the frame rate.
		float stepMove = moveSpeed * Time.deltaTime;

		Vector3 dist = point2 - point1;

		for(int i=0; i<children.Length; ++i)
		{
			pathPos[i] += stepMove;

			if(singleLine)
			{
				float lenX = Mathf.Abs (dist.x);
				
				// In single-line mode a child that reaches the far end of the x edge jumps back to
				// point1.
				if(pathPos[i] >= lenX)
				{
					pathPos[i] -= lenX;
				}
				
				// Handles a negative moveSpeed, which moves children backwards along the path.
				if(pathPos[i] < 0)
				{
					pathPos[i] += lenX;
				}
			}
			else
			{
				if(pathPos[i] >= pathLength)
				{
					pathPos[i] -= pathLength;
				}
				
				if(pathPos[i] < 0)
				{
					pathPos[i] += pathLength;
				}
			}

			Vector3 pos = GetPathPos(pathPos[i]);
			children[i].position = pos;
		}

	}
}
