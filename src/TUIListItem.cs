using UnityEngine;

/// <summary>
/// An entry of a TUIList: shows the data object it is given.
/// </summary>
public class TUIListItem : MonoBehaviour
{
    private object _data;

    /// <summary>
    /// Setting it, even to the same object again, lets the item show the data anew.
    /// </summary>
    public object Data
    {
        get { return _data; }
        set
        {
            _data = value;
            OnDataChanged(value);
        }
    }

    protected virtual void OnDataChanged(object data)
    {
    }
}
