using UnityEngine;

public static class ComponentExtensions {
    /// <summary>
    /// Returns or adds a component to a game object.
    /// </summary>
    /// <typeparam name="T">The component type.</typeparam>
    /// <returns>The component added or already existing.</returns>
    public static T GetOrAddComponent<T>(this Component component) where T: Component {
        T result = component.GetComponent<T>();

        if (result == null) {
            result = component.gameObject.AddComponent<T>();
        }

        return result;
    }
}
