/*
 * List item that shows a string at a random uniform label scale; a null or empty string leaves the
 * label unchanged.
 */
using UnityEngine;

public class GUIStringListItem : TUIListItem
{
  public UILabel Label;
  public int MinLabelSize = 12;
  public int MaxLabelSize = 12;

  protected override void OnDataChanged(object data)
  {
    base.OnDataChanged(data);

    string str = data as string;

    if (!string.IsNullOrEmpty(str))
    {
      Label.text = str;

      // The integer Range excludes the maximum, so bounds of 10 and 14 give 10 to 13, and equal
      // bounds give that value.
      int size = Random.Range(MinLabelSize, MaxLabelSize);
      Label.transform.localScale = new Vector3(size, size, 1f);
    }
  }
}
