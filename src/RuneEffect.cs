/*
 * Keeps a rune's effect alive after the cast and binds it to the target tile or unit. It counts
 * down on each current-player change, reapplies Continuous effects on each tick, and shows the
 * remaining count on a HUD label that follows it. When the count reaches zero, or the unit's
 * hitpoints fall to zero or below, DestroyRoutine undoes the rune once through Rune.RemoveEffect
 * and destroys the objects. Init must be called right after creation; Start subscribes to player
 * changes and OnDestroy unsubscribes. Tile effects register themselves on TileNode.RuneEffect and
 * hide a resource tile's ground quad while present.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class RuneEffect : MonoBehaviour
{
    public enum EffectTypes
    {
        Single,
        Continuous,
    }

    public EffectTypes EffectType;
    public GameObject DurationPrefab;
    public GameObject DestroyEffect;
    public float DestroyTime = 1f;
    /// <summary>
    /// The stacking slot among effects on the same target, where -1 means unassigned. ValidateOrder
    /// picks the slot, and unit labels move down 16 units for each slot.
    /// </summary>
    public int Order = -1;

    private Rune _rune;
    private int _duration;
    /// <summary>
    /// Holds the TileNode or the GameUnit the effect is bound to, depending on the rune's
    /// TargetType.
    /// </summary>
    private Object _target;
    private GameController _game;
    private GameObject _durationObject;
    private UILabel _durationLabel;
    /// <summary>
    /// Guards DestroyRoutine so the rune's undo runs only once.
    /// </summary>
    private bool _isRemoved;

    public Rune Rune { get { return _rune; } }
    public TileNode Node { 
        get { return _target as TileNode; }
        // Releases the current tile first, but only if it is registered there, and shows its
        // ground quad again. A new tile is bound only for tile-targeted runes, so setting null, or
        // a tile for a unit rune, only releases.
        set
        {
            if (Node != null && Node.RuneEffect == this)
            {
                Node.RuneEffect = null;

                if (Node.IsResourceTile())
                {
                    var sacredGroundQuad = Node.transform.FindChild("resource/sacredGroundOffset/Quad");
                    if (sacredGroundQuad != null)
                        sacredGroundQuad.gameObject.SetActive(true);
                }
            }

            TileNode node = value;
            if (node != null && _rune != null && _rune.TargetType == TargetType.TileNode)
            {
                transform.position = node.transform.position;
                transform.parent = node.transform;
                _target = node;
                value.RuneEffect = this;

                if (node.IsResourceTile())
                {
                    var sacredGroundQuad = node.transform.FindChild("resource/sacredGroundOffset/Quad");
                    if (sacredGroundQuad != null)
                        sacredGroundQuad.gameObject.SetActive(false);
                }
            }
        }
    }
    public int Duration { get { return _duration; } }

    public void Init(Rune rune, TileNode node)
    {
        if (node == null || rune == null) return;

        _rune = rune;
        // Doubled because the countdown drops on every current-player change. For example,
        // Duration 2 lasts four changes.
        _duration = rune.Duration * 2;
        if (_duration <= 0)
        {
            Debug.LogError("RuneEffect::Init - Rune duration must be > 0!");

            enabled = false;
            Destroy(gameObject);
            return;
        }

        switch (_rune.TargetType)
        {
            case TargetType.TileNode:
                Node = node;
                break;

            case TargetType.Unit:
                var unit = node.Units.FirstOrDefault() as GameUnit;
                if (unit != null)
                {
                    var scale = Vector3.one;
                    // Shield effects keep unit scale. Other effects copy the scale of the unit's
                    // first child.
                    if (_rune.RuneType != Rune.Type.Shield)
                    {
                        var child = unit.transform.GetChild(0); // creature scale
                        if (child != null)
                            scale = child.localScale;
                    }
                    transform.position = unit.transform.position;
                    transform.parent = unit.transform;
                    transform.localScale = scale;
                    _target = unit;
                    // Lets a unit's death end the effect early. OnDestroy removes this handler.
                    unit.HitpointsChanged += OnUnitHitpointsChanged;
                }
                else
                {
                    enabled = false;
                    Destroy(gameObject);
                    return;
                }
                break;
        }

        // The order must be settled before the label is placed, since the label's height depends
        // on Order.
        ValidateOrder();
        AddDurationLabel();
    }

    /// <summary>
    /// Runs on each tick with time left. Only Continuous effects reapply, and a tile effect
    /// reapplies to whichever unit stands on the tile now. Every tick refreshes the label.
    /// </summary>
    public void Apply()
    {
        if (_rune == null) return;

        if (EffectType == EffectTypes.Continuous)
        {
            if (_target is GameUnit)
            {
                var unit = _target as GameUnit;
                _rune.ApplyEffect(unit);
            }
            else if (_target is TileNode)
            {
                var node = _target as TileNode;
                var unit = node.Units.FirstOrDefault() as GameUnit;
                if (unit != null)
                {
                    _rune.ApplyEffect(unit);
                }
            }
        }

        if (_durationLabel != null)
            _durationLabel.text = string.Format("{0}", _duration);
    }

    /// <summary>
    /// Applies the rune to the given unit whatever the EffectType is.
    /// </summary>
    public void Apply(GameUnit unit)
    {
        if (_rune == null || unit == null) return;

        _rune.ApplyEffect(unit);
    }

    public void Remove()
    {
        StartCoroutine(DestroyRoutine());
    }

    void OnUnitHitpointsChanged(GameUnit unit)
    {
        if (unit == null) return;

        // The undo runs once even if hitpoints change again while at zero or below.
        if (unit.Hitpoints <= 0)
        {
            StartCoroutine(DestroyRoutine());
        }
    }

    void AddDurationLabel()
    {
        // The label is parented to the HUD root and follows this object's transform. The prefab
        // must contain a UILabel.
        _durationObject = NGUITools.AddChild(HUDRoot.go, DurationPrefab);

        var followTarget = _durationObject.AddComponent<UIFollowTarget>();
        followTarget.target = transform;
        followTarget.gameCamera = Camera.main;
        followTarget.uiCamera = Game.Controller.UI.GetComponentInChildren<Camera>();

        _durationLabel = _durationObject.GetComponentInChildren<UILabel>();
        _durationLabel.text = string.Format("{0}", _duration);

        UpdateDurationLabelPosition();
    }

    void UpdateDurationLabelPosition()
    {
        var pos = _durationLabel.transform.localPosition;
        var color = Color.cyan;

        var unit = _target as GameUnit;
        // The label sits behind the unit's facing; for example, Forward.x 1 gives x -28. Unit
        // labels start at y 19 and tile labels sit at y -24.
        pos.x = unit != null ? unit.Forward.x * -28f : 0f;
        pos.y = unit != null ? 19 : -24;

        switch (_rune.RuneType)
        {
            case Rune.Type.Damage:
                color = Color.red;
                break;
            case Rune.Type.Heal:
                color = Color.green;
                break;
            case Rune.Type.Shield:
                color = Color.cyan;
                break;
            case Rune.Type.Obstacle:
                color = Color.gray;
                break;
            case Rune.Type.Speed:
                // This reads Value again, so a random Speed rune may roll a different number than
                // the one it applied.
                color = _rune.Value < 1 ? Color.yellow : Color.magenta;
                break;
        }
        color.a = 0.75f;

        if (unit != null)
        {
            // For example, Order 2 moves the label from 19 down to -13.
            pos.y -= Order*16;
        }

        _durationLabel.transform.localPosition = pos;
        _durationLabel.color = color;

        var sprite = _durationObject.GetComponentInChildren<UISprite>();
        if (sprite != null)
        {
            pos.x -= 6;
            pos.y += 2;
            sprite.transform.localPosition = pos;
        }
    }

    void ValidateOrder()
    {
        var mono = _target as MonoBehaviour;
        var effects = mono.GetComponentsInChildren<RuneEffect>().ToList();
        // Counts up from the current Order until no other effect on the target holds that slot.
        // For example, -1 with slot 0 taken ends at 1.
        while (Order == -1 || effects.Find(effect => effect != this && effect.Order == Order) != null)
        {
            Order++;
        }
    }

    void OnCurrentPlayerChanged(GamePlayer player)
    {
        if (player == null) return;

        if (_rune != null && _duration > 0)
        {
            // One tick for each current-player change. At zero the effect ends; otherwise it
            // reapplies.
            _duration--;
            if (_duration <= 0)
            {
                Remove();
            }
            else
            {
                Apply();
            }
        }
    }

    IEnumerator DestroyRoutine()
    {
        // The rune's effect is undone once, however many times the unit dies or the effect ends.
        if (_isRemoved)
            yield break;
        _isRemoved = true;

        if (_target is GameUnit)
        {
            _rune.RemoveEffect(_target as GameUnit);
        }
        else if (_target is TileNode)
        {
            _rune.RemoveEffect(_target as TileNode);
        }
        // Releases the tile registration. For unit targets, Node is null and nothing changes.
        Node = null;

        if (_durationObject != null)
            Destroy(_durationObject);

        if (DestroyEffect != null)
        {
            Instantiate(DestroyEffect, transform.position, Quaternion.identity);
            yield return new WaitForSeconds(DestroyTime);
        }

        // When the rune's Id is zero or more, the rune's game object is destroyed together with
        // the effect.
        if (_rune.Id >= 0)
        {
            Destroy(_rune.gameObject);
        }
        Destroy(gameObject);
    }

    public void Start()
    {
        // Runs after Init, which is called straight after the object is created, so the countdown
        // starts with the first player change after the cast.
        _game = Game.Controller;
        if (_game != null)
            _game.CurrentPlayerChanged += OnCurrentPlayerChanged;
    }

    public void OnDestroy()
    {
        // Clears the tile registration only if it still points here, so another effect's
        // registration is left alone.
        if (Node != null && Node.RuneEffect == this)
            Node.RuneEffect = null;

        if (_game != null)
            _game.CurrentPlayerChanged -= OnCurrentPlayerChanged;

        var unit = _target as GameUnit;
        if (unit != null)
            unit.HitpointsChanged -= OnUnitHitpointsChanged;
    }
}
