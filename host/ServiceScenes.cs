using UnityEngine;

/// <summary>The services' scenes: the credits screen (the competition dialog is a prefab in Resources/GUI).</summary>
public static partial class Scenes
{
    static partial void RegisterServices()
    {
        Engine.RegisterScene("UI-Credits", Credits);
    }

    /// <summary>
    /// The credits: GUIRootCredits fills the table from its two label templates, then scrolls it up until
    /// the end mark (sorted after the zero-padded line names) reaches the table's origin.
    /// </summary>
    static void Credits()
    {
        var root = Kit.UIRoot("Credits");
        var credits = root.AddComponent<GUIRootCredits>();
        credits.Table = Kit.Add<UITable>(root, "Table");
        credits.Table.sorting = UITable.Sorting.Alphabetic;
        credits.HeaderTemplate = Kit.Label(credits.Table.gameObject, "HeaderTemplate");
        credits.BodyTemplate = Kit.Label(credits.Table.gameObject, "BodyTemplate");
        credits.EndTransform = Kit.Child(credits.Table.gameObject, "End").transform;
    }
}
