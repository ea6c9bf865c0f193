/*
 * Holds the scene's single camera volume: a list of planes the camera must stay in front of, and
 * boundary boxes taken from child colliders. Awake registers the instance, stores each child
 * collider's bounds and then destroys the collider, and rebuilds each plane from its serialized
 * normal and position. The static CheckPlanes and IsWithinBoundries queries serve the camera
 * controller every frame. With no instance, CheckPlanes reports no correction and
 * IsWithinBoundries allows every position.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

public class CameraMovementVolume : MonoBehaviour
{
	/// <summary>
	/// Keeps the normal and position serialized beside the Plane, so SetPlaneValues can rebuild the
	/// plane after loading.
	/// </summary>
	[System.Serializable]
	public class MovementPlane
	{
		[SerializeField]
		private Plane _plane;

		[SerializeField]
		private Vector3 _position;

		[SerializeField]
		private Vector3 _normal;

		public Plane Plane => _plane;

		public Vector3 Normal
		{
			get
			{
				return _normal;
			}
			set
			{
				_normal = value;
				_plane.SetNormalAndPosition(_normal, _position);
			}
		}

		public Vector3 Position
		{
			get
			{
				return _position;
			}
			set
			{
				// An unchanged position skips recomputing the plane.
				if (_position != value)
				{
					_position = value;
					_plane.SetNormalAndPosition(_plane.normal, _position);
				}
			}
		}

		public MovementPlane()
		{
			_plane = new Plane(Vector3.up, Vector3.zero);
			_position = Vector3.zero;
			_normal = Vector3.up;
		}

		public MovementPlane(Vector3 normal, Vector3 position)
		{
			_position = position;
			_normal = normal;
			_plane = new Plane(_normal, _position);
		}

		public void SetPlaneValues()
		{
			_plane.SetNormalAndPosition(_normal, _position);
		}
	}

	[SerializeField]
	private List<MovementPlane> _planes;

	private List<Bounds> _boundries;

	/// <summary>
	/// Zero when no list has been serialized.
	/// </summary>
	public int NumberOfPlanes => (_planes != null) ? _planes.Count : 0;

	public ReadOnlyCollection<MovementPlane> Planes => (_planes != null) ? _planes.AsReadOnly() : null;

	public static CameraMovementVolume Instance { get; private set; }

	public void AddPlane(Vector3 normal, Vector3 position)
	{
		if (_planes == null)
		{
			_planes = new List<MovementPlane>();
		}
		_planes.Add(new MovementPlane(normal, position));
	}

	public void RemovePlane(int index)
	{
		if (_planes != null && index >= 0 && index < _planes.Count)
		{
			_planes.RemoveAt(index);
		}
	}

	public static bool IsWithinBoundries(Vector3 position)
	{
		if (Instance == null || Instance._boundries == null)
		{
			return true;
		}
		// The point is tested as a 1-unit cube, so it passes when it lies within half a unit of
		// any box.
		Bounds box = new Bounds(position, Vector3.one);
		return Instance._boundries.Any((Bounds b) => b.Intersects(box));
	}

	public static bool CheckPlanes(ref Vector3 position, out Vector3 offset)
	{
		// Vector3.one is the offset reported when no plane pushes.
		offset = Vector3.one;
		if (Instance == null || Instance._planes == null)
		{
			return false;
		}
		foreach (MovementPlane plane in Instance._planes)
		{
			float enter;
			// A ray along the negative normal hits the plane only when the point is in front of
			// it; a miss means the point is behind the plane or on it.
			Ray ray = new Ray(position, -plane.Normal);
			if (!plane.Plane.Raycast(ray, out enter))
			{
				ray.direction = plane.Normal;
				if (plane.Plane.Raycast(ray, out enter))
				{
					// Moves the point back through the plane by 1.25 times its depth, so 2 units
					// behind ends 0.5 units in front; only the first offending plane is corrected
					// per call.
					offset = ray.direction * enter * 1.25f;
					position += offset;
					return true;
				}
			}
		}
		return false;
	}

	public void Awake()
	{
		// A second volume destroys its whole GameObject, not just the component.
		if (Instance != null)
		{
			Debug.LogWarning("Already a CameraMovementVolume in scene!");
			Destroy(gameObject);
			return;
		}
		Instance = this;
		_boundries = new List<Bounds>();
		foreach (Collider boundary in GetComponentsInChildren<Collider>())
		{
			_boundries.Add(boundary.bounds);
			// The colliders are only needed for their bounds and are removed afterwards.
			Destroy(boundary);
		}
		if (_planes == null)
		{
			return;
		}
		foreach (MovementPlane plane in _planes)
		{
			plane.SetPlaneValues();
		}
	}

	public void OnDestroy()
	{
		if (Instance == this)
		{
			// Only the registered instance clears the static reference, so a destroyed duplicate
			// leaves it intact.
			Instance = null;
			_boundries = null;
		}
	}

	/// <summary>
	/// Draws each plane as a 20 by 20 square with both diagonals, turned to match its normal.
	/// </summary>
	public void OnDrawGizmosSelected()
	{
		if (_planes == null || _planes.Count == 0)
		{
			return;
		}
		Gizmos.color = new Color(1f, 0.2f, 0.2f, 1f);
		foreach (MovementPlane plane in _planes)
		{
			Vector3 position = plane.Position;
			Quaternion rotation = Quaternion.FromToRotation(Vector3.up, plane.Normal);
			Vector3 left = rotation * Vector3.left;
			Vector3 forward = rotation * Vector3.forward;
			Vector3 corner1 = position + left * 10f - forward * 10f;
			Vector3 corner2 = position + left * 10f + forward * 10f;
			Vector3 corner3 = position - left * 10f + forward * 10f;
			Vector3 corner4 = position - left * 10f - forward * 10f;
			Gizmos.DrawLine(corner1, corner2);
			Gizmos.DrawLine(corner2, corner3);
			Gizmos.DrawLine(corner3, corner4);
			Gizmos.DrawLine(corner4, corner1);
			Gizmos.DrawLine(corner1, corner3);
			Gizmos.DrawLine(corner2, corner4);
		}
	}
}
