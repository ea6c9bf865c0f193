using UnityEngine;

/// <summary>
/// Flag tests and conversions for directions and the other flag masks.
/// </summary>
public static class CreatureDirectionsExtensions
{
    static readonly CreatureDirections[] _all =
    {
        CreatureDirections.Forward, CreatureDirections.Backward, CreatureDirections.Left, CreatureDirections.Right,
        CreatureDirections.DiagonalForwardLeft, CreatureDirections.DiagonalForwardRight,
        CreatureDirections.DiagonalBackwardLeft, CreatureDirections.DiagonalBackwardRight
    };

    /// <summary>True when every flag of value is set in mask.</summary>
    public static bool IsSet(this CreatureDirections mask, CreatureDirections value) { return (mask & value) == value; }

    public static bool IsSet(this TileNode.TileTypes mask, TileNode.TileTypes value) { return (mask & value) == value; }

    public static bool IsSet(this UnitType mask, UnitType value) { return (mask & value) == value; }

    public static bool IsSet(this int mask, UnitType value) { return (mask & (int)value) == (int)value; }

    /// <summary>The board step of one direction for a creature turned by rotation (not normalized: a diagonal is one tile on each axis).</summary>
    public static Vector3 ToVectorDirection(this CreatureDirections direction, Quaternion rotation)
    {
        Vector3 v = Vector3.zero;
        if (direction.IsSet(CreatureDirections.Forward)) v += Vector3.forward;
        if (direction.IsSet(CreatureDirections.Backward)) v += Vector3.back;
        if (direction.IsSet(CreatureDirections.Left)) v += Vector3.left;
        if (direction.IsSet(CreatureDirections.Right)) v += Vector3.right;
        if (direction.IsSet(CreatureDirections.DiagonalForwardLeft)) v += Vector3.forward + Vector3.left;
        if (direction.IsSet(CreatureDirections.DiagonalForwardRight)) v += Vector3.forward + Vector3.right;
        if (direction.IsSet(CreatureDirections.DiagonalBackwardLeft)) v += Vector3.back + Vector3.left;
        if (direction.IsSet(CreatureDirections.DiagonalBackwardRight)) v += Vector3.back + Vector3.right;
        return rotation * v;
    }

    /// <summary>The compass directions of a mask for a creature of the given side (side 1 faces North).</summary>
    public static MapDirections ToMapDirections(this CreatureDirections directions, int side)
    {
        var result = MapDirections.None;
        foreach (var d in _all)
        {
            if (!directions.IsSet(d)) continue;
            var v = d.ToVectorDirection(side == 1 ? Quaternion.identity : Quaternion.Euler(0f, 180f, 0f));
            int x = Mathf.RoundToInt(v.x), z = Mathf.RoundToInt(v.z);
            if (z > 0) result |= x < 0 ? MapDirections.NorthWest : x > 0 ? MapDirections.NorthEast : MapDirections.North;
            else if (z < 0) result |= x < 0 ? MapDirections.SouthWest : x > 0 ? MapDirections.SouthEast : MapDirections.South;
            else result |= x < 0 ? MapDirections.West : MapDirections.East;
        }
        return result;
    }
}
