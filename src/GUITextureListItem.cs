using UnityEngine;

public class GUITextureListItem : TUIListItem
{
  public UITexture Texture;
  public Shader Shader;
  private Material _material;

  protected override void OnDataChanged(object data)
  {
    base.OnDataChanged(data);

    var texture = data as Texture2D;
    if (texture != null)
    {
      // Each item makes its own material once, so a shared one is not changed; without a Shader it
      // reuses the current material's shader.
      if (_material == null)
        _material = new Material(Shader ?? Texture.material.shader);
      Texture.material = _material;
      Texture.mainTexture = texture;
    }
  }

  /// <summary>
  /// Position among active siblings: inactive ones before this item are not counted. Returns 0 if
  /// the item is not found.
  /// </summary>
  public int GetIndex()
  {
    var inactiveBefore = 0;
    for (var i = 0; i < transform.parent.childCount; ++i)
    {
      var child = transform.parent.GetChild(i);
      if (!child.gameObject.activeSelf)
      {
        inactiveBefore++;
      }
      else if (child == transform)
      {
        return i - inactiveBefore;
      }
    }

    return 0;
  }
}
