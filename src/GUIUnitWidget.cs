/*
 * List item that shows a creature's image, cost, damage, hitpoints, name, and move and attack
 * direction sprites. OnDataChanged fills each assigned field from the Creature and hides the item
 * for any other data. Start adds the player power and current-player handlers at once, or when the
 * game starts. OnDestroy removes the game-start hook.
 */
using UnityEngine;

public class GUIUnitWidget : TUIListItem
{
  /// <summary>
  /// Direction flag sets that this widget and GUIUnitInfoWindow use to choose how a unit's move and
  /// attack directions are shown.
  /// </summary>
  public const CreatureDirections DIR_AHEAD_SIDES = CreatureDirections.Forward | CreatureDirections.Left | CreatureDirections.Right;
  public const CreatureDirections DIR_DIAGONALS = CreatureDirections.DiagonalForwardLeft | CreatureDirections.DiagonalForwardRight | CreatureDirections.DiagonalBackwardLeft | CreatureDirections.DiagonalBackwardRight;
  public const CreatureDirections DIR_OMNI = CreatureDirections.Forward | CreatureDirections.Left | CreatureDirections.Right | CreatureDirections.DiagonalForwardLeft | CreatureDirections.DiagonalForwardRight | CreatureDirections.DiagonalBackwardLeft | CreatureDirections.DiagonalBackwardRight;
  public const CreatureDirections DIR_OMNI_FRONT = CreatureDirections.Forward | CreatureDirections.Left | CreatureDirections.Right | CreatureDirections.DiagonalForwardLeft | CreatureDirections.DiagonalForwardRight;
  public const CreatureDirections DIR_STRAIGHTS = CreatureDirections.Forward | CreatureDirections.Backward | CreatureDirections.Left | CreatureDirections.Right;

  public UITexture Image;
  public UILabel CostLabel;
  public UILabel DamageLabel;
  public UILabel HitpointsLabel;
  public UILabel NameLabel;
  public UI2DSprite MoveDirectionSprite;
  public UI2DSprite AttackDirectionSprite;
  public Sprite SpriteMoveAheadSides;
  public Sprite SpriteMoveDiagonals;
  public Sprite SpriteMoveOmni;
  public Sprite SpriteMoveStraights;
  public Sprite SpriteAttackAheadSides;
  public Sprite SpriteAttackDiagonals;
  public Sprite SpriteAttackOmni;
  public Sprite SpriteAttackOmniFront;
  public Sprite SpriteAttackStraights;

  public Creature Unit { get; private set; }

  protected override void OnDataChanged(object data)
  {
    base.OnDataChanged(data);

    Unit = data as Creature;

    if (Unit == null)
    {
      gameObject.SetActive(false);
      return;
    }

    Image.mainTexture = Unit.Image;
    // Image and CostLabel are required; the remaining labels and sprites are optional.
    CostLabel.text = string.Format("{0}", Unit.RavenCost);

    if (DamageLabel != null)
    {
      // A range shows both ends: 2 and 4 give "2-4", while equal values give a single number such
      // as "3".
      if (Unit.MinDamage != Unit.MaxDamage)
      {
        DamageLabel.text = string.Format("{0}-{1}", Unit.MinDamage, Unit.MaxDamage);
      }
      else
      {
        DamageLabel.text = string.Format("{0}", Unit.MinDamage);
      }
    }

    if (HitpointsLabel != null)
    {
      // A creature that is active in the hierarchy shows its current hitpoints; an inactive one
      // shows its starting value.
      if (Unit.gameObject.activeInHierarchy == true)
      {
        HitpointsLabel.text = string.Format("{0}", Unit.Hitpoints);
      }
      else
      {
        HitpointsLabel.text = string.Format("{0}", Unit.StartHitpoints);
      }
    }

    if (NameLabel != null)
    {
      NameLabel.text = Localization.Get(Unit.LocalizedName);
    }

    if (MoveDirectionSprite != null)
    {
      // Tests run in order and the first match wins, so a creature whose flags pass both the omni
      // and straight tests gets the omni sprite.
      if (Unit.MoveDirections.IsSet(DIR_OMNI))
      {
        MoveDirectionSprite.sprite2D = SpriteMoveOmni;
      }
      else if (Unit.MoveDirections.IsSet(DIR_STRAIGHTS))
      {
        MoveDirectionSprite.sprite2D = SpriteMoveStraights;
      }
      else if (Unit.MoveDirections.IsSet(DIR_AHEAD_SIDES))
      {
        MoveDirectionSprite.sprite2D = SpriteMoveAheadSides;
      }
      else if (Unit.MoveDirections.IsSet(DIR_DIAGONALS))
      {
        MoveDirectionSprite.sprite2D = SpriteMoveDiagonals;
      }
      else
      {
        // Clears the sprite when no set matches, so an earlier creature's icon is not left behind.
        MoveDirectionSprite.sprite2D = null;
      }
    }

    if (AttackDirectionSprite != null)
    {
      // Attack adds the front-only omni set, tried after full omni and before straight.
      if (Unit.AttackDirections.IsSet(DIR_OMNI))
      {
        AttackDirectionSprite.sprite2D = SpriteAttackOmni;
      }
      else if (Unit.AttackDirections.IsSet(DIR_OMNI_FRONT))
      {
        AttackDirectionSprite.sprite2D = SpriteAttackOmniFront;
      }
      else if (Unit.AttackDirections.IsSet(DIR_STRAIGHTS))
      {
        AttackDirectionSprite.sprite2D = SpriteAttackStraights;
      }
      else if (Unit.AttackDirections.IsSet(DIR_AHEAD_SIDES))
      {
        AttackDirectionSprite.sprite2D = SpriteAttackAheadSides;
      }
      else if (Unit.AttackDirections.IsSet(DIR_DIAGONALS))
      {
        AttackDirectionSprite.sprite2D = SpriteAttackDiagonals;
      }
      else
      {
        AttackDirectionSprite.sprite2D = null;
      }
    }

    RefreshDisabledState();
  }

  private void OnPlayerRavenpowerChanged(int oldRavenpower, int ravenpower)
  {
    return;
  }

  private void OnGameStarted()
  {
    // Start calls this directly when there is no controller, so this guard is needed.
    if (Game.Controller == null)
    {
      return;
    }

    if (Game.Controller.Player1 != null)
    {
      Game.Controller.Player1.RavenPowerChanged += OnPlayerRavenpowerChanged;
    }

    if (Game.Controller.Player2 != null)
    {
      Game.Controller.Player2.RavenPowerChanged += OnPlayerRavenpowerChanged;
    }

    Game.Controller.CurrentPlayerChanged += OnPlayerChanged;

    RefreshDisabledState();
  }

  private void OnPlayerChanged(GamePlayer player)
  {
    RefreshDisabledState();
  }

  private void RefreshDisabledState()
  {
    return;
  }

  public void Start()
  {
    // Waits for the event only while a game is pending; otherwise it handles game start at once.
    if (Game.Controller != null && Game.Controller.IsGameStarted == false)
    {
      Game.Controller.GameStarted += OnGameStarted;
    }
    else
    {
      OnGameStarted();
    }
  }

  public void OnDestroy()
  {
    if (Game.Controller != null)
    {
      // GameStarted is removed even if it was never added; removing a handler that isn't there
      // does nothing.
      Game.Controller.GameStarted -= OnGameStarted;
    }
  }
}
