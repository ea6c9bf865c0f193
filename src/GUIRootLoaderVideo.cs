using UnityEngine;

/// <summary>
/// Root of the UI-LoaderVideo scene: plays Video with the GUIVideoPlayer below it, then clears
/// IsRunning and removes itself, which is what Game waits for.
/// </summary>
public class GUIRootLoaderVideo : MonoBehaviour
{
    /// <summary>
    /// The video to play; set before the scene is loaded. Null plays nothing.
    /// </summary>
    public static Video Video;

    public static bool IsRunning { get; private set; }

    private GUIVideoPlayer _player;
    private bool _finished;

    public void Awake()
    {
        IsRunning = true;
    }

    public void Start()
    {
        _player = GetComponentInChildren<GUIVideoPlayer>();

        if (Video == null || _player == null)
        {
            if (Video != null) Debug.LogWarning("GUIRootLoaderVideo - no GUIVideoPlayer to play the video with");
            Finish();
            return;
        }

        _player.PlayEnded += OnPlayEnded;
        StartCoroutine(_player.Play(Video));
    }

    private void OnPlayEnded()
    {
        Finish();
    }

    private void Finish()
    {
        if (_finished) return;
        _finished = true;

        if (_player != null) _player.PlayEnded -= OnPlayEnded;
        IsRunning = false;
        Destroy(gameObject);
    }

    public void OnDestroy()
    {
        // Removed some other way (a scene change), it must not leave Game waiting.
        IsRunning = false;
    }
}
