/*
 * Keeps a unit and a board tile linked, and walks the unit over the board frame by frame. LinkWith
 * keeps Node and that tile's Units list in step, and spawning goes through it. MoveTo takes a
 * straight-line path from MapNav and runs MoveRoutine. During a walk the unit stays on its start
 * tile; it joins the goal only when the walk ends, and then OnMovementStopped runs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A unit standing on a board tile, moving from tile to tile over frames.
/// </summary>
public class NaviUnit : MonoBehaviour
{
    public delegate void UnitEventDelegate(NaviUnit unit, int eventCode);

    /// <summary>
    /// Event codes that units send, under the values GameController reads them as global::UnitEvent.
    /// </summary>
    public static class UnitEvent
    {
        /// <summary>
        /// Each code is cast from global::UnitEvent, so it matches the value GameController
        /// compares against; MOVE_END is 0.
        /// </summary>
        public const int MOVE_END = (int)global::UnitEvent.MovementStopped;
        public const int ATTACK_START = (int)global::UnitEvent.AttackStart;
        public const int ATTACK_END = (int)global::UnitEvent.AttackDone;
    }

    public TileNode.TileTypes MoveTileLayers = TileNode.TileTypes.Normal | TileNode.TileTypes.Resource;
    public TileNode.TileTypes OccupyTileLayers = TileNode.TileTypes.Normal | TileNode.TileTypes.Resource;
    public bool IsFlying;
    public float moveSpeed = 4f;

    protected UnitEventDelegate OnUnitEvent;

    private List<TileNode> _path;

    public TileNode Node { get; set; }
    public MapNav MapNav { get; set; }
    public bool IsMoving { get; private set; }
    public TileNode MoveToNode { get; private set; }

    /// <summary>
    /// True while a tile still ahead on the current path holds another unit or an obstacle.
    /// </summary>
    public bool IsPathBlocked
    {
        get
        {
            // The goal tile is left out, so a unit waiting there does not count as blocking; only
            // tiles between start and goal do.
            return IsMoving && _path != null && _path.Any(n => n != MoveToNode
                && (n.Units.Any(u => u != this) || n.TileTypesMask.IsSet(TileNode.TileTypes.Obstacle)));
        }
    }

    public static NaviUnit SpawnUnit(GameObject prefab, MapNav map, TileNode node)
    {
        if (prefab == null || node == null)
            return null;

        var go = (GameObject)Instantiate(prefab, node.transform.position, Quaternion.identity);
        var unit = go.GetComponent<NaviUnit>();
        // A prefab without a NaviUnit is destroyed again and the spawn gives null.
        if (unit == null)
        {
            Destroy(go);
            return null;
        }

        unit.MapNav = map;
        // MapNav is set first, so LinkWith keeps the given map rather than taking the tile's.
        unit.LinkWith(node);
        return unit;
    }

    public virtual void Init(UnitEventDelegate callback)
    {
        OnUnitEvent = callback;
    }

    /// <summary>
    /// Leaves the current tile and stands on the given one.
    /// </summary>
    public void LinkWith(TileNode node)
    {
        // Leaving the old tile before joining the new one keeps the unit off two Units lists at
        // once; a null node leaves it on no tile and where it stands.
        if (Node != null)
            Node.Units.Remove(this);

        Node = node;
        if (node == null)
            return;

        if (!node.Units.Contains(this))
            node.Units.Add(this);
        if (MapNav == null)
            MapNav = node.MapNav;
        transform.position = node.transform.position;
    }

    public List<TileNode> GetPathTo(TileNode node)
    {
        var map = MapNav ?? (Node != null ? Node.MapNav : null);
        if (map == null || Node == null)
            return null;
        return map.GetPath(Node, node);
    }

    public virtual bool MoveTo(TileNode node)
    {
        // Only one MoveRoutine may run at a time.
        if (node == null || node == Node || IsMoving)
            return false;

        var path = GetPathTo(node);
        if (path == null || path.Count == 0)
            return false;

        StartCoroutine(MoveRoutine(path));
        return true;
    }

    protected virtual void OnMovedToNode(TileNode node)
    {
    }

    protected virtual void OnMovementStopped()
    {
    }

    private IEnumerator MoveRoutine(List<TileNode> path)
    {
        IsMoving = true;
        _path = path;
        // From (0,0) to (2,3) the path is (1,1), (2,2), (2,3), so MoveToNode is (2,3).
        MoveToNode = path[path.Count - 1];
        var startNode = Node;

        foreach (var node in path)
        {
            var target = node.transform.position;
            // Gets within 0.001 units of the tile; at speed 4 and 60 frames a second, each frame
            // moves about 0.067.
            while ((transform.position - target).sqrMagnitude > 1e-6f)
            {
                transform.position = Vector3.MoveTowards(transform.position, target, moveSpeed * Time.deltaTime);
                yield return null;
            }

            OnMovedToNode(node);

            // A unit taken off its tile on the way (killed by a rune) stops where it is.
            if (startNode != null && !startNode.Units.Contains(this))
            {
                IsMoving = false;
                _path = null;
                yield break;
            }
        }

        LinkWith(MoveToNode);
        IsMoving = false;
        _path = null;
        OnMovementStopped();
    }
}
