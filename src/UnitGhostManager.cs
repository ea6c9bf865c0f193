using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows a see-through copy of a creature on the tile it would move or spawn to.
/// </summary>
public class UnitGhostManager : MonoBehaviour
{
    private static UnitGhostManager _instance;
    private readonly Dictionary<Creature, GameObject> _ghosts = new Dictionary<Creature, GameObject>();

    public static UnitGhostManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<UnitGhostManager>() ?? new GameObject("Unit Ghosts").AddComponent<UnitGhostManager>();
            return _instance;
        }
    }

    public void ShowGhost(Creature creature, TileNode node)
    {
        if (creature == null || node == null)
            return;

        GameObject ghost;
        // A ghost destroyed elsewhere still has its entry, so it is rebuilt here.
        if (!_ghosts.TryGetValue(creature, out ghost) || ghost == null)
        {
            // Without a GhostPrefab the ghost is an empty object that marks the place but shows
            // nothing.
            ghost = creature.GhostPrefab != null ? (GameObject)Instantiate(creature.GhostPrefab) : new GameObject();
            ghost.name = creature.Name + " (ghost)";
            ghost.transform.parent = transform;
            _ghosts[creature] = ghost;
        }

        ghost.transform.position = node.transform.position;
        ghost.transform.rotation = creature.Owner != null ? creature.ForwardRotation : Quaternion.identity;
        ghost.SetActive(true);
    }

    public void HideGhost(Creature creature)
    {
        GameObject ghost;
        if (creature != null && _ghosts.TryGetValue(creature, out ghost))
        {
            if (ghost != null)
                Destroy(ghost);
            _ghosts.Remove(creature);
        }
    }

    public void HideGhosts()
    {
        foreach (var ghost in _ghosts.Values)
        {
            if (ghost != null)
                Destroy(ghost);
        }
        _ghosts.Clear();
    }
}
