/*
 * Models a map unit with hitpoints, a floating health label, damage, healing and death handling,
 * and timed rotation. Start loads StartHitpoints, creates a label under the HUD root that follows
 * the unit, colours it by the owner's faction, and applies any rune effect on the unit's tile.
 * Damage lowers hitpoints and calls Kill at zero. Kill at once removes the unit from its tile and
 * its owner and starts OnKilled, which hides or fades the unit, plays the death effect, sets
 * IsDead, raises Killed and destroys the object. Facing and the label offset depend on the owner's
 * PlayerSide, so these need an Owner.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

public class GameUnit : NaviUnit {
  public int                      StartHitpoints;
  public string                   Name;
  public string                   LocalizedName;
  public string                   Description;
  public string[]                 Quotes;
  public Texture2D                Image;
  public GameObject               HitEffect;
  public GameObject               SpawnEffect;
  public GameObject               DeathEffect;
  public bool                     HideWhenKilled;
  public bool                     FadeWhenKilled;
  public float                    FadeTimeWhenKilled;
  public float                    FadeTimeDelayWhenKilled;
  public UnitType                 Type;
  public GameObject               GhostPrefab;
  
  /// <summary>
  /// Sound event ids; an empty id plays nothing.
  /// </summary>
  [SerializeField] private string _sfxId_Hit;
  [SerializeField] private string _sfxId_Killed;
  [SerializeField] private string _sfxId_Spawned;

  public event Action<GameUnit> HitpointsChanged;
  public event Action<GameUnit> Damaged;
  public event Action<GameUnit> Killed;

  public GamePlayer Owner { get; set; }
  public HUDText HUDText { get; set; }
  public bool IsShielded { get; set; }

  /// <summary>
  /// Side 1 uses the identity rotation; side 2 is turned 180 degrees about the Y axis.
  /// </summary>
  public Quaternion ForwardRotation {
    get { return Owner.PlayerSide == 1 ? Quaternion.Euler(0.0f, 0.0f, 0.0f) : Quaternion.Euler(0.0f, 180.0f, 0.0f); }
  }
  public Quaternion BackwardRotation {
    get { return Owner.PlayerSide == 1 ? Quaternion.Euler(0.0f, 180.0f, 0.0f) : Quaternion.Euler(0.0f, 0.0f, 0.0f); }
  }
  public Vector3 Forward {
    get { return Owner.PlayerSide == 1 ? Vector3.right : Vector3.left; }
  }

  #region HEALTH
  public Vector3 HitEffectOffset = Vector3.up * 2;
  public float DeathEffectStartDelay = 2f;
  public float DeathEffectEndDelay = 2f;

  public GameObject HealthPrefab;
  private GameObject _healthRoot;
  private UILabel _health;
  private int _hitpoints;

  /// <summary>
  /// The label update and HitpointsChanged happen only when the value actually changes.
  /// </summary>
  public int Hitpoints {
    get { return _hitpoints; }
    set {
      if (_hitpoints != value) {
        _hitpoints = value;
        OnHitpointsChanged();
      }
    }
  }

  /// <summary>
  /// IsKilled is set as soon as Kill runs; IsDead is set only after the death sequence finishes,
  /// just before the object is destroyed.
  /// </summary>
  public bool IsKilled { get; set; }
  public bool IsDead { get; set; }
  #endregion

  #region ROTATION
  public bool IsRotating { get;  private set; }
  #endregion

  #region LAST ATTACK
  public object AttackedBy { get; set; }
  #endregion


  public virtual void OnPlayerTurnStarted() {
  }

  public virtual void OnPlayerTurnEnded() {
    // The record of the last attacker lasts only until the owner's turn ends.
    AttackedBy = null;
  }

  /// <summary>
  /// A shielded unit takes nothing and only shows the shielded text. Damage is capped at the
  /// remaining hitpoints. Example: 7 damage to a 4-hitpoint unit shows -4, leaves 0 and calls Kill.
  /// Returns true only when a positive amount was taken.
  /// </summary>
  public bool Damage(int damage) {
    if (IsShielded) {
      if (HUDText != null)
        HUDText.Add(Localization.Get("HUD_SHIELDED"), Color.red, 0.0f);

      return false;
    }

    if (damage <= 0 || IsKilled)
      return false;

    if (damage > Hitpoints)
      damage = Hitpoints;

    Hitpoints -= damage;
    if (HUDText != null)
      HUDText.Add(-damage, Color.red, 0.0f);

    if (HitEffect != null)
      Instantiate(HitEffect, transform.position + HitEffectOffset, Quaternion.identity);
    
    if (!string.IsNullOrEmpty(_sfxId_Hit))
      PlaySoundTrigger.PlaySoundEvent(_sfxId_Hit);

    if (Damaged != null)
      Damaged(this);

    if (Hitpoints <= 0)
      Kill();

    return damage > 0 ? true : false;
  }
  /// <summary>
  /// There is no upper cap, so healing can raise hitpoints above StartHitpoints.
  /// </summary>
  public bool Heal(int amount) {
    if (amount <= 0 || IsKilled)
      return false;

    Hitpoints += amount;

    if (HUDText != null)
      HUDText.Add(amount, Color.green, 0.0f);

    return amount > 0 ? true : false;
  }

  public virtual void Stun() {
  }

  /// <summary>
  /// Repeat calls do nothing. Setting hitpoints to 0 updates the label and raises HitpointsChanged
  /// before the death coroutine starts.
  /// </summary>
  public void Kill() {
    if (IsKilled)
      return;

    IsKilled = true;
    Hitpoints = 0;
    StartCoroutine(OnKilled());

    // remove us from the node
    if (Node != null)
      Node.Units.Remove(this);

    if (Owner != null)
      Owner.Units.Remove(this);

    // The Kill event fires last, after the unit is gone from its tile and its owner's list.
    if (OnUnitEvent != null)
      OnUnitEvent(this, NaviUnitEvent.Kill);
  }

  #region ROTATION
  /// <summary>
  /// Turns back to the side's forward facing, by default over one second after a one-second delay.
  /// </summary>
  public void ResetRotation(float time=1.0f, float delay=1.0f) {
    Rotate(ForwardRotation, time, delay);
  }

  public void LookAt(Transform target, float time=1.0f, float delay=0.0f) {
    Vector3 desiredDir = target.position - transform.position;

    // Skipped when the target shares the unit's position, since there is then no direction to
    // face.
    if (desiredDir != Vector3.zero)
      Rotate(Quaternion.LookRotation(desiredDir), time, delay);
  }

  public void Rotate(Quaternion rotation, float time, float delay) {
    // Each call starts a separate coroutine; earlier rotations are not stopped.
    StartCoroutine(RotateRoutine(rotation, time, delay));
  }
  #endregion

  /// <summary>
  /// Moves the health label 25 units to the side toward the unit's forward direction; a unit with
  /// no owner has no forward direction and keeps its label where it is.
  /// </summary>
  public virtual void Reset() {
    if (_health == null || Owner == null)
      return;

    // reset position
    Vector3 temp = _health.transform.localPosition;
    temp.x = Forward.x * 25;
    _health.transform.localPosition = temp;
  }

  /// <summary>
  /// Example timeline: fade delay 0.5, fade 1, death effect start and end delays of 2 each mean the
  /// object is destroyed 5.5 seconds after the sequence starts.
  /// </summary>
  protected virtual IEnumerator OnKilled() {
    if (_healthRoot != null)
      Destroy(_healthRoot);

    if (!string.IsNullOrEmpty(_sfxId_Killed))
      PlaySoundTrigger.PlaySoundEvent(_sfxId_Killed);

    if (HideWhenKilled) {
      var renderers = GetComponentsInChildren<Renderer>();

      if (renderers != null) {
        foreach (var renderer in renderers)
          renderer.enabled = false;
      }
    }

    if (FadeWhenKilled) {

      if (FadeTimeDelayWhenKilled > 0)
        yield return new WaitForSeconds(FadeTimeDelayWhenKilled);

      var renderers = GetComponentsInChildren<Renderer>();

      if (renderers != null) {
        foreach (var r in renderers) {
          // Switching to a transparent shader and forcing alpha to 1 lets the tween fade each
          // renderer from fully visible down to 0.
          r.material.shader = Shader.Find("Transparent/Diffuse");
          Color c = r.material.color;
          c.a = 1.0f;
          r.material.color = c;
          TweenAlpha.Begin(r.gameObject, FadeTimeWhenKilled, 0.0f, 0.0f);
        }
      }
     
      // wait for TweenAlpha to finish
      yield return new WaitForSeconds(FadeTimeWhenKilled);
    }

    if (DeathEffect != null) {
      if (DeathEffectStartDelay > 0)
        yield return new WaitForSeconds(DeathEffectStartDelay);

      var deathEffect = Instantiate(DeathEffect, transform.position, Quaternion.identity) as GameObject;
      // A death effect that carries a NaviUnit is linked to the tile the unit stood on.
      if (deathEffect != null && deathEffect.GetComponent<NaviUnit>())
        deathEffect.GetComponent<NaviUnit>().LinkWith(Node);

      if (DeathEffectEndDelay > 0)
        yield return new WaitForSeconds(DeathEffectEndDelay);
    }

    IsDead = true;

    if (Killed != null)
      Killed(this);

    Destroy(gameObject);
  }

  private void OnHitpointsChanged() {
    if (_health != null)
      _health.text = string.Format("{0}", Hitpoints);

    if (HitpointsChanged != null)
      HitpointsChanged(this);
  }

  /// <summary>
  /// Lerps from the start rotation over timeInSeconds and ends on the target rotation; if the time
  /// is zero or less, no turn happens and the rotation is left unchanged.
  /// </summary>
  private IEnumerator RotateRoutine(Quaternion rotation, float timeInSeconds, float delay) {
    IsRotating = true;

    if (delay > 0)
      yield return new WaitForSeconds(delay);

    float turn = timeInSeconds;
    var startRotation = transform.rotation;
    while (turn > 0) {
      // The blend factor rises from 0 towards 1. Example: with 1 second, 0.25 seconds in, the
      // rotation is a quarter of the way.
      transform.rotation = Quaternion.Lerp(startRotation, rotation, 1f - turn / timeInSeconds);
      turn -= Time.deltaTime;
      yield return null;
    }
    if (timeInSeconds > 0)
      transform.rotation = rotation;

    IsRotating = false;
  }

  public virtual void Start() {
    // Without a game controller the unit keeps 0 hitpoints and gets no label.
    if (Game.Controller == null)
      return;

    if (Owner != null)
      transform.localRotation = ForwardRotation;

    // Written to the field directly, so no change event fires here; OnHitpointsChanged below shows
    // the value.
    _hitpoints = StartHitpoints;

    // handle health
    _healthRoot = NGUITools.AddChild(HUDRoot.go, HealthPrefab);

    UIFollowTarget followTarget = _healthRoot.AddComponent<UIFollowTarget>();
    followTarget.target = transform;
    followTarget.gameCamera = Camera.main;
    followTarget.uiCamera = Game.Controller.UI.GetComponentInChildren<Camera>();

    _health = _healthRoot.GetComponentInChildren<UILabel>();
    if (Owner != null) {
      // Faction IDs start at 1, so ID 1 maps to colour index 0.
      Color factionColor = Game.Controller.UI.FactionHUDColors[Owner.Warlord.FactionID - 1];
      _health.effectColor = factionColor;
    }

    OnHitpointsChanged();

    if (SpawnEffect != null)
      Instantiate(SpawnEffect, transform.position, transform.localRotation);

    Reset();

    // A unit that appears on a tile carrying a rune effect receives that effect at once.
    if (Node.RuneEffect != null)
      Node.RuneEffect.Apply(this);
    
    if (!string.IsNullOrEmpty(_sfxId_Spawned))
      PlaySoundTrigger.PlaySoundEvent(_sfxId_Spawned);
  }

  public virtual void OnDestroy() {
    if (HUDText != null)
      Destroy(HUDText.gameObject, 3f);
  }
}
