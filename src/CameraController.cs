/*
 * Orbits the camera around a look-at point, easing the current rotation, distance and look-at
 * toward wanted values in each LateUpdate. Touch gestures and the public Pan, Rotate and Zoom
 * methods only change the wanted values, and a non-null Target overrides the look-at every frame.
 * When a spawned creature starts an attack, the camera zooms in on it, follows its projectile and
 * then the target until that target dies, and then returns to the saved view with input enabled
 * again. CameraMovementVolume pushes the camera back from its planes and refuses pans outside its
 * boundary boxes.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
	/// <summary>
	/// Per-device tuning; Awake picks the phone or tablet set, and the other set is never read.
	/// </summary>
	[System.Serializable]
	public class CameraPlatformSetup
	{
		public GameObject LookAtIndicator;

		public float RotateSpeed = 1f;

		public float RotationDamping = 5f;

		public float ZoomSpeed = 1f;

		public float ZoomDamping = 4f;

		public float PanSpeed = 1f;

		public float PanDamping = 10f;

		public float StartDistance = 11f;

		public float MinDistance = 8f;

		public float MaxDistance = 15f;

		public float StartXRot = 45f;

		public float StartYRot = 90f;
	}

	public enum CameraMode
	{
		Transport,
		Battle
	}

	public Transform CameraTransform;

	public Transform Target;

	public CameraPlatformSetup IPadCameraSetup;

	public CameraPlatformSetup IPhoneCameraSetup;

	private CameraPlatformSetup _cameraPlatformSetup;

	/// <summary>
	/// Fixed pitch taken from the start rotation and kept at 1 degree or more; rotation only
	/// changes the yaw.
	/// </summary>
	private float _x;

	private Vector3 _lookAt;

	private bool _inputEnabled;

	private bool _isPinching;

	private bool _isTwisting;

	private float _distance;

	private float _originalDistance;

	private Vector3 _originalLookAt;

	public Vector3 WantedLookAt { get; set; }

	public float WantedDistance { get; set; }

	public float WantedRotationY { get; set; }

	public bool InputEnabled
	{
		get
		{
			// Input also counts as disabled while the component itself is disabled.
			return _inputEnabled && enabled;
		}
		set
		{
			_inputEnabled = value;
		}
	}

	public CameraMode Mode { get; set; }

	public float MaxDistance => _cameraPlatformSetup.MaxDistance;

	public float MinDistance => _cameraPlatformSetup.MinDistance;

	public float Distance
	{
		get
		{
			return _distance;
		}
		set
		{
			_distance = value;
		}
	}

	public float StartDistance => _cameraPlatformSetup.StartDistance;

	/// <summary>
	/// More than half a unit away from the wanted point counts as still panning.
	/// </summary>
	public bool IsPanning => Vector3.Distance(_lookAt, WantedLookAt) > 0.5f;

	public bool IsAnimating { get; private set; }

	public void Pan(Vector2 deltaMove)
	{
		// Camera right and up are flattened onto the ground so that panning stays horizontal at
		// any pitch.
		Vector3 flatRight = new Vector3(CameraTransform.right.x, 0f, CameraTransform.right.z).normalized;
		Vector3 flatUp = new Vector3(CameraTransform.up.x, 0f, CameraTransform.up.z).normalized;
		// Subtracting makes the scene follow the finger: dragging right moves the look-at left.
		Vector3 wantedLookAt = WantedLookAt - _cameraPlatformSetup.PanSpeed * (flatRight * deltaMove.x + flatUp * deltaMove.y);
		// A move that would leave every boundary box is dropped; an accepted move also releases
		// any follow target.
		if (CameraMovementVolume.IsWithinBoundries(wantedLookAt))
		{
			Target = null;
			WantedLookAt = wantedLookAt;
		}
	}

	public void StopPan()
	{
		Target = null;
		WantedLookAt = _lookAt;
	}

	public void Rotate(float deltaRotation)
	{
		WantedRotationY += deltaRotation * _cameraPlatformSetup.RotateSpeed;
	}

	public void Zoom(float delta)
	{
		if (!Mathf.Approximately(delta, 0f))
		{
			WantedDistance += delta * _cameraPlatformSetup.ZoomSpeed;
			// Clamped to the setup range, for example 14 + 3 with the default limits gives 15.
			WantedDistance = Mathf.Clamp(WantedDistance, _cameraPlatformSetup.MinDistance, _cameraPlatformSetup.MaxDistance);
		}
	}

	public void Reset()
	{
		_distance = _cameraPlatformSetup.MinDistance;
		_lookAt = CameraTransform.position;
		WantedRotationY = CameraTransform.eulerAngles.y;
	}

	private void UpdateRotation()
	{
		float y = CameraTransform.eulerAngles.y;
		// Damping times deltaTime is the lerp fraction for each frame; with the default 5 at 60
		// fps, about 8% of the remaining angle is covered per frame.
		y = Mathf.LerpAngle(y, WantedRotationY, _cameraPlatformSetup.RotationDamping * Time.deltaTime);
		CameraTransform.rotation = Quaternion.Euler(_x, y, 0f);
	}

	private void UpdateDistance()
	{
		_distance = Mathf.Lerp(_distance, WantedDistance, _cameraPlatformSetup.ZoomDamping * Time.deltaTime);
	}

	private void UpdatePan()
	{
		_lookAt = Vector3.Lerp(_lookAt, WantedLookAt, _cameraPlatformSetup.PanDamping * Time.deltaTime);
	}

	private void OnUnitSpawned(GameController gameController, GameUnit gameUnit)
	{
		Creature creature = gameUnit as Creature;
		if (creature != null)
		{
			creature.AttackStarted += OnAttackStarted;
		}
	}

	/// <summary>
	/// Saves the current view so it can be restored after the attack, then locks input and zooms to
	/// MinDistance on the attacker.
	/// </summary>
	private void OnAttackStarted(Creature creature)
	{
		IsAnimating = true;
		InputEnabled = false;
		_originalLookAt = WantedLookAt;
		Target = creature.transform;
		_originalDistance = WantedDistance;
		WantedDistance = _cameraPlatformSetup.MinDistance;
		creature.AttackFinished += OnAttackFinished;
		creature.ProjectileSpawned += OnProjectileSpawned;
	}

	private void OnProjectileSpawned(Creature creature, GameObject projectile)
	{
		Target = projectile.transform;
		InputEnabled = false;
	}

	private void OnAttackFinished(Creature creature)
	{
		creature.AttackFinished -= OnAttackFinished;
		creature.ProjectileSpawned -= OnProjectileSpawned;
		// The view returns at once if there is no target, the target survived, or it is already
		// flagged dead; otherwise the camera follows the dying target until its Killed event
		// fires.
		if (creature.AttackTarget == null || creature.AttackTarget.Hitpoints > 0 || creature.AttackTarget.IsDead)
		{
			Target = null;
			WantedLookAt = _originalLookAt;
			WantedDistance = _originalDistance;
			IsAnimating = false;
			InputEnabled = true;
		}
		else
		{
			Target = creature.AttackTarget.transform;
			creature.AttackTarget.Killed += OnTargetKilled;
		}
	}

	private void OnTargetKilled(GameUnit unit)
	{
		unit.Killed -= OnTargetKilled;
		Target = null;
		WantedLookAt = _originalLookAt;
		WantedDistance = _originalDistance;
		IsAnimating = false;
		InputEnabled = true;
	}

	public void Awake()
	{
		// Must run before Start and LateUpdate, which read the chosen setup.
		_cameraPlatformSetup = Platforms.IsPhone ? IPhoneCameraSetup : IPadCameraSetup;
	}

	public void Start()
	{
		InputEnabled = true;
		if (CameraTransform == null)
		{
			CameraTransform = Camera.main.transform;
		}
		CameraTransform.rotation = Quaternion.Euler(_cameraPlatformSetup.StartXRot, _cameraPlatformSetup.StartYRot, 0f);
		_x = CameraTransform.rotation.eulerAngles.x;
		// A pitch below 1 degree is raised to 1.
		if (_x < 1f)
		{
			_x = 1f;
		}
		WantedDistance = StartDistance;
		WantedRotationY = CameraTransform.eulerAngles.y;
		if (Target != null)
		{
			_lookAt = Target.position;
		}
		// Game.Controller must already be set when the camera starts.
		Game.Controller.UnitSpawned += OnUnitSpawned;
	}

	public void LateUpdate()
	{
		if (Target != null)
		{
			WantedLookAt = Target.position;
		}
		UpdateRotation();
		UpdateDistance();
		UpdatePan();
		// Places the camera _distance back along its view direction from the eased look-at point.
		Vector3 position = _lookAt - _distance * CameraTransform.forward;
		Vector3 offset;
		// When a plane pushes the camera, the horizontal part of that push also shifts the look-at
		// and the wanted look-at, so easing does not pull the view back out.
		if (CameraMovementVolume.CheckPlanes(ref position, out offset))
		{
			offset.y = 0f;
			_lookAt += offset;
			WantedLookAt = _lookAt;
		}
		CameraTransform.position = position;
		CameraTransform.LookAt(_lookAt);
		if (_cameraPlatformSetup.LookAtIndicator != null)
		{
			_cameraPlatformSetup.LookAtIndicator.transform.position = _lookAt + Vector3.up;
		}
	}

	/// <summary>
	/// A pinch that begins while input is disabled is cancelled, and its Updated phases are ignored
	/// until a new Started phase arrives.
	/// </summary>
	public void OnPinch(PinchGesture gesture)
	{
		if (!InputEnabled)
		{
			_isPinching = false;
			return;
		}
		switch (gesture.Phase)
		{
		case ContinuousGesturePhase.Started:
			_isPinching = true;
			break;
		case ContinuousGesturePhase.Updated:
			if (_isPinching)
			{
				// Negated so that a positive pinch delta shortens the distance.
				Zoom(-gesture.Delta.Centimeters());
			}
			break;
		case ContinuousGesturePhase.Ended:
			_isPinching = false;
			break;
		}
	}

	public void OnDrag(DragGesture gesture)
	{
		if (!InputEnabled)
		{
			return;
		}
		switch (gesture.Phase)
		{
		case ContinuousGesturePhase.Started:
			break;
		case ContinuousGesturePhase.Updated:
		{
			Pan(gesture.DeltaMove.Centimeters());
			break;
		}
		case ContinuousGesturePhase.Ended:
			break;
		}
	}

	public void OnTwist(TwistGesture gesture)
	{
		if (!InputEnabled)
		{
			_isTwisting = false;
			return;
		}
		switch (gesture.Phase)
		{
		case ContinuousGesturePhase.Started:
			_isTwisting = true;
			break;
		case ContinuousGesturePhase.Updated:
			if (_isTwisting)
			{
				Rotate(gesture.DeltaRotation);
			}
			break;
		case ContinuousGesturePhase.Ended:
			_isTwisting = false;
			break;
		}
	}
}
