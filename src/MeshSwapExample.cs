/*
 * Spawns one of two objects at this object's position, unrotated, once on Awake.
 */
using UnityEngine;

public class MeshSwapExample : MonoBehaviour 
{	
	public GameObject highPolyObject;
	public GameObject lowPolyObject;
	
	void Awake()
	{
		// Only iPhone gets the low-poly object.
		if(Platforms.platform == Platform.iPhone)
		{
			Instantiate(lowPolyObject,transform.position,Quaternion.identity);
		}
		else{
			Instantiate(highPolyObject,transform.position,Quaternion.identity);
		}
	}
}
