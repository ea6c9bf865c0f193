/*
 * Plays the configured audio event when the chosen trigger occurs, reacting to hover, press and
 * click messages that reach this object.
 */
using UnityEngine;

public class UIPlaySoundFabric : MonoBehaviour
{
	public enum Trigger
	{
		OnClick,
		OnMouseOver,
		OnMouseOut,
		OnPress,
		OnRelease
	}

	public string audioEvent;

	public Trigger trigger;

	private void OnHover(bool isOver)
	{
		// Hover covers both entering and leaving, and a disabled component stays silent.
		if (enabled && ((isOver && trigger == Trigger.OnMouseOver) || (!isOver && trigger == Trigger.OnMouseOut)))
		{
			PlaySoundTrigger.PlaySoundEvent(audioEvent);
		}
	}

	private void OnPress(bool isPressed)
	{
		if (enabled && ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease)))
		{
			PlaySoundTrigger.PlaySoundEvent(audioEvent);
		}
	}

	private void OnClick()
	{
		if (enabled && trigger == Trigger.OnClick)
		{
			PlaySoundTrigger.PlaySoundEvent(audioEvent);
		}
	}
}
