/*
 * Plays punch tweens on this object after it has been idle for IdleTime seconds. The timer counts
 * every frame, or only frames where UpdateCondition returns true. It restarts after each punch and
 * on any frame where ResetCondition is true.
 */
using UnityEngine;
using System;

public class GUIIdleTweener : MonoBehaviour
{
	#region Properties, exposed to inspector
	public float IdleTime;
	public float TweenTime;

	public bool PunchScale = false;
	public Vector3 ScaleAmount = Vector3.zero;

	public bool PunchRotate = false;
	public Vector3 RotateAmount = Vector3.zero;

	public bool PunchPosition = false;
	public Vector3 PositionAmount = Vector3.zero;

	public Func<bool> UpdateCondition = null;
	public Func<bool> ResetCondition = null;
	#endregion

	#region Members
	private float _timeElapsed = 0.0f;
	#endregion

	#region Unity callbacks
	protected void Update()
	{
		// update time elapsed
		if (UpdateCondition != null)
		{
			// With no UpdateCondition, time always counts.
			if (UpdateCondition())
			{
				_timeElapsed += Time.deltaTime;
			}
		}
		else
		{
			_timeElapsed += Time.deltaTime;
		}

		// perform tween
		if (_timeElapsed >= IdleTime)
		{
			if (PunchPosition)
			{
				iTween.PunchPosition(gameObject, PositionAmount, TweenTime);
			}

			if (PunchRotate)
			{
				iTween.PunchRotation(gameObject, RotateAmount, TweenTime);
			}

			if (PunchScale)
			{
				iTween.PunchScale(gameObject, ScaleAmount, TweenTime);
			}

			_timeElapsed = 0.0f;
		}

		// test reset condition
		if (ResetCondition != null && ResetCondition())
		{
			_timeElapsed = 0.0f;
		}
	}
	#endregion
}
