/*
 * Spins its object about world axes by rotation degrees per second, every frame.
 */
using UnityEngine;

public class MC_AutoRotate : MonoBehaviour {
	public Vector3 rotation;
	
	void Update () {
		transform.Rotate(rotation * Time.deltaTime, Space.World);
	}
}
