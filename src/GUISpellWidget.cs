/*
 * List item that shows a Rune's image, cost and cooldown, and dims itself when the current player
 * can't cast the spell. A data change fills the fields and calls Refresh. Start hooks the player
 * power and current-player events once the game has started, so Refresh reruns on those changes.
 * OnDestroy removes the hooks.
 */
using UnityEngine;

public class GUISpellWidget : TUIListItem
{
  public UITexture Image;
  public UILabel CostLabel;
  public UILabel CooldownLabel;
  public bool Animate = true;

  public Rune Spell { get; private set; }

  protected override void OnDataChanged(object data)
  {
    Spell = data as Rune;

    // Data that is not a Rune hides the item instead of leaving old content on show.
    if (Spell == null)
    {
      Debug.LogError("GUISpellWidget - data has to be a Rune object!");
      gameObject.SetActive(false);
      return;
    }

    Image.mainTexture = Spell.Image.Texture2D;

    if (CostLabel != null)
    {
      CostLabel.text = string.Format("{0}", Spell.RavenCost);
    }

    Refresh();

    gameObject.SetActive(true);

    if (Animate == true)
    {
      iTween.PunchScale(gameObject, Vector3.one, 1f);
      // Fades in from fully transparent to opaque over 0.1 seconds while the scale punch plays.
      TweenAlpha t = TweenAlpha.Begin(gameObject, 0.1f, 1);
      t.from = 0f;
    }
  }

  private void Refresh()
  {

    // With no game controller, the widget shows at full brightness with no cooldown counter.
    if (Game.Controller == null)
    {
      gameObject.SetBrightness(1f);

      if (CooldownLabel != null)
      {
        CooldownLabel.enabled = false;
      }

      return;
    }

    // Brighten/darken if enabled or not
    if (Game.Controller.CurrentPlayer == null ||
        Spell == null ||
        Game.Controller.IsTurnEnding == true)
    {
      // Leaves the cooldown label as it was.
      gameObject.SetBrightness(0.5f);
      return;
    }
    else
    {
      GamePlayer currentPlayer = Game.Controller.CurrentPlayer;
      // Full brightness needs all three: a local human player, a ready spell and enough power. For
      // example, cost 3 with power 2 gives 0.5.
      gameObject.SetBrightness(currentPlayer.IsLocalHumanPlayer && Spell.IsReady && currentPlayer.Power >= Spell.RavenCost ? 1f : 0.5f);

      if (CooldownLabel != null)
      {
        if (Spell.IsReady)
        {
          CooldownLabel.enabled = false;
        }
        else
        {
          CooldownLabel.text = string.Format("{0}", Spell.ReadyInRounds);
          CooldownLabel.enabled = true;
        }

      }
    }
  }

  #region Listeners

  private void OnGameStarted()
  {
    // Assumes both players exist once the game has started.
    Game.Controller.Player1.RavenPowerChanged += OnPlayerRavenpowerChanged;
    Game.Controller.Player2.RavenPowerChanged += OnPlayerRavenpowerChanged;
    Game.Controller.CurrentPlayerChanged += OnPlayerChanged;
  }

  private void OnPlayerRavenpowerChanged(int oldRavenpower, int ravenpower)
  {
    Refresh();
  }

  private void OnPlayerChanged(GamePlayer player)
  {
    Refresh();
  }

  #endregion

  public void Start()
  {
    if (Game.Controller != null)
    {
      if (Game.Controller.IsGameStarted == true)
      {
        OnGameStarted();
      }
      else
      {
        Game.Controller.GameStarted += OnGameStarted;
      }
    }
  }

  public void OnDestroy()
  {
    if (Game.Controller != null)
    {
      if (Game.Controller.Player1 != null)
      {
        Game.Controller.Player1.RavenPowerChanged -= OnPlayerRavenpowerChanged;
      }

      if (Game.Controller.Player2 != null)
      {
        Game.Controller.Player2.RavenPowerChanged -= OnPlayerRavenpowerChanged;
      }

      Game.Controller.CurrentPlayerChanged -= OnPlayerChanged;
      Game.Controller.GameStarted -= OnGameStarted;
    }
  }
}
