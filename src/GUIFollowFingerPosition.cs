/*
 * Moves this object each frame to the world position under the first touch, plus Offset, using a
 * camera found on this object or one of its parents.
 */
using UnityEngine;

public class GUIFollowFingerPosition : MonoBehaviour 
{
	#region Properties, exposed to inspector
	public Vector3 Offset = Vector3.zero;
	#endregion

	#region Members
	private Transform _transform;
	private Camera _camera;
	#endregion

	#region Unity callbacks
	public void Start()
	{
		_transform = transform;
		_camera = gameObject.GetComponentInParents<Camera>(); // get camera first, will check all parents
		if (_camera == null)
		{
			Debug.LogError("No camera found for layer");
			// Disabling the component stops Update, which would otherwise use a null camera.
			enabled = false;
		}
	}

	public void Update()
	{
		if (FingerGestures.Touches.Count > 0)
		{
			_transform.position = _camera.ScreenToWorldPoint(FingerGestures.Touches[0].Position);
			// Offset is added after placing in world space, so it is measured in the parent's
			// local space.
			_transform.localPosition += Offset;
		}
	}
	#endregion
}
