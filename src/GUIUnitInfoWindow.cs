/*
 * Shows one shared pop-up with a creature's details. Show loads the window prefab into the static
 * Instance the first time. It then fills the labels, including a random quote and text for move
 * and action directions, hands the unit to the embedded widget, turns off camera input and
 * activates the window. Hide deactivates it, runs the stored callback once and turns camera input
 * back on. Start puts the window's camera first in the scene's ScreenRaycaster camera list.
 */
using UnityEngine;

public class GUIUnitInfoWindow : MonoBehaviour
{
  private const string RESOURCE_PATH = "GUI/UI-UnitInfoWindow";
  private static System.Action _hideCallback;

  public UILabel DescriptionLabel;
  public UILabel QuoteLabel;
  public UILabel MoveDirectionLabel;
  public UILabel ActionDirectionLabel;
  public UILabel RangeLabel;
  public UILabel ActionLabel;
  public UILabel PowercostLabel;
  public UILabel LoyaltyLabel;
  public UILabel NameLabel;
  public UITexture UnitImage;

  public GUIUnitWidget UnitWidget;

  public static GUIUnitInfoWindow Instance { get; private set; }

  public static bool IsVisible
  {
    // False when no window has been created yet or when it is hidden.
    get { return Instance != null && Instance.isActiveAndEnabled; }
  }

  public static void Show(Creature unit, System.Action hideCallback = null)
  {
    if (Instance == null)
    {
      Instance = (Instantiate(Resources.Load(RESOURCE_PATH, typeof(GUIUnitInfoWindow)))) as GUIUnitInfoWindow;

      if (Instance == null)
      {
        Debug.LogError("Missing prefab for GUIUnitInfoWindow!");
        return;
      }
    }

    // Only one callback is kept, so calling Show again replaces one that has not run.
    _hideCallback = hideCallback;

    Instance.UnitImage.mainTexture = unit.Image;
    Instance.NameLabel.text = Localization.Get(unit.LocalizedName);
    Instance.QuoteLabel.text = GetQuote(unit);
    // For example, a Healer with MinDamage 3 reads "Motivate 3"; other attack types read
    // "Demotivate".
    Instance.ActionLabel.text = string.Format("{0} {1}", unit.AttackType == AttackType.Healer ? "Motivate" : "Demotivate", unit.MinDamage);
    Instance.PowercostLabel.text = string.Format("{0}", unit.RavenCost);
    Instance.LoyaltyLabel.text = string.Format("{0}", unit.StartHitpoints);
    Instance.DescriptionLabel.text = Localization.Get(unit.Description);

    // The first matching test wins, in the same order GUIUnitWidget uses for its direction
    // sprites.
    if (unit.MoveDirections.IsSet(GUIUnitWidget.DIR_OMNI))
    {
      Instance.MoveDirectionLabel.text = "Omni";
    }
    else if (unit.MoveDirections.IsSet(GUIUnitWidget.DIR_STRAIGHTS))
    {
      Instance.MoveDirectionLabel.text = "Straight";
    }
    else if (unit.MoveDirections.IsSet(GUIUnitWidget.DIR_AHEAD_SIDES))
    {
      Instance.MoveDirectionLabel.text = "Ahead Sides";
    }
    else if (unit.MoveDirections.IsSet(GUIUnitWidget.DIR_DIAGONALS))
    {
      Instance.MoveDirectionLabel.text = "Diagonal";
    }
    else
    {
      Instance.MoveDirectionLabel.text = "N/A";
    }

    // Attack directions also test the front-only omni set, between full omni and straight.
    if (unit.AttackDirections.IsSet(GUIUnitWidget.DIR_OMNI))
    {
      Instance.ActionDirectionLabel.text = "Omni";
    }
    else if (unit.AttackDirections.IsSet(GUIUnitWidget.DIR_OMNI_FRONT))
    {
      Instance.ActionDirectionLabel.text = "Omni Front";
    }
    else if (unit.AttackDirections.IsSet(GUIUnitWidget.DIR_STRAIGHTS))
    {
      Instance.ActionDirectionLabel.text = "Straight";
    }
    else if (unit.AttackDirections.IsSet(GUIUnitWidget.DIR_AHEAD_SIDES))
    {
      Instance.ActionDirectionLabel.text = "Ahead Sides";
    }
    else if (unit.AttackDirections.IsSet(GUIUnitWidget.DIR_DIAGONALS))
    {
      Instance.ActionDirectionLabel.text = "Diagonal";
    }
    else
    {
      Instance.ActionDirectionLabel.text = "N/A";
    }

    Instance.UnitWidget.Data = unit;

    // Show and Hide here expect Game.Controller to exist.
    Game.Controller.CameraController.InputEnabled = false;

    Instance.SetGameObjectActive(true);
  }

  private static string GetQuote(GameUnit unit)
  {
    var text = string.Empty;

    if (unit != null && unit.Quotes != null && unit.Quotes.Length > 0)
    {
      // The upper bound is exclusive, so with three quotes the index is 0, 1 or 2.
      text = Localization.Get(unit.Quotes[Random.Range(0, unit.Quotes.Length)]);
    }

    return text;
  }

  public void Hide()
  {
    gameObject.SetActive(false);

    if (_hideCallback != null)
    {
      _hideCallback();
      _hideCallback = null;
    }

    Game.Controller.CameraController.InputEnabled = true;
  }

  /// <summary>
  /// Start runs once per window instance, so each instance inserts its camera only once.
  /// </summary>
  public void Start()
  {
    var screenRaycaster = FindObjectOfType(typeof(ScreenRaycaster))  as ScreenRaycaster;

    if (screenRaycaster != null)
    {
      var camera = GetComponentInChildren<Camera>();
      var cameraList = new System.Collections.Generic.List<Camera>(screenRaycaster.Cameras);

      cameraList.Insert(0, camera);
      screenRaycaster.Cameras = cameraList.ToArray();
    }
  }
}
