using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The board: nodesXCount tiles along X in a row, nodesYCount rows stacked along +Z, stored row-major.
/// Row 0 is side 1's edge. The tutorial's tile numbers are laid out for 7 tiles a row and 9 rows.
/// </summary>
public class MapNav : MonoBehaviour
{
    public int nodesXCount = 7;
    public int nodesYCount = 9;
    public float TileSize = 1f;
    public TileNode[] nodes;

    private readonly Dictionary<TileNode, Color> _tileColors = new Dictionary<TileNode, Color>();

    public bool IsFlipped { get; private set; }

    public TileNode GetNode(int column, int row)
    {
        if (column < 0 || column >= nodesXCount || row < 0 || row >= nodesYCount)
            return null;
        return nodes[row * nodesXCount + column];
    }

    /// <summary>
    /// The tile that the other device knows under this index: the board turned half a circle.
    /// </summary>
    public TileNode GetFlippedNode(int idx)
    {
        int flipped = nodes.Length - 1 - idx;
        return flipped >= 0 && flipped < nodes.Length ? nodes[flipped] : null;
    }

    /// <summary>
    /// Turns the view of the board half a circle, for the player who now sits at the other end.
    /// </summary>
    public void Flip()
    {
        IsFlipped = !IsFlipped;
    }

    /// <summary>
    /// The tiles a unit passes from one tile to another, stepping along rows, columns and diagonals:
    /// without the start, with the goal.
    /// </summary>
    public List<TileNode> GetPath(TileNode from, TileNode to)
    {
        if (from == null || to == null)
            return null;

        var path = new List<TileNode>();
        int column = from.Column, row = from.Row;
        while (column != to.Column || row != to.Row)
        {
            column += System.Math.Sign(to.Column - column);
            row += System.Math.Sign(to.Row - row);
            path.Add(GetNode(column, row));
        }
        return path;
    }

    public void ShowAllTileNodes(bool show)
    {
        foreach (var node in nodes)
            node.renderer.enabled = show;
    }

    public void ShowTileNodeMarkers(bool show)
    {
        foreach (var node in nodes)
            node.ShowMarker(show);
    }

    public void ResetTileNodeMarkers()
    {
        foreach (var node in nodes)
        {
            node.SetMarkerMaterial(null);
            node.OnHover(false);
            node.renderer.material.color = _tileColors[node];
        }
    }

    private void Awake()
    {
        if (nodes == null || nodes.Length == 0)
            CreateNodes();

        foreach (var node in nodes)
        {
            _tileColors[node] = node.renderer.material.color;
            for (int i = 0; i < 8; i++)
            {
                int[] step = LinkSteps[i];
                node.NodeLinks[i] = GetNode(node.Column + step[0], node.Row + step[1]);
            }
        }
    }

    private static readonly int[][] LinkSteps =
    {
        new[] { -1, 0 }, new[] { 1, 0 }, new[] { 0, 1 }, new[] { 0, -1 },
        new[] { -1, 1 }, new[] { 1, 1 }, new[] { -1, -1 }, new[] { 1, -1 }
    };

    private void CreateNodes()
    {
        nodes = new TileNode[nodesXCount * nodesYCount];
        for (int i = 0; i < nodes.Length; i++)
        {
            var tile = new GameObject("Tile " + i);
            tile.transform.parent = transform;
            tile.transform.localPosition = new Vector3(i % nodesXCount * TileSize, 0f, i / nodesXCount * TileSize);
            tile.AddComponent<MeshRenderer>();
            tile.AddComponent<BoxCollider>().size = new Vector3(TileSize, 0.1f, TileSize);
            var node = tile.AddComponent<TileNode>();
            node.Idx = i;
            node.MapNav = this;
            nodes[i] = node;
        }
    }
}
