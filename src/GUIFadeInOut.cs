/*
 * Fades a UI element in and then out once, as a coroutine started by Unity. Alpha is set to 0,
 * then the element waits, tweens to 1, waits again and tweens back to 0.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(UIRect))]
public class GUIFadeInOut : MonoBehaviour
{
	#region Properties, exposed to inspector
	public float FadeInDelay = 0.0f;
	public float FadeInTime;
	public float FadeOutDelay = 0.0f;
	public float FadeOutTime;
	#endregion

	public IEnumerator Start()
	{
		var rect = GetComponent<UIRect>();
		rect.alpha = 0.0f;

		yield return new WaitForSeconds(FadeInDelay);

		TweenAlpha.Begin(rect.gameObject, FadeInTime, 1.0f, 0.0f);

		// Waiting FadeInTime lets the fade-in finish before the fade-out delay starts counting.
		yield return new WaitForSeconds(FadeInTime);

		yield return new WaitForSeconds(FadeOutDelay);

		TweenAlpha.Begin(rect.gameObject, FadeOutTime, 0.0f, 0.0f);
	}
}
