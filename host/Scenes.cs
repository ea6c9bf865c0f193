using UnityEngine;

/// <summary>Builds each level the code loads, in code: only the objects and fields that the code looks up or binds.</summary>
public static class Scenes
{
    public static void RegisterAll()
    {
        Engine.RegisterScene("UI-MainMenu", MainMenu);
    }

    static void MainMenu()
    {
        new GameObject("UI Root");
    }
}
