/*
 * Pairs a minimized and a maximized GUIUnitWidget for the same creature, showing one at a time. It
 * dims the pair when the current player can't place that creature. Handlers on player power and
 * current-player changes, added at game start, rerun RefreshHighlight.
 */
using UnityEngine;
using Unit = Creature;

public class GUIUnitWidgetContainer : TUIListItem
{
  public GUIUnitWidget Minimized;
  public GUIUnitWidget Maximized;

  public Unit Unit { get; private set; }
  /// <summary>
  /// Tells which child is shown; Start begins with the minimized one.
  /// </summary>
  public bool IsMaximized { get { return Maximized.isActiveAndEnabled; } }

  protected override void OnDataChanged(object data)
  {
    Unit = data as Unit;
    // Both widgets get the same data, so switching size shows the same creature.
    Minimized.Data = data;
    Maximized.Data = data;
  }

  public void SetMaximized()
  {
    Minimized.gameObject.SetActive(false);
    Maximized.gameObject.SetActive(true);
  }

  public void SetMinimized()
  {
    Maximized.gameObject.SetActive(false);
    Minimized.gameObject.SetActive(true);
  }

  public void RefreshHighlight()
  {
    // While a turn is ending, the brightness is left as it was.
    if (Game.Controller == null || Game.Controller.IsTurnEnding == true)
    {
      return;
    }
    var currentPlayer = Game.Controller.CurrentPlayer;
    // Also needs room for one more creature: with MaxPlayerCreatures at 5, a player who already
    // holds 5 is dimmed whatever their power.
    var isEnoughRavenPower = currentPlayer != null && Unit != null && currentPlayer.IsLocalHumanPlayer && currentPlayer.Power >= Unit.RavenCost && currentPlayer.NumberOfCreatures < Game.Controller.MaxPlayerCreatures;

    gameObject.SetBrightness(isEnoughRavenPower ? 1f : 0.5f);
  }

  private void OnGameStarted()
  {
    if (Game.Controller == null)
    {
      return;
    }

    if ((bool)Game.Controller.Player1)
    {
      Game.Controller.Player1.RavenPowerChanged += delegate(int oldRavenPower, int newRavenPower)
      {
        RefreshHighlight();
      };
    }

    if (Game.Controller.Player2 != null)
      {
        Game.Controller.Player2.RavenPowerChanged += delegate(int oldRavenPower, int newRavenPower)
        {
          RefreshHighlight();
        };
    }

    Game.Controller.CurrentPlayerChanged += delegate(GamePlayer player)
    {
      RefreshHighlight();
    };

    RefreshHighlight();
  }

  public void Start()
  {
    SetMinimized();

    if (Game.Controller != null && Game.Controller.IsGameStarted == false)
    {
      Game.Controller.GameStarted += OnGameStarted;
    }
    else
    {
      OnGameStarted();
    }
  }
}
