// Stand-in for NGUI: EventDelegate, the callback lists of buttons, toggles, inputs and tweens.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A callback, or a method named on a MonoBehaviour. The target and method name are the serialized part,
/// so Instantiate re-points them into the clone; a callback that is not a named method of a
/// MonoBehaviour (a closure) is not copied, as in Unity.
/// </summary>
[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    public MonoBehaviour target;
    public string methodName;
    Callback _callback;

    public EventDelegate() { }

    public EventDelegate(Callback call)
    {
        _callback = call;
        if (call != null && call.Target is MonoBehaviour mb && !call.Method.Name.StartsWith("<"))
        {
            target = mb;
            methodName = call.Method.Name;
        }
    }

    public EventDelegate(MonoBehaviour target, string methodName)
    {
        this.target = target;
        this.methodName = methodName;
    }

    public bool Execute()
    {
        if (_callback != null)
        {
            if (_callback.Target is UnityEngine.Object o && o == null) return false;
            _callback();
            return true;
        }
        if (target == null || string.IsNullOrEmpty(methodName)) return false;
        return Messages.Invoke(target, methodName);
    }

    bool Matches(Callback call)
    {
        if (_callback != null) return _callback.Equals(call);
        return call != null && ReferenceEquals(call.Target, target) && call.Method.Name == methodName;
    }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (var del in list.ToArray()) del?.Execute();
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return null;
        foreach (var del in list) if (del != null && del.Matches(callback)) return del;
        var added = new EventDelegate(callback);
        list.Add(added);
        return added;
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        return list != null && list.RemoveAll(del => del != null && del.Matches(callback)) > 0;
    }
}
