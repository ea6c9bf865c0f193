/*
 * Publishes this component's GameObject in a static field on Awake.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Examples/HUD Root")]
public class HUDRoot : MonoBehaviour
{
	public static GameObject go;

	private void Awake()
	{
		go = gameObject;
	}
}
