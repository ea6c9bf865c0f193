/*
 * Plays a video on a UI texture through a media player object it creates, and shows timed
 * subtitles in a label. The media player survives scene loads. It is unloaded and destroyed when
 * playback ends, after which PlayEnded is raised, or when this component is destroyed.
 */
using System;
using System.Collections;
using UnityEngine;

public class GUIVideoPlayer : MonoBehaviour
{
  public UITexture VideoTexture;
  public UILabel SubtitleLabel;

  private MediaPlayerCtrl _mediaPlayer;

  public System.Action PlayEnded;

  /// <summary>
  /// Because this is an iterator, its body only runs once the caller starts it as a coroutine or
  /// enumerates it.
  /// </summary>
  public IEnumerator Play(Video video)
  {
    if (video == null)
    {
      yield break;
    }

    SubtitleLabel.text = string.Empty;
    var videoFile = video.File;

    _mediaPlayer = new GameObject("MediaPlayer").AddComponent<MediaPlayerCtrl>();
    _mediaPlayer.m_strFileName = string.Format("{0}.mp4", videoFile);
    _mediaPlayer.m_TargetMaterial = new GameObject[] { VideoTexture.gameObject };
    _mediaPlayer.m_objResize = new GameObject[] { };
    _mediaPlayer.m_bAutoPlay = true;
    _mediaPlayer.m_bLoop = false;
    _mediaPlayer.m_ScaleValue = MediaPlayerCtrl.MEDIA_SCALE.SCALE_X_TO_Y;
    // Muted music plays the video silently; otherwise it uses the music player's volume.
    _mediaPlayer.m_fVolume = Game.MuteMusic ? 0f : Game.MusicPlayer.Volume;
    _mediaPlayer.OnEnd += OnMediaPlayerEnd;

    DontDestroyOnLoad(_mediaPlayer.gameObject);

    StartCoroutine(ShowSubtitles(video.Subtitles));
  }

  private IEnumerator ShowSubtitles(Video.Subtitle[] subtitles)
  {
    if (subtitles == null)
    {
      yield break;
    }

    var startTime = Time.time;

    foreach (var subtitle in subtitles)
    {
      var elapsedTime = Time.time - startTime;

      // Times count from when this coroutine starts. For example, a subtitle from 2 to 5 waits 2
      // seconds, shows for 3 seconds, then clears; one whose start has already passed shows at
      // once.
      if (elapsedTime < subtitle.StartTime)
      {
        yield return new WaitForSeconds(subtitle.StartTime - elapsedTime);
      }

      SubtitleLabel.text = subtitle.Text;
      yield return new WaitForSeconds(subtitle.EndTime - subtitle.StartTime);
      SubtitleLabel.text = string.Empty;
    }
  }

  private void OnMediaPlayerEnd()
  {
    Unload();

    if (PlayEnded != null)
    {
      PlayEnded();
    }
  }

  private void Unload()
  {
    if (_mediaPlayer != null)
    {
      _mediaPlayer.UnLoad();
      Destroy(_mediaPlayer.gameObject);
      _mediaPlayer = null;
    }
  }

  public void OnDestroy()
  {
    Unload();
  }
}
