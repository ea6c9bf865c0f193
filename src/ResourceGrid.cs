using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Data asset pairing a named, numbered grid with a preview image and a list of integer tile
/// values.
/// </summary>
public class ResourceGrid : ScriptableObject
{
  public string Name;
  public int Id = -1;
  public Resource PreviewImage = new Resource();
  public List<int> ResourceTiles = new List<int>();
}
