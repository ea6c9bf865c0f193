// Stand-in for the MediaPlayerCtrl video plugin: no video art is shipped, so a named file plays as a blank clip of PlaceholderLength simulated seconds.
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
    public enum MEDIA_PLAYER_STATE { NOT_READY, READY, END, PLAYING, ERROR = 6 }

    public enum MEDIA_SCALE { SCALE_X_TO_Y }

    public delegate void VideoEnd();

    public const float PlaceholderLength = 3f;

    public string m_strFileName;
    public GameObject[] m_TargetMaterial;
    public GameObject[] m_objResize;
    public bool m_bAutoPlay = true;
    public bool m_bLoop;
    public float m_fVolume = 1f;
    public MEDIA_SCALE m_ScaleValue = MEDIA_SCALE.SCALE_X_TO_Y;

    /// <summary>Raised once when a clip that does not loop reaches its end.</summary>
    public VideoEnd OnEnd;

    public MEDIA_PLAYER_STATE State { get; private set; }
    public string LoadedFile { get; private set; }
    /// <summary>Playback position and clip length, in seconds.</summary>
    public float Position { get; private set; }
    public float Duration { get; private set; }

    void Start()
    {
        // The fields are set after AddComponent, so the file is opened here rather than in Awake.
        if (string.IsNullOrEmpty(m_strFileName))
        {
            State = MEDIA_PLAYER_STATE.ERROR;
            Debug.LogWarning("MediaPlayerCtrl: no file name to play.");
            return;
        }
        LoadedFile = m_strFileName;
        Duration = PlaceholderLength;
        Position = 0f;
        State = m_bAutoPlay ? MEDIA_PLAYER_STATE.PLAYING : MEDIA_PLAYER_STATE.READY;
    }

    void Update()
    {
        if (State != MEDIA_PLAYER_STATE.PLAYING) return;
        Position += Time.deltaTime;
        if (Position < Duration) return;
        if (m_bLoop)
        {
            Position = Mathf.Repeat(Position, Duration);
            return;
        }
        Position = Duration;
        State = MEDIA_PLAYER_STATE.END;
        if (OnEnd != null) OnEnd();
    }

    public void UnLoad()
    {
        State = MEDIA_PLAYER_STATE.NOT_READY;
        LoadedFile = null;
        Position = Duration = 0f;
    }
}
