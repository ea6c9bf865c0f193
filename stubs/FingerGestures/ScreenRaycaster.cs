// Stand-in for FingerGestures: picks the object under a screen point through a list of cameras.
using UnityEngine;

public class ScreenRaycaster : MonoBehaviour
{
    /// <summary>Asked in order; the first camera whose ray hits a collider wins.</summary>
    public Camera[] Cameras = new Camera[0];

    public bool Raycast(Vector2 screenPos, out RaycastHit hit)
    {
        foreach (var cam in Cameras)
        {
            if (cam == null || !cam.isActiveAndEnabled) continue;
            if (Physics.Raycast(cam.ScreenPointToRay(screenPos), out hit, cam.farClipPlane, cam.cullingMask)) return true;
        }
        hit = default(RaycastHit);
        return false;
    }
}
