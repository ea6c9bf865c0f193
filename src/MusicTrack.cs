using UnityEngine;

/// <summary>
/// Data asset wrapping one music track resource with a sample padding value.
/// </summary>
public class MusicTrack : ScriptableObject
{
	public Resource Track = new Resource();
	/// <summary>
	/// Reads through Resource, which may load from the path on each access.
	/// </summary>
	public AudioClip Clip { get { return Track.AudioClip; } }
	public int SamplesPadding = 0;
}
