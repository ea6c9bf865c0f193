/*
 * Scriptable asset describing one battleground: its scene, preview, grid, music, videos and which
 * player starts.
 */
using UnityEngine;

public class Battleground : ScriptableObject
{
	public int Id;

	public string Name;

	public Resource PreviewImage = new Resource();

	public ResourceGrid ResourceGrid;

	public MusicTrack Music;

	public MusicTrack Ambience;

	public Video IntroVideo;

	public Video OutroFaction1Video;

	public Video OutroFaction2Video;

	public string Scene;

	[SerializeField]
	private int _startingPlayerId = 1;

	public int StartingPlayerId
	{
		get
		{
			return _startingPlayerId;
		}
		set
		{
			// Values other than 1 or 2 are ignored and the previous id is kept.
			if (value >= 1 && value <= 2)
			{
				_startingPlayerId = value;
			}
		}
	}

	public override string ToString()
	{
		return Name;
	}
}
