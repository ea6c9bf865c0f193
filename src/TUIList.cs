using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows one item per data object, each a copy of Template placed under Table. Items are kept and
/// reused by later updates; the ones left over are hidden.
/// </summary>
public class TUIList : MonoBehaviour
{
    /// <summary>
    /// The object the items are placed under; a UITable or TUIGrid on it lays them out.
    /// </summary>
    public GameObject Table;

    /// <summary>
    /// The item every entry is copied from; it stays hidden itself.
    /// </summary>
    public TUIListItem Template;

    /// <summary>
    /// The items made so far, in list order; the first ones show the data of the last update.
    /// </summary>
    public List<TUIListItem> ItemTemplates = new List<TUIListItem>();

    public void Start()
    {
        HideTemplate();
    }

    public void UpdateList(IEnumerable data)
    {
        HideTemplate();
        var count = 0;

        if (data != null)
        {
            foreach (var entry in data)
            {
                TUIListItem item;
                if (count < ItemTemplates.Count && ItemTemplates[count] != null)
                {
                    item = ItemTemplates[count];
                }
                else
                {
                    item = CreateItem();
                    if (item == null) break;
                    if (count < ItemTemplates.Count) ItemTemplates[count] = item;
                    else ItemTemplates.Add(item);
                }

                // Shown before the data arrives, so the item's own handler may start tweens and
                // coroutines.
                item.gameObject.SetActive(true);
                item.Data = entry;
                count++;
            }
        }

        for (var i = count; i < ItemTemplates.Count; i++)
        {
            if (ItemTemplates[i] != null) ItemTemplates[i].gameObject.SetActive(false);
        }

        Reposition();
    }

    private TUIListItem CreateItem()
    {
        if (Template == null)
        {
            Debug.LogError("TUIList - no item template set on " + name);
            return null;
        }

        var parent = Table != null ? Table : gameObject;
        var item = NGUITools.AddChild(parent, Template.gameObject).GetComponent<TUIListItem>();
        item.name = Template.name + ItemTemplates.Count;
        return item;
    }

    private void HideTemplate()
    {
        if (Template != null) Template.gameObject.SetActive(false);
    }

    private void Reposition()
    {
        var parent = Table != null ? Table : gameObject;

        var table = parent.GetComponent<UITable>();
        if (table != null) table.Reposition();

        var grid = parent.GetComponent<TUIGrid>();
        if (grid != null) grid.Reposition();
    }
}
