using System;
using UnityEngine;

/// <summary>
/// A cut-scene: the movie file and the subtitles shown over it.
/// </summary>
public class Video : ScriptableObject
{
    /// <summary>
    /// File name without extension; the player appends ".mp4".
    /// </summary>
    public string File;
    /// <summary>
    /// In StartTime order.
    /// </summary>
    public Subtitle[] Subtitles = new Subtitle[0];

    [Serializable]
    public class Subtitle
    {
        /// <summary>
        /// Seconds from the start of the video.
        /// </summary>
        public float StartTime;
        public float EndTime;
        public string Text;
    }
}
