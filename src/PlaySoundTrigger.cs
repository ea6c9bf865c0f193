using UnityEngine;

/// <summary>
/// Posts a named event to the Fabric event manager, logging the name first when audio debugging is
/// on.
/// </summary>
public static class PlaySoundTrigger
{
  public static void PlaySoundEvent(string audioEvent) {
    if (Game.DebugAudio)
      Debug.Log("audioEvent: " + audioEvent);

    Fabric.EventManager.Instance.PostEvent(audioEvent);
  }
}
