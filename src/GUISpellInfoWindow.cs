/*
 * Shows one shared pop-up that describes a spell. Show loads the window from a Resources prefab
 * into a static instance the first time, fills its labels from the Rune, turns off camera input
 * and activates the window. Hide reverses this: it deactivates the window, runs the stored
 * callback once and turns camera input back on. Start puts the window's camera first in the
 * scene's ScreenRaycaster camera list.
 */
using UnityEngine;

public class GUISpellInfoWindow : MonoBehaviour
{
  private const string RESOURCE_PATH = "GUI/UI-SpellInfoWindow";
  /// <summary>
  /// Created on the first Show and reused after that; if the prefab fails to load, this stays null
  /// and the next Show tries again.
  /// </summary>
  private static GUISpellInfoWindow _instance;
  /// <summary>
  /// Only one callback is held, so a later Show replaces a pending one without running it.
  /// </summary>
  private static System.Action _hideCallback;

  public UILabel DescriptionLabel;
  public UILabel CooldownLabel;
  public UITexture Image;
  public UILabel NameLabel;
  public UILabel QuoteLabel;
  public UILabel PowercostLabel;
  public UILabel TurnsUntilReadyLabel;

  public static void Show(Rune spell, System.Action hideCallback = null)
  {
    if (_instance == null)
    {
      _instance = (Instantiate(Resources.Load(RESOURCE_PATH, typeof(GUISpellInfoWindow)))) as GUISpellInfoWindow;

      if (_instance == null)
      {
        Debug.LogError("Missing prefab for GUISpellInfoWindow!");
        return;
      }
    }

    _hideCallback = hideCallback;

    _instance.Image.mainTexture = spell.Image.Texture2D;
    _instance.NameLabel.text = Localization.Get(spell.LocalizedName);

    // Falls back to the raw name when the localization lookup yields null or empty text.
    if (string.IsNullOrEmpty(_instance.NameLabel.text))
    {
      _instance.NameLabel.text = spell.Name;
    }

    _instance.QuoteLabel.text = GetQuote(spell);
    _instance.PowercostLabel.text = string.Format("{0}", spell.RavenCost);
    _instance.CooldownLabel.text = string.Format("{0}", spell.CooldownTime);
    _instance.DescriptionLabel.text = spell.Description;

    if (spell.ReadyInRounds > 0)
    {
      _instance.TurnsUntilReadyLabel.text = string.Format("Rounds until Special Ability is ready: {0}", spell.ReadyInRounds);
    }

    // Disabled for ready spells, so text left from an earlier spell is not shown.
    _instance.TurnsUntilReadyLabel.enabled = spell.ReadyInRounds > 0;

    if (Game.Controller != null)
    {
      Game.Controller.CameraController.InputEnabled = false;
    }

    _instance.SetGameObjectActive(true);
  }

  private static string GetQuote(Rune spell)
  {
    return string.Empty;
  }

  public void Hide()
  {
    gameObject.SetActive(false);

    if (_hideCallback != null)
    {
      _hideCallback();
      _hideCallback = null;
    }

    if (Game.Controller != null)
    {
      Game.Controller.CameraController.InputEnabled = true;
    }
  }

  public void Start()
  {
    var screenRaycaster = FindObjectOfType(typeof(ScreenRaycaster)) as ScreenRaycaster;

    if (screenRaycaster != null)
    {
      var camera = GetComponentInChildren<Camera>();
      var cameraList = new System.Collections.Generic.List<Camera>(screenRaycaster.Cameras);

      cameraList.Insert(0, camera);
      screenRaycaster.Cameras = cameraList.ToArray();
    }
  }
}
