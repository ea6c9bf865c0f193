// Stand-in for the community CameraFade script: fades a full-screen overlay colour over simulated time; the colour is kept as state, nothing is drawn.
using UnityEngine;

public class CameraFade : MonoBehaviour
{
    /// <summary>The overlay now; clear (transparent black) until a fade starts.</summary>
    public Color CurrentScreenOverlayColor = new Color(0f, 0f, 0f, 0f);
    public Color TargetScreenOverlayColor = new Color(0f, 0f, 0f, 0f);

    Color _startColor;
    float _duration, _elapsed;
    bool _fading;

    /// <summary>Fades from the current overlay to the new one over fadeDuration seconds (at once when 0 or less).</summary>
    public void StartFade(Color newScreenOverlayColor, float fadeDuration)
    {
        TargetScreenOverlayColor = newScreenOverlayColor;
        if (fadeDuration <= 0f)
        {
            CurrentScreenOverlayColor = newScreenOverlayColor;
            _fading = false;
            return;
        }
        _startColor = CurrentScreenOverlayColor;
        _duration = fadeDuration;
        _elapsed = 0f;
        _fading = true;
    }

    void Update()
    {
        if (!_fading) return;
        _elapsed += Time.deltaTime;
        float t = Mathf.Clamp01(_elapsed / _duration);
        CurrentScreenOverlayColor = Color.Lerp(_startColor, TargetScreenOverlayColor, t);
        if (t >= 1f) _fading = false;
    }
}
