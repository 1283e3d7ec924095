/*
 * Coroutine that, once a frame, sets the chosen axes of one object to another object's position
 * plus an offset, leaving the other axes untouched. It ends once either object is destroyed.
 */
using System.Collections;
using UnityEngine;

public class MaintainOffsetHelper : MonoBehaviour
{
	public MaintainOffsetHelper()
	{
	}

	public IEnumerator MaintainOffset(GameObject moveObject, GameObject targetObject, Vector3 offset, bool clampX, bool clampY, bool clampZ)
	{
		Transform targetT = targetObject.transform;
		while (moveObject && targetObject)
		{
			Vector3 newPos = moveObject.transform.position;
			if (clampX)
			{
				newPos.x = targetT.position.x + offset.x;
			}
			if (clampY)
			{
				newPos.y = targetT.position.y + offset.y;
			}
			if (clampZ)
			{
				newPos.z = targetT.position.z + offset.z;
			}
			moveObject.transform.position = newPos;
			yield return null;
		}
	}
}
