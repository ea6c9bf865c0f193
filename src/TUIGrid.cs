using UnityEngine;

/// <summary>
/// Lays out its active children in child order: left to right in rows of MaxPerLine cells (one row
/// when 0), rows going down, each cell CellWidth by CellHeight.
/// </summary>
public class TUIGrid : MonoBehaviour
{
    public float CellWidth = 200f;
    public float CellHeight = 200f;
    public int MaxPerLine;

    /// <summary>
    /// Makes the next Update lay the children out.
    /// </summary>
    public bool repositionNow;

    public void Start()
    {
        Reposition();
    }

    public void Update()
    {
        if (!repositionNow) return;
        repositionNow = false;
        Reposition();
    }

    public void Reposition()
    {
        var index = 0;
        foreach (Transform child in transform)
        {
            if (!child.gameObject.activeSelf) continue;

            var column = MaxPerLine > 0 ? index % MaxPerLine : index;
            var row = MaxPerLine > 0 ? index / MaxPerLine : 0;
            child.localPosition = new Vector3(column * CellWidth, -row * CellHeight, child.localPosition.z);
            index++;
        }
    }
}
