using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// One board tile: its units, its kind, who controls it, a rune lying on it and its marker.
/// </summary>
public class TileNode : MonoBehaviour
{
    [System.Flags]
    public enum TileTypes
    {
        Normal = 1,
        Resource = 2,
        Obstacle = 4,
        Player1 = 8,
        Player2 = 16
    }

    public const TileTypes AllTileTypes = TileTypes.Normal | TileTypes.Resource | TileTypes.Obstacle | TileTypes.Player1 | TileTypes.Player2;

    public int Idx;
    public MapNav MapNav;
    public TileTypes TileTypesMask = TileTypes.Normal;
    public Renderer Marker;

    /// <summary>The neighbouring tiles: [0] and [1] beside it in its row, [2] and [3] in the rows after and before, then the diagonals.</summary>
    public TileNode[] NodeLinks = new TileNode[8];

    public List<NaviUnit> Units = new List<NaviUnit>();

    private Material _defaultMarkerMaterial;

    public GamePlayer ControlledByPlayer { get; set; }
    public RuneEffect RuneEffect { get; set; }

    public bool IsOccupied
    {
        get { return Units.Count > 0; }
    }

    public int Column
    {
        get { return Idx % MapNav.nodesXCount; }
    }

    public int Row
    {
        get { return Idx / MapNav.nodesXCount; }
    }

    public bool IsMarkerShown
    {
        get { return Marker != null && Marker.gameObject.activeSelf; }
    }

    public bool IsResourceTile()
    {
        return TileTypesMask.IsSet(TileTypes.Resource);
    }

    #region Neighbours

    /// <summary>
    /// Walks each set direction, turned by rotation, up to range tiles. A walk stops before a tile
    /// whose kind does not fit layers and, when units block, after the first occupied tile.
    /// </summary>
    public List<TileNode> GetNeighbours(Quaternion rotation, CreatureDirections directions, int range, TileTypes layers = AllTileTypes, bool unitsBlock = false)
    {
        var result = new List<TileNode>();
        for (int bit = 0; bit < 8; bit++)
        {
            var direction = (CreatureDirections)(1 << bit);
            if (!directions.IsSet(direction))
                continue;

            foreach (var node in GetNeighbours(direction.ToVectorDirection(rotation), range, layers, unitsBlock))
            {
                if (!result.Contains(node))
                    result.Add(node);
            }
        }
        return result;
    }

    /// <summary>
    /// The tiles along one line from this tile, nearest first.
    /// </summary>
    public List<TileNode> GetNeighbours(Vector3 direction, int range, TileTypes layers = AllTileTypes, bool unitsBlock = false)
    {
        var result = new List<TileNode>();
        int dx = Mathf.RoundToInt(direction.x), dz = Mathf.RoundToInt(direction.z);
        if (dx == 0 && dz == 0)
            return result;

        for (int step = 1; step <= range; step++)
        {
            var node = MapNav.GetNode(Column + dx * step, Row + dz * step);
            if (node == null || !layers.IsSet(node.TileTypesMask))
                break;

            result.Add(node);
            if (unitsBlock && node.IsOccupied)
                break;
        }
        return result;
    }

    /// <summary>
    /// The tiles around this one, up to range steps away in any direction, that hold a unit.
    /// </summary>
    public List<TileNode> GetAllInRangeWithUnits(int range)
    {
        return MapNav.nodes.Where(n => n != this && n.IsOccupied && TileCountTo(n) <= range).ToList();
    }

    /// <summary>
    /// The number of steps to the tile, moving one tile along a row, a column or a diagonal each step.
    /// </summary>
    public int TileCountTo(TileNode node)
    {
        if (node == null)
            return 0;
        return Mathf.Max(Mathf.Abs(node.Column - Column), Mathf.Abs(node.Row - Row));
    }

    #endregion

    #region Markers

    public void SetMarkerMaterial(Material material)
    {
        if (Marker != null)
            Marker.material = material ?? _defaultMarkerMaterial;
    }

    public void Show(bool show = true)
    {
        ShowMarker(show);
    }

    public void ShowMarker(bool show)
    {
        if (Marker != null)
            Marker.gameObject.SetActive(show);
    }

    public void OnHover(bool isOver)
    {
        if (Marker != null)
            Marker.transform.localScale = Vector3.one * (isOver ? 1.2f : 1f);
    }

    #endregion

    private void Awake()
    {
        if (Marker == null)
        {
            var marker = new GameObject("Marker");
            marker.transform.parent = transform;
            marker.transform.localPosition = Vector3.up * 0.01f;
            Marker = marker.AddComponent<MeshRenderer>();
            marker.SetActive(false);
        }
        _defaultMarkerMaterial = Marker.material;
    }
}
