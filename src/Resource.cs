using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// A serialisable asset reference that holds either a direct asset or a path to load through
/// Unity's Resources.
/// </summary>
[Serializable]
public class Resource
{
  [SerializeField] private Object _asset;
  [SerializeField] private string _path;

  public Object Asset {
    // A direct asset wins; otherwise the path is loaded on every read, with no caching.
    get { return _asset != null ? _asset : Resources.Load(_path); }
    // Assigning an asset clears the path, so only the direct reference remains.
    set { _asset = value; _path = null; }
  }

  /// <summary>
  /// Typed views return null when the asset is of a different type.
  /// </summary>
  public Texture Texture { get { return Asset as Texture; } set { Asset = value; } }
  public Texture2D Texture2D { get { return Asset as Texture2D; } set { Asset = value; } }
  public AudioClip AudioClip { get { return Asset as AudioClip; } set { Asset = value; } }
}
