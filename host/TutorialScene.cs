using System.Collections.Generic;
using UnityEngine;

/// <summary>The Tutorial scene, loaded beside the training battleground: the scripted lessons' message box and tap hint.</summary>
public static partial class Scenes
{
    static partial void RegisterTutorial()
    {
        Engine.RegisterScene("Tutorial", Tutorial);
    }

    static void Tutorial()
    {
        var root = Kit.UIRoot("Tutorial Root");
        var tutorial = root.AddComponent<GUIRootTutorial>();
        tutorial.MessageBoxObject = Kit.Child(root, "MessageBox", false);
        tutorial.MessageLabel = Kit.Label(tutorial.MessageBoxObject, "Message");
        tutorial.ContinueLabel = Kit.Label(tutorial.MessageBoxObject, "Continue");

        // The hint finger: its animation's object is shown while a tap is hinted; the hand says so on the screen.
        tutorial.FingerObject = Kit.Child(Kit.Child(root, "FingerLayer"), "Finger");
        tutorial.FingerAnimation = Kit.Add<UISpriteAnimation>(tutorial.FingerObject, "FingerAnimation");
        tutorial.FingerAnimation.loop = false;
        tutorial.FingerAnimation.SpriteNames = new List<string> { "tap01", "tap02" };
        tutorial.FingerAnimation.gameObject.AddComponent<UISprite>().spriteName = "tap01";
        Kit.Texture(tutorial.FingerAnimation.gameObject, "Hand").mainTexture = new Texture2D(1, 1) { name = "tap hint" };
        tutorial.FingerTouchSprite = Kit.Texture(tutorial.FingerObject, "FingerTouch");
    }
}
