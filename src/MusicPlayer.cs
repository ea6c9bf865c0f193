using System.Collections;
using UnityEngine;

/// <summary>
/// Plays one music track at a time on a kept object with an AudioSource, fading between tracks.
/// Fades run on unscaled time, so they go on while the game is paused.
/// </summary>
public class MusicPlayer
{
    private readonly string _name;
    private GameObject _gameObject;
    private AudioSource _source;
    private Fader _fader;
    private float _volume = 1f;
    // The fade's share of Volume, 0..1.
    private float _fade;

    public MusicPlayer(string name)
    {
        _name = name;
        EnsureObject();
    }

    /// <summary>
    /// The volume of a fully faded-in track.
    /// </summary>
    public float Volume
    {
        get { return _volume; }
        set
        {
            _volume = Mathf.Clamp01(value);
            ApplyVolume();
        }
    }

    private bool IsPlaying
    {
        get { return _source != null && _source.isPlaying; }
    }

    /// <summary>
    /// Fades out what plays and fades in the track, each over half of fade (all of it when nothing
    /// plays). The track already playing keeps playing and is faded back in.
    /// </summary>
    public void Play(MusicTrack track, float fade)
    {
        if (track == null || track.Clip == null)
        {
            Stop(false, fade);
            return;
        }

        EnsureObject();
        bool sameTrack = IsPlaying && _source.clip == track.Clip;
        Run(sameTrack ? FadeTo(1f, fade) : SwitchTo(track.Clip, fade));
    }

    /// <summary>
    /// Fades out over fade seconds and stops; immediately stops at once.
    /// </summary>
    public void Stop(bool immediately, float fade)
    {
        if (_source == null)
            return;
        if (immediately || fade <= 0f || !IsPlaying)
        {
            _fader.StopAllCoroutines();
            StopNow();
            return;
        }
        Run(FadeOutAndStop(fade));
    }

    private IEnumerator SwitchTo(AudioClip clip, float fade)
    {
        if (IsPlaying)
        {
            fade *= 0.5f;
            yield return _fader.StartCoroutine(FadeTo(0f, fade));
        }

        _source.Stop();
        _source.clip = clip;
        _fade = 0f;
        ApplyVolume();
        _source.Play();

        yield return _fader.StartCoroutine(FadeTo(1f, fade));
    }

    private IEnumerator FadeOutAndStop(float fade)
    {
        yield return _fader.StartCoroutine(FadeTo(0f, fade));
        StopNow();
    }

    // Moves the fade at the rate of a full fade over duration, so a part fade takes its part.
    private IEnumerator FadeTo(float target, float duration)
    {
        while (!Mathf.Approximately(_fade, target))
        {
            _fade = duration > 0f ? Mathf.MoveTowards(_fade, target, Time.unscaledDeltaTime / duration) : target;
            ApplyVolume();
            if (!Mathf.Approximately(_fade, target))
                yield return null;
        }
        _fade = target;
        ApplyVolume();
    }

    private void StopNow()
    {
        _source.Stop();
        _source.clip = null;
        _fade = 0f;
        ApplyVolume();
    }

    private void Run(IEnumerator routine)
    {
        _fader.StopAllCoroutines();
        _fader.StartCoroutine(routine);
    }

    private void ApplyVolume()
    {
        if (_source != null)
            _source.volume = _volume * _fade;
    }

    // The object is made again if a level reset destroyed it.
    private void EnsureObject()
    {
        if (_gameObject != null)
            return;
        _gameObject = new GameObject(_name);
        Object.DontDestroyOnLoad(_gameObject);
        _source = _gameObject.AddComponent<AudioSource>();
        _source.playOnAwake = false;
        _source.loop = true;
        _fader = _gameObject.AddComponent<Fader>();
        _fade = 0f;
        ApplyVolume();
    }

    /// <summary>
    /// Runs the fades on the player's object.
    /// </summary>
    private sealed class Fader : MonoBehaviour
    {
    }
}
