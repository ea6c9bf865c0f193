// Stand-in for the community TaskManager script: runs coroutines for static code on a kept, hidden object.
using System.Collections;
using UnityEngine;

public class TaskManager : MonoBehaviour
{
    static TaskManager _runner;

    /// <summary>Starts the routine at once (to its first yield); it keeps running across level loads.</summary>
    public static Coroutine StartTask(IEnumerator routine)
    {
        // Made on first use and again after anything (such as an engine reset) destroyed it.
        if (!_runner)
        {
            var go = new GameObject("TaskManager");
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            _runner = go.AddComponent<TaskManager>();
        }
        return _runner.StartCoroutine(routine);
    }
}
