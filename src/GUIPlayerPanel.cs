/*
 * Keeps one player's HUD panel in step with that player. SetPlayer moves the event subscriptions
 * from the old player to the new one and fills in the avatar, power, creature count and life force
 * straight away. After that, the player's events refresh the labels and the target fill amounts,
 * and Update eases the two fill sprites toward those targets every frame. Turn changes from the
 * game controller toggle the end-turn button, the turn indicator, the slide tweens and the avatar
 * tint.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUIPlayerPanel : MonoBehaviour
{
    public UITexture AvatarImage;

    public UILabel PowerMainLabel;
    public UILabel PowerSubLabel;
    public UI2DSprite PowerSprite;

    public GameObject LifeForceContainer;
    public UILabel LifeForceLabel;
    public UI2DSprite LifeForceSprite;

    public GUIIdleTweener EndTurnTweener;
    public GameObject TurnIndicator;
    public GameObject EndTurnButton;
    public UITweener Tweener;

    public GameObject LifeforceLossEffect;

    public Transform UnitsParent;
    public UIToggle[] UnitToggles;

    /// <summary>
    /// Target fill for PowerSprite, which Update moves toward it. Targets are scaled by 0.36, so
    /// full power maps to a fill amount of 0.36.
    /// </summary>
    private float _ravenpowerFillAmount;
    /// <summary>
    /// Replaced by the scaled life force value as soon as a player is set.
    /// </summary>
    private float _lifeForceFillAmount = 1;

    public GamePlayer Player { get; private set; }

    public void SetPlayer(GamePlayer player)
    {
        // Returns early for the same player, so its handlers are not subscribed a second time.
        if (Player == player)
            return;

        // The old player is unsubscribed first so its events stop updating this panel after the
        // swap.
        if (Player != null)
        {
            Player.RavenPowerChanged -= OnRavenPowerChanged;
            Player.MaxRavenPowerChanged -= OnRavenPowerChanged;
            Player.CreatureSpawned -= CreatureSpawned;
            Player.CreatureKilled -= CreatureKilled;
            Player.LifeForceChanged -= OnPlayerLifeForceChanged;
        }

        Player = player;

        if (Player != null)
        {
            AvatarImage.mainTexture = Player.Warlord.AvatarImage.Texture;

            SetRavenPowerLabel();

            UpdateCreatureCount(Player.NumberOfCreatures);

            LifeForceLabel.text = string.Format("{0}", player.LifeForce);
            // Example: 5 of 10 life force gives 0.5 × 0.36 = 0.18.
            _lifeForceFillAmount = (float)player.LifeForce / player.LifeForceMax * 0.36f;

            Player.RavenPowerChanged += OnRavenPowerChanged;
            Player.MaxRavenPowerChanged += OnRavenPowerChanged;
            Player.CreatureSpawned += CreatureSpawned;
            Player.CreatureKilled += CreatureKilled;
            Player.LifeForceChanged += OnPlayerLifeForceChanged;
        }

        // Applies the current turn state at once instead of waiting for the next turn change.
        if (Game.Controller != null)
        {
            OnCurrentPlayerChanged(Game.Controller.CurrentPlayer);
        }

        if (EndTurnTweener != null)
        {
            // These delegates read Player when they run, not when they are assigned, so they
            // follow later SetPlayer calls. The idle condition holds on the local human's turn
            // while power is below 4, and it resets when any key is held with power at 4 or more.
            EndTurnTweener.UpdateCondition =
                delegate
                {
                    return Player.IsHumanPlayer && Player.IsLocalPlayer && Player.IsPlayerTurn &&
                           Player.Power < 4;
                };
            EndTurnTweener.ResetCondition =
                delegate
                {
                    return Input.anyKey
                           && Player.Power >=
                           4;
                };
        }
    }

    private void SetRavenPowerLabel()
    {
        PowerMainLabel.text = string.Format("{0}", Player.Power);
        PowerSubLabel.text = string.Format("{0}", Player.MaxPower);
        // Example: power 3 of a maximum of 6 gives 0.5 × 0.36 = 0.18.
        _ravenpowerFillAmount = (float)Player.Power / Player.MaxPower * 0.36f;

        // The sprite flashes on every power change and also when a player is first set.
        StartCoroutine(GameExtensions.Flash(PowerSprite, Color.white, 0.2f, UITweener.Method.Linear));
    }

    private void UpdateCreatureCount(int units)
    {
        // Turns toggles on in order, one per creature. With 2 creatures and 5 toggles, indices 0
        // and 1 are on. Creatures beyond the toggle count are not shown, and 0 clears all.
        for (int i = 0; i < UnitToggles.Length; i++)
        {
            UnitToggles[i].value = i < units;
        }
    }

    private void SpawnLifeforceLossEffect()
    {
        if (LifeforceLossEffect != null)
        {
            // The effect is parented beside the avatar at its local origin, and the loss sound
            // plays only when instantiation returned an object.
            GameObject ghost = (GameObject)Instantiate(LifeforceLossEffect);

            if (ghost != null)
            {
                ghost.transform.parent = AvatarImage.transform.parent;
                ghost.transform.localPosition = Vector3.zero;
                PlaySoundTrigger.PlaySoundEvent("UI_Lose-Life");
            }
        }
    }

    public void Start()
    {
        // These subscriptions are paired with the unsubscriptions in OnDestroy.
        Game.Controller.CurrentPlayerChanged += OnCurrentPlayerChanged;
        Game.Controller.GameEnded += OnGameEnded;
    }

    public void OnDestroy()
    {
        if (Game.Controller != null)
        {
            Game.Controller.CurrentPlayerChanged -= OnCurrentPlayerChanged;
            Game.Controller.GameEnded -= OnGameEnded;
        }

        // SetPlayer(null) detaches every player event so no handlers remain on the destroyed
        // panel.
        SetPlayer(null);
    }

    public void Update()
    {
        if (Player != null)
        {
            // Each frame Lerp covers a fixed share of the remaining gap, so the bar eases out, and
            // the Approximately check stops the writes once it arrives. At 60 fps power closes
            // about 8% of the gap per frame, while life force uses factor 3 and moves more slowly.
            if (!Mathf.Approximately(PowerSprite.fillAmount, _ravenpowerFillAmount))
            {
                PowerSprite.fillAmount = Mathf.Lerp(PowerSprite.fillAmount, _ravenpowerFillAmount, Time.deltaTime * 5f);
            }

            if (!Mathf.Approximately(LifeForceSprite.fillAmount, _lifeForceFillAmount))
            {
                LifeForceSprite.fillAmount = Mathf.Lerp(LifeForceSprite.fillAmount, _lifeForceFillAmount, Time.deltaTime * 3f);
            }
        }
    }

    private void OnGameEnded(GamePlayer winner)
    {
        TurnIndicator.SetActive(false);
    }

    private void OnCurrentPlayerChanged(GamePlayer gamePlayer)
    {
        // The end-turn button also needs a local human player, while the indicator shows for
        // whichever panel owns the turn. Both stay hidden in the tutorial.
        bool isMyTurn = Player != null && gamePlayer == Player && Player.IsLocalHumanPlayer &&
                        Game.GameMode != GameMode.Tutorial;
        if (EndTurnButton != null)
        {
            EndTurnButton.SetActive(isMyTurn);
        }
        TurnIndicator.SetActive(Player != null && gamePlayer == Player && Game.GameMode != GameMode.Tutorial);

        // Only in human-vs-human custom games without screen flip, the panel's tweens play in
        // reverse on its own turn and forward otherwise.
        if (Game.IsCustomGameHumanVsHuman && !Game.FlipScreen && gamePlayer != null)
        {
            var tweeners = Tweener.GetComponents<UITweener>();
            foreach (var t in tweeners)
            {
                if (gamePlayer == Player)
                {
                    t.PlayReverse();
                }
                else
                {
                    t.PlayForward();
                }
            }
        }

        if (Game.GameMode != GameMode.Tutorial)
        {
            // The avatar is dimmed to 55% grey whenever another player, or no player, has the
            // turn.
            AvatarImage.color = gamePlayer == Player ? Color.white : new Color(0.55f, 0.55f, 0.55f);
        }
    }

    private void OnRavenPowerChanged(int oldRavenPower, int newRavenPower)
    {
        SetRavenPowerLabel();
    }

    private void CreatureSpawned(Creature creature)
    {
        // The count is read from the creature's owner rather than from Player.
        UpdateCreatureCount(creature.Owner.NumberOfCreatures);
    }

    private void CreatureKilled(Creature creature)
    {
        UpdateCreatureCount(creature.Owner.NumberOfCreatures);
    }

    private void OnPlayerLifeForceChanged(int remainingLife)
    {
        // The routine never waits, so StartCoroutine runs its whole body immediately.
        StartCoroutine(OnPlayerLifeForceChangedRoutine(remainingLife));
    }

    IEnumerator OnPlayerLifeForceChangedRoutine(int remainingLife)
    {
        // The loss effect and sound play on every life force change event this panel receives.
        SpawnLifeforceLossEffect();
        LifeForceLabel.text = string.Format("{0}", remainingLife);
        _lifeForceFillAmount = (float)remainingLife / Player.LifeForceMax * 0.36f;
        yield break;
    }
}
