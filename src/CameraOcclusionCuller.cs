/*
 * Each frame, finds scene objects that sit in front of or around this transform and makes them
 * transparent. LateUpdate uses one of three probes, chosen by CastMethod, to find colliders on
 * LayerMask. It passes each hit transform to MakeTransparent, which attaches or reuses an
 * AutoTransparent component and asks it to stay transparent. Start must run first, because it
 * fills in the default ray directions and caches the transform every probe uses.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Camera occlusion sample using the AutoTransparent shader found on the unify wiki.
/// http://wiki.unity3d.com/index.php/Camera_Occlusion
/// </summary>
public class CameraOcclusionCuller : MonoBehaviour
{
    /// <summary>
    /// Fade and Disable are declared here, but objects are always made transparent.
    /// </summary>
    public enum CullMethods
    {
        Fade,
        Disable
    }

    public enum CastMethods
    {
        RayCast,
        OverlapSphere,
        CapsuleCast
    }

    public CastMethods CastMethod;
    public LayerMask LayerMask;
    public List<Vector3> RayDirections;
    public Shader ReplacementShader;
    public float Radius = 10f;

    private Transform _transform;

    /// <summary>
    /// Makes the specified transform and it's children transparent.
    /// </summary>
    /// <param name="t">The transform to make transparent.</param>
    private void MakeTransparent(Transform t)
    {
        Renderer renderer = t.renderer;

        if (renderer == null)
        {
            if (t.parent != null)
                renderer = t.parent.GetComponent<Renderer>();

            if (renderer == null)
            {
                Debug.Log("No Renderer Found in Parent");
                return;
            }
        }

        var transparent = renderer.GetOrAddComponent<AutoTransparent>();

        if (ReplacementShader != null)
            transparent.ReplacementShader = ReplacementShader;

        // This runs for every hit in every LateUpdate, so the object is kept transparent for as
        // long as a probe keeps hitting it.
        transparent.StayTransparent();

        int count = t.childCount;
        for (int i = 0; i < count; i++)
        {
            Transform child = t.GetChild(i);

            //Recursive call
            if (child != null && child.renderer != null)
                MakeTransparent(child);
        }
    }

    public void Start()
    {
        // An empty inspector list is replaced with five local-space directions. All point forward
        // along z and fan out from -0.2 to 0.2 on x, and the inner two tilt slightly down.
        if (!RayDirections.Any())
        {
            RayDirections = new List<Vector3>(5)
            {
                new Vector3(-0.2f, 0, 1),
                new Vector3(-0.1f, -0.1f, 1),
                new Vector3(0, 0, 1),
                new Vector3(0.1f, -0.1f, 1),
                new Vector3(0.2f, 0, 1)
            };
        }

        _transform = transform;
    }

    public void LateUpdate()
    {
        switch (CastMethod)
        {
            case CastMethods.RayCast:

                foreach (var rayDir in RayDirections)
                {
                    Vector3 dir = _transform.TransformDirection(rayDir);
                    var ray = new Ray(_transform.position, dir);

                    Debug.DrawRay(_transform.position, dir, Color.red, 1f);

                    // RaycastAll with unlimited length returns every collider along the ray, not
                    // only the nearest, so objects behind the first hit fade too.
                    var rayHits = Physics.RaycastAll(ray, float.MaxValue, LayerMask);

                    foreach (RaycastHit hitInfo in rayHits)
                    {
                        MakeTransparent(hitInfo.transform);
                    }
                }

                break;
            case CastMethods.OverlapSphere:

                // Catches everything within Radius of the position, whichever way the transform
                // faces.
                Collider[] hits = Physics.OverlapSphere(_transform.position, Radius, LayerMask);

                foreach (Collider col in hits)
                {
                    MakeTransparent(col.transform);
                }
                break;

            case CastMethods.CapsuleCast:

                Vector3 camDir = _transform.forward;
                var pos = _transform.position;
                // Sweeps a capsule of radius Radius, whose axis runs two units ahead, along the
                // forward direction with no distance limit.
                RaycastHit[] results = Physics.CapsuleCastAll(pos, pos + camDir * 2, Radius, camDir, float.MaxValue, LayerMask);

                foreach (RaycastHit hitInfo in results)
                {
                    MakeTransparent(hitInfo.transform);
                }

                break;
        }


    }
}
