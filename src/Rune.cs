/*
 * Holds a spell that a player pays power for and casts on map tiles or on the units standing on
 * them. Cast checks cost and target rules, charges power, starts the cooldown, then starts one
 * cast coroutine for each tile the pattern picks. Each coroutine plays the cast visuals and
 * applies the effect. For runes with a duration, it also creates a RuneEffect, which later calls
 * RemoveEffect to undo the change. ApplyEffect and RemoveEffect each come in unit and tile forms
 * that forward to one another by TargetType. Awake must run before Cast or BeginCooldown, since
 * _game is set there.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class Rune : MonoBehaviour
{
    public enum Type
    {
        Damage,
        Heal,
        Shield,
        Obstacle,
        Speed,
        SetAttributeTo,
        PushBack,
        PushForward,
        CaptureTile,
        RemoveSummoningSickness,
        Leech,
        ModifyAttribute,
        Absorb,
    }

    public enum Attributes
    {
        Hitpoints,
        ActionStrength,
    }

    public enum Pattern
    {
        SingleTile,
        Vertical3Tiles,
        AllTiles,
    }

    /// <summary>
    /// When Id is zero or more, the ending RuneEffect also destroys this rune's game object. Cast
    /// packets carry it as a single byte.
    /// </summary>
    public int Id;
    /// <summary>
    /// A flags mask that both CanTarget overloads test bit by bit. A unit or tile passes if any one
    /// set flag matches its kind and owner.
    /// </summary>
    public Targets AllowedTargets;
    /// <summary>
    /// Cast refuses when Owner.Power is below this and otherwise subtracts it. For example, Power 5
    /// and cost 3 leave 2.
    /// </summary>
    public int RavenCost;
    public string Name;
    public string LocalizedName;
    public string Description;
    public Resource Image;
    /// <summary>
    /// BeginCooldown adds this many rounds to the current round. For example, casting in round 5
    /// with CooldownTime 2 gives ReadyInRounds 2 in round 5, 1 in round 6, and IsReady in round 7.
    /// </summary>
    public int CooldownTime;
    /// <summary>
    /// Zero or less means no RuneEffect is created after the cast. Otherwise RuneEffect.Init
    /// doubles it into a countdown that drops on each current-player change.
    /// </summary>
    public int Duration;
    public Type RuneType;
    public Attributes AttributeToAlter;
    /// <summary>
    /// Decides whether the unit checks in CanTarget apply, and whether a lasting effect binds to
    /// the unit or to the tile.
    /// </summary>
    public TargetType TargetType;
    /// <summary>
    /// This prefab is instantiated once for each cast tile when Duration is above zero. If it is
    /// null, a bare object gets a default RuneEffect component instead.
    /// </summary>
    public RuneEffect RuneEffect;
    /// <summary>
    /// When false, a unit-targeted rune is refused on a creature whose RuneEffect is already set,
    /// so such effects don't stack.
    /// </summary>
    public bool IsInstant;
    public int ValueMin;
    public int ValueMax;
    public bool RandomValue;
    /// <summary>
    /// Holds, per creature, the pre-spell values for SetAttributeTo (hitpoints, or minimum and
    /// maximum damage) or the amount a ModifyAttribute or Speed rune rolled, so RemoveEffect can
    /// restore them; a creature missing here holds nothing.
    /// </summary>
    [HideInInspector]
    public Dictionary<Creature, int[]> CachedValue = new Dictionary<Creature, int[]>();
    public GameObject CastEffect;
    public float CastEffectTime;
    /// <summary>
    /// The projectile starts at the target tile's position plus this offset and travels down to the
    /// tile.
    /// </summary>
    public Vector3 CastEffectOffset = Vector3.up * 10;
    /// <summary>
    /// When false, the projectile stays where it spawns, but the cast still waits CastEffectTime
    /// before the effect lands.
    /// </summary>
    public bool TweenCastEffect = true;
    public GameObject HitEffect;
    public Pattern CastPattern;

    private GameController _game;
    /// <summary>
    /// The first round in which the rune counts as ready again. Only BeginCooldown writes it.
    /// </summary>
    private int _activeOnRound;

    public int Value
    {
        // The upper bound is inclusive: Random.Range on ints excludes the max, so ValueMin 2 and
        // ValueMax 4 give 2, 3 or 4. Every read can roll again; a Speed or ModifyAttribute rune
        // keeps the amount it applied in CachedValue for its remove.
        get { return RandomValue ? Random.Range(ValueMin, ValueMax + 1) : ValueMin; }
    }

    public bool IsReady
    {
        get { return _game != null && _game.CurrentRound >= _activeOnRound; }
    }

    /// <summary>
    /// Gives the rounds left until ready. It is zero once ready, and also when no controller is
    /// set.
    /// </summary>
    public int ReadyInRounds { get { return _game != null && _activeOnRound > _game.CurrentRound ? _activeOnRound - _game.CurrentRound : 0; } }
    public GamePlayer Owner { get; set; }
    /// <summary>
    /// Set at the start of a cast and cleared when a cast coroutine finishes applying its effect.
    /// </summary>
    public bool IsCasting { get; private set; }

    public void Cast(TileNode node)
    {
        if (Owner == null || node == null || Owner.Power < RavenCost) return;
        if (!IsValidCastNode(node)) return;
        IsCasting = true;

        // Power is charged and the cooldown starts before any effect lands. Both stand even if
        // some pattern tiles later fail validation.
        Owner.Power -= RavenCost;
        BeginCooldown();

        switch (CastPattern)
        {
            case Pattern.SingleTile:
                StartCoroutine(CastRoutine(node));
                break;

            case Pattern.Vertical3Tiles:
                StartCoroutine(CastRoutine(node));
                // NodeLinks[0] and [1] serve as the top and bottom neighbours. Each is validated
                // on its own, so a null or invalid neighbour is simply skipped.
                var nodeTop = node.NodeLinks[0];
                if (IsValidCastNode(nodeTop)) StartCoroutine(CastRoutine(nodeTop));
                var nodeBottom = node.NodeLinks[1];
                if (IsValidCastNode(nodeBottom)) StartCoroutine(CastRoutine(nodeBottom));
                break;

            case Pattern.AllTiles:
                // The valid tiles are gathered into a list first, so the target set is fixed
                // before any cast coroutine starts.
                var castNodes = new List<TileNode>(Owner.Map.nodes.Where(IsValidCastNode));
                foreach (var castNode in castNodes)
                    StartCoroutine(CastRoutine(castNode));
                break;
        }

        // Only the local caster sends the packet, so a remote cast replayed here is not echoed
        // back. The rune index, the rune's Id (each copy draws its own runes) and the tile index
        // go out as single bytes, so values above 255 wrap.
        if (Game.GameMode == GameMode.Multiplayer && Owner.IsLocalPlayer)
        {
            // If the rune is not in the owner's list, IndexOf gives -1 and no packet is sent.
            var index = Owner.Runes.IndexOf(this);
            if (index != -1)
            {
                var packet = new GameNetworkPacket(PacketType.CastRune);
                packet.Write((byte)index);
                packet.Write((byte)Id);
                packet.Write((byte)node.Idx);
                Game.Network.Send(packet);
            }
        }
    }

    public void BeginCooldown()
    {
        // Uses the controller cached in Awake and counts the cooldown from the round the cast
        // happens in.
        _activeOnRound = _game.CurrentRound + CooldownTime;
    }

    /// <summary>
    /// If the rune targets units, or any unit stands on the tile, both the first unit and the tile
    /// must pass. So a unit rune on an empty tile fails, because CanTarget(null) is false.
    /// Otherwise only the tile is checked.
    /// </summary>
    public bool IsValidCastNode(TileNode node)
    {
        if (Owner == null || node == null) return false;

        var unit = node.Units.FirstOrDefault() as GameUnit;
        if (TargetType == TargetType.Unit || unit != null)
            return CanTarget(unit) && CanTarget(node);
        return CanTarget(node);
    }

    public List<TileNode> GetValidCastNodes()
    {
        // Returns null, not an empty list, when the rune is cooling down, has no owner or can't be
        // paid for.
        if (!IsReady || Owner == null || Owner.Power < RavenCost) return null;
        return new List<TileNode>(Owner.Map.nodes.Where(IsValidCastNode));
    }

    public void ApplyEffect(GameUnit unit)
    {
        if (unit == null) return;

        // Marks the unit as hit by this rune before its stats change. Obstacle and CaptureTile
        // have no unit part and fall through here.
        unit.AttackedBy = this;

        switch (RuneType)
        {
            case Type.Damage:
                var damage = Mathf.RoundToInt(Value);
                unit.Damage(damage);
                break;

            case Type.Heal:
                var healed = Mathf.RoundToInt(Value);
                unit.Heal(healed);
                break;

            case Type.Shield:
                unit.IsShielded = true;
                break;

            case Type.Speed:
                var creature = unit as Creature;
                if (creature != null)
                {
                    // Speed multiplies move cost and divides move and animation speed by the same
                    // value; RemoveEffect undoes this by the inverse operations with the factor
                    // kept here.
                    int factor = Value;
                    CachedValue[creature] = new[] { factor };
                    creature.MoveCostMod *= factor;
                    creature.moveSpeed /= factor;
                    CreatureAnimator anim = creature.GetComponentInChildren<CreatureAnimator>();
                    if (anim != null)
                        anim.AnimationSpeed /= factor;
                }
                break;

            case Type.SetAttributeTo:
                creature = unit as Creature;
                if (creature != null)
                {
                    switch (AttributeToAlter)
                    {
                        case Attributes.Hitpoints:
                            // Only the first apply caches the original. For example, hitpoints 10
                            // set to 3 and then set to 5 still restore to 10 on removal.
                            if (!CachedValue.ContainsKey(creature)) CachedValue[creature] = new[] { creature.Hitpoints };
                            creature.Hitpoints = Value;
                            break;

                        case Attributes.ActionStrength:
                            if (!CachedValue.ContainsKey(creature)) CachedValue[creature] = new[] { creature.MinDamage, creature.MaxDamage };
                            creature.MinDamage = Value;
                            creature.MaxDamage = Value;
                            break;
                    }
                }
                break;
            case Type.ModifyAttribute:
                creature = unit as Creature;
                if (creature != null)
                {
                    int amount = Value;
                    // Each apply replaces the stored amount, so RemoveEffect takes back the amount
                    // rolled by the most recent apply.
                    CachedValue[creature] = new[] { amount };
                    switch (AttributeToAlter)
                    {
                        case Attributes.Hitpoints:
                            creature.Hitpoints += amount;
                            break;

                        case Attributes.ActionStrength:
                            creature.MinDamage += amount;
                            creature.MaxDamage += amount;
                            break;
                    }
                }
                break;
            case Type.PushBack:
                creature = unit as Creature;
                if (creature != null)
                {
                    // Backward is resolved against the creature's facing. The creature moves to
                    // the last tile in the GetNeighbours result, up to Value tiles, that has no
                    // units. If no tile qualifies, it doesn't move.
                    var dir = CreatureDirections.Backward.ToVectorDirection(creature.ForwardRotation);
                    var neighbours = unit.Node.GetNeighbours(dir, Value);
                    var lastNode = neighbours.LastOrDefault(n => !n.Units.Any());
                    if (lastNode != null)
                        creature.Push(lastNode);
                }
                break;
            case Type.PushForward:
                creature = unit as Creature;
                if (creature != null)
                {
                    // Same as PushBack, but along the creature's facing direction.
                    var dir = CreatureDirections.Forward.ToVectorDirection(creature.ForwardRotation);
                    var neighbours = unit.Node.GetNeighbours(dir, Value);
                    var lastNode = neighbours.LastOrDefault(n => !n.Units.Any());
                    if (lastNode != null)
                        creature.Push(lastNode);
                }
                break;
            case Type.RemoveSummoningSickness:
                creature = unit as Creature;
                if (creature != null)
                {
                    creature.HasSummoningSickness = false;
                    // Ends every RuneEffect under the creature, and each one runs its own undo
                    // through RemoveEffect.
                    var runeEffects = creature.GetComponentsInChildren<RuneEffect>();
                    foreach (var r in runeEffects)
                        r.Remove();
                }
                break;

            // The rolled value heals units owned by the caster and damages every other unit by the
            // same amount.
            case Type.Leech:
                healed = Mathf.RoundToInt(Value);
                if (unit.Owner == Owner)
                {
                    unit.Heal(healed);
                }
                else
                {
                    unit.Damage(healed);
                }
                break;
        }
    }

    /// <summary>
    /// First applies the unit part to the first unit on the tile, then applies the tile-only rune
    /// types.
    /// </summary>
    public void ApplyEffect(TileNode node)
    {
        if (node == null) return;

        var unit = node.Units.FirstOrDefault() as GameUnit;
        if (unit != null)
            ApplyEffect(unit);

        switch (RuneType)
        {
            case Type.Obstacle:
                node.TileTypesMask |= TileNode.TileTypes.Obstacle;
                break;

            case Type.CaptureTile:
                // An enemy-held tile becomes neutral and a neutral tile becomes the caster's, so
                // taking an enemy tile needs two casts. A tile the caster already holds is left
                // alone with no notification.
                if (node.ControlledByPlayer != Owner)
                {
                    if (node.ControlledByPlayer != null)
                        node.ControlledByPlayer = null;
                    else
                        node.ControlledByPlayer = Owner;
                    _game.OnControlledByPlayerChanged(node);
                }
                break;
        }
    }

    /// <summary>
    /// Tile-targeted runes are redirected to the unit's tile. RemoveEffect(TileNode) forwards only
    /// unit-targeted runes, so the two overloads never bounce back and forth.
    /// </summary>
    public void RemoveEffect(GameUnit unit)
    {
        if (unit == null) return;

        if (TargetType == TargetType.TileNode)
        {
            RemoveEffect(unit.Node);
            return;
        }

        switch (RuneType)
        {
            case Type.Shield:
                unit.IsShielded = false;
                break;

            case Type.Speed:
                var creature = unit as Creature;
                if (creature != null)
                {
                    // Undoes the change with the factor stored at apply time, not a fresh roll.
                    // For example, factor 2 takes moveSpeed from 4 to 2 and back to 4.
                    int factor = CachedValue[creature][0];
                    CachedValue.Remove(creature);
                    creature.MoveCostMod /= factor;
                    creature.moveSpeed *= factor;
                    CreatureAnimator anim = creature.GetComponentInChildren<CreatureAnimator>();
                    if (anim != null)
                        anim.AnimationSpeed *= factor;
                }
                break;

            case Type.SetAttributeTo:
                creature = unit as Creature;
                if (creature != null)
                {
                    switch (AttributeToAlter)
                    {
                        case Attributes.Hitpoints:
                            // A creature at zero hitpoints or less keeps that value rather than
                            // being restored, but its cache entry is still cleared.
                            if (creature.Hitpoints > 0)
                                creature.Hitpoints = CachedValue[creature][0];
                            CachedValue.Remove(creature);
                            break;

                        case Attributes.ActionStrength:
                            creature.MinDamage = CachedValue[creature][0];
                            creature.MaxDamage = CachedValue[creature][1];
                            CachedValue.Remove(creature);
                            break;
                    }
                }
                break;
            case Type.ModifyAttribute:
                creature = unit as Creature;
                if (creature != null)
                {
                    // Subtracts the stored amount. For example, +3 applied to MinDamage 2 and
                    // MaxDamage 4 gives 5 and 7, and removal returns them to 2 and 4.
                    int amount = CachedValue[creature][0];
                    CachedValue.Remove(creature);
                    switch (AttributeToAlter)
                    {
                        case Attributes.Hitpoints:
                            creature.Hitpoints -= amount;
                            break;

                        case Attributes.ActionStrength:
                            creature.MinDamage -= amount;
                            creature.MaxDamage -= amount;
                            break;
                    }
                }
                break;
        }
    }

    public void RemoveEffect(TileNode node)
    {
        if (node == null) return;

        // Unit-targeted runes are undone on the first unit on the tile. If the tile is empty,
        // nothing is undone.
        if (TargetType == TargetType.Unit)
        {
            var unit = node.Units.FirstOrDefault() as GameUnit;
            if (unit != null)
                RemoveEffect(unit);
            return;
        }

        switch (RuneType)
        {
            case Type.Obstacle:
                // Clears only the obstacle bit and leaves any other tile type flags set.
                node.TileTypesMask &= ~TileNode.TileTypes.Obstacle;
                break;

            case Type.CaptureTile:
                // Removal makes the tile neutral whoever holds it at that moment, and notifies the
                // controller only if it actually changes.
                if (node.ControlledByPlayer != null)
                {
                    node.ControlledByPlayer = null;
                    _game.OnControlledByPlayerChanged(node);
                }
                break;
        }
    }

    /// <summary>
    /// Runs one tile's cast: begin notification, cast visuals, effect, optional lasting RuneEffect,
    /// end notification, then a creature update. A tile that no longer validates does nothing, and
    /// IsCasting is left as it was.
    /// </summary>
    private System.Collections.IEnumerator CastRoutine(TileNode node)
    {
        if (Owner == null || node == null) yield break;
        if (IsValidCastNode(node))
        {
            Owner.OnRuneCastBegin(this, node);
            yield return StartCoroutine(StartCastEffect(node));

            ApplyEffect(node);
            if (Duration > 0)
            {
                RuneEffect effect;
                if (RuneEffect != null)
                {
                    effect = Instantiate(RuneEffect) as RuneEffect;
                }
                else
                {
                    var go = new GameObject(string.Format("{0} Effect", Name));
                    effect = go.AddComponent<RuneEffect>();
                }

                if (effect != null)
                    effect.Init(this, node);
            }

            IsCasting = false;
            // Looked up after the effect, so a creature pushed off the tile is not the one
            // reported.
            var unit = node.Units.FirstOrDefault() as Creature;
            Owner.OnRuneCastEnd(this, unit, node);

            Game.Controller.UpdateCreatures();
        }
    }

    /// <summary>
    /// For unit runes, removing summoning sickness is allowed on any creature that has it, ahead of
    /// the shield and flag checks. Shielded enemy units are refused. The AllowedTargets flags then
    /// decide by unit kind and by whether the owner matches.
    /// </summary>
    private bool CanTarget(GameUnit unit)
    {
        if (Owner == null || unit == null) return false;

        if (TargetType == TargetType.Unit)
        {
            if (RuneType == Type.RemoveSummoningSickness && unit is Creature && (unit as Creature).HasSummoningSickness)
                return true;
            if (unit.IsShielded && unit.Owner != Owner)
                return false;

            if (!IsInstant && unit is Creature)
            {
                var creature = unit as Creature;
                if (creature.RuneEffect != null)
                    return false;
            }
        }
        if ((AllowedTargets & Targets.OwnCreature) != 0 && unit is Creature && unit.Owner == Owner)
            return true;
        if ((AllowedTargets & Targets.EnemyCreature) != 0 && unit is Creature && unit.Owner != Owner)
            return true;
        if ((AllowedTargets & Targets.OwnStronghold) != 0 && unit is Stronghold && unit.Owner == Owner)
            return true;
        if ((AllowedTargets & Targets.EnemyStronghold) != 0 && unit is Stronghold && unit.Owner != Owner)
            return true;

        return false;
    }

    private bool CanTarget(TileNode node)
    {
        if (Owner == null || node == null) return false;

        // A tile rune is refused on a tile that already holds any tile-targeted effect. NormalTile
        // matches only tiles whose mask is exactly Normal and that are not a spawn tile of either
        // side.
        if (TargetType == TargetType.TileNode && node.GetComponentsInChildren<RuneEffect>().Any(runeEffect => runeEffect.Rune.TargetType == TargetType.TileNode))
            return false;

        if ((AllowedTargets & Targets.OwnSpawnTile) != 0 && Owner.IsSpawnNode(node))
            return true;
        if ((AllowedTargets & Targets.EnemySpawnTile) != 0 && Owner.IsEnemySpawnNode(node))
            return true;
        if ((AllowedTargets & Targets.NormalTile) != 0 && node.TileTypesMask == TileNode.TileTypes.Normal && !Owner.IsSpawnNode(node) && !Owner.IsEnemySpawnNode(node))
            return true;
        if ((AllowedTargets & Targets.ResourceTile) != 0 && node.IsResourceTile())
            return true;

        return false;
    }

    /// <summary>
    /// Moves the projectile from the offset point down to the tile over CastEffectTime, then spawns
    /// the hit effect at the tile. Without a CastEffect there is no sound and no wait, and the hit
    /// effect appears at once.
    /// </summary>
    private System.Collections.IEnumerator StartCastEffect(TileNode targetNode)
    {
        Vector3[] path = new Vector3[2];
        path[0] = targetNode.transform.position + CastEffectOffset;
        path[1] = targetNode.transform.position;

        if (CastEffect != null)
        {
            // The sound event name is built from the cast effect prefab's name.
            PlaySoundTrigger.PlaySoundEvent("Rune-" + CastEffect.name);

            var projectileGameObject = (GameObject)Instantiate(CastEffect, path[0], Quaternion.identity);

            if (TweenCastEffect)
            {
                iTween.MoveTo(projectileGameObject, iTween.Hash(
                    "time", CastEffectTime,
                    "orienttopath", true,
                    "path", path,
                    "easetype", iTween.EaseType.easeInSine));
            }

            yield return new WaitForSeconds(CastEffectTime);
        }

        if (HitEffect != null)
        {
            Instantiate(HitEffect, path[1], Quaternion.identity);
        }
    }

    public void Awake()
    {
        // Cast, BeginCooldown, IsReady and the CaptureTile branches all read the controller cached
        // here.
        _game = Game.Controller;
    }
}
