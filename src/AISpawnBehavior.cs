/*
 * Chooses a creature card and a spawn tile for the AI player, and returns an AISpawnAction or
 * null. When SpawnDefensiveMeasure is set, Apply hands off to the defensive path. Otherwise it
 * scores each pairing of an affordable, allowed, under-cap deck creature with a free valid spawn
 * node and returns the one with the highest weight. To query reachable tiles during scoring, each
 * deck creature is briefly given an owner, map and node, and these are cleared afterwards. The
 * defensive path picks an assassin or a warrior and places it on a node from
 * FindDefensiveSpawnNode, which prefers tiles that enemy melee creatures would use to strike the
 * player's strongholds.
 */
#region

using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

#endregion

public class AISpawnBehavior : AIBehavior {
    /// <summary>
    /// Multiplier for the share of a creature's move range that it can actually reach from a spawn
    /// node; the scaled value is truncated to int.
    /// </summary>
    public float MoveWeight = 33.33f;
    /// <summary>
    /// Added once per target in reach. The weight is cast to int before multiplying, so 33.3 counts
    /// as 33 per target. Healer spawns also add half of it for each adjacent own creature.
    /// </summary>
    public float AttackWeight = 33.3f;
    /// <summary>
    /// Added for each enemy ranged creature whose cheapest tile for attacking a stronghold is the
    /// spawn node, rounded to the nearest int after multiplying.
    /// </summary>
    public float BlockWeight = 33.3f;
    /// <summary>
    /// Subtracted once for each creature of the same type the AI already has, so a second copy of a
    /// type scores 10 lower than the first.
    /// </summary>
    public int MultipleCreaturesPenalty = 10;

    /// <summary>
    /// Bit mask tested against each deck creature's type cast to int. A creature is considered only
    /// when the AND is non-zero, so zero allows none.
    /// </summary>
    public int SpawnableCreatures;
    /// <summary>
    /// Parallel to MaxCreatures by index: the cap for CreatureTypes[i] is MaxCreatures[i].
    /// </summary>
    public UnitType[] CreatureTypes = new[] {
        UnitType.Assassin,
        UnitType.Beast,
        UnitType.Giant,
        UnitType.Healer,
        UnitType.Ranger,
        UnitType.Skirmisher,
        UnitType.Warrior,
        UnitType.Wizard
    };

    /// <summary>
    /// Each listed type defaults to a cap of one creature on the board.
    /// </summary>
    public int[] MaxCreatures = new[] {
        1,
        1,
        1,
        1,
        1,
        1,
        1,
        1
    };

    /// <summary>
    /// When true, Apply skips scoring and returns only the defensive assassin-or-warrior choice.
    /// </summary>
    public bool SpawnDefensiveMeasure;
    [XmlIgnore] private bool _showMaxCreatures;
    [XmlIgnore] private SliderValue _weights;

    public AISpawnBehavior() {
        _weights = new SliderValue(3);
    }

    [XmlIgnore]
    public override string TypeName {
        get { return "Spawn"; }
    }

    [XmlIgnore]
    public Quaternion ForwardRotation {
        // Yaw that the healer's attack directions are measured from: +90 degrees for the left
        // side, -90 otherwise.
        get { return AIBehaviorTree.Current.Player.PlayerSide == PlayerSideType.LEFT ? Quaternion.Euler(0f, 90f, 0f) : Quaternion.Euler(0f, -90f, 0f); }
    }

    public override AIAction Apply() {
        // Nothing is spawned once the current player has six or more creatures.
        if (AIBehaviorTree.Current.Player.Creatures.Count >= 6) {
            return null;
        }

        if (SpawnDefensiveMeasure) {
            return FindDefensiveMeasureAction();
        }

        // Candidates must be affordable with the current raven power and allowed by the
        // SpawnableCreatures mask.
        List<Creature> spawnableCreatures = AIBehavior.Player.CreatureDeck.Where(c => c.RavenCost <= AIBehavior.RavenPower && (SpawnableCreatures & (int) c.Type) != 0).ToList();

        if (spawnableCreatures.Count == 0) {
            return null;
        }

        // Only unoccupied valid spawn nodes are scored.
        List<TileNode> spawnTiles = AIBehavior.Player.GetValidSpawnNodes().Where(n => !n.IsOccupied).ToList();
        if (spawnTiles.Count == 0) {
            return null;
        }

        List<AIAction> actions = new List<AIAction>();

        List<Creature> enemyRangedCreatures = AIBehavior.EnemyCreatures.Where(c => c.AttackType == AttackType.Standard || c.AttackType == AttackType.SpellCaster).ToList();
        List<GameUnit> strongholds = AIBehavior.Units.Where(u => u.Type == UnitType.Stronghold).ToList();
        Dictionary<Creature, TileNode> enemyRangedCreatureCanHit = new Dictionary<Creature, TileNode>();

        // For each enemy creature with a Standard or SpellCaster attack, records the cheapest node
        // from which it can attack any stronghold. Enemies that reach none are left out. A spawn
        // on one of these nodes counts as blocking that enemy.
        foreach (Creature rangedEnemyCreature in enemyRangedCreatures) {
            int minimumCost = int.MaxValue;
            TileNode minimumCostNode = null;

            foreach (Stronghold stronghold in strongholds) {
                if (!rangedEnemyCreature.CanAttack(stronghold)) {
                    continue;
                }

                TileNode attackFromNode = rangedEnemyCreature.GetAttackFromNode(stronghold.Node);

                if (attackFromNode == null) {
                    continue;
                }

                int attackCost = rangedEnemyCreature.GetAttackCost(stronghold.Node, attackFromNode);
                // Strict less-than keeps the first stronghold found when costs tie.
                if (attackCost < minimumCost) {
                    minimumCost = attackCost;
                    minimumCostNode = attackFromNode;
                }
            }

            if (minimumCostNode != null) {
                enemyRangedCreatureCanHit.Add(rangedEnemyCreature, minimumCostNode);
            }
        }

        // Shuffling by random keys means the stable OrderByDescending at the end breaks equal
        // weights at random instead of by deck or node order.
        spawnTiles = spawnTiles.OrderBy(n => Random.Range(0, 10000)).ToList();
        spawnableCreatures = spawnableCreatures.OrderBy(c => Random.Range(0, 10000)).ToList();

        foreach (Creature creature in spawnableCreatures) {
            int creatureTypeCount = AIBehavior.Creatures.Count(c => c.Type == creature.Type);
            // A type absent from CreatureTypes has a cap of 0, so a creature of that type is
            // always skipped here.
            if (creatureTypeCount >= GetMaximumAmount(creature.Type)) {
                continue;
            }

            // The deck card gets an owner, map and node only while it is scored, so GetNodes can
            // compute moves and attacks as if it stood on each spawn node.
            creature.Owner = AIBehavior.Player;
            creature.MapNav = AIBehavior.Player.Map;

            if (creature.Type != UnitType.Healer) {
                foreach (TileNode spawnNode in spawnTiles) {
                    creature.Node = spawnNode;

                    List<TileNode> moveNodes;
                    List<TileNode> attackNodes;
                    // Reach is computed from the player's maximum power.
                    creature.GetNodes(out moveNodes, out attackNodes, AIBehavior.Player.MaxPower);

                    int blockingCount = 0;

                    foreach (KeyValuePair<Creature, TileNode> keyValuePair in enemyRangedCreatureCanHit) {
                        if (keyValuePair.Value == spawnNode) {
                            blockingCount++;
                        }
                    }

                    int attackCounts = 0;
                    foreach (TileNode tileNode in attackNodes) {
                        // For a healing attack, a target is a tile whose first unit is the AI's
                        // own creature; otherwise it is a tile whose first unit belongs to another
                        // owner.
                        if (creature.AttackType == AttackType.Healer) {
                            Creature playerCreature = tileNode.Units.FirstOrDefault() as Creature;
                            if (playerCreature == null || playerCreature.Owner != AIBehavior.Player) {
                                continue;
                            }

                            ++attackCounts;
                        }
                        else {
                            GameUnit gameUnit = tileNode.Units.FirstOrDefault() as GameUnit;
                            if (gameUnit == null || gameUnit.Owner == AIBehavior.Player) {
                                continue;
                            }

                            ++attackCounts;
                        }
                    }

                    // Fraction of the move range that is reachable; Max(1, ...) keeps a zero move
                    // range from dividing by zero.
                    float creatureMoveableNodes = 1f * moveNodes.Count / Mathf.Max(1, creature.GetMoveRange(AIBehavior.Player.MaxPower));
                    // Worked example: 2 targets, 1 block, 4 of 8 move nodes and one existing
                    // creature of the type give 2*33 + round(33.3) + (int)(0.5*33.33) - 10 = 66 +
                    // 33 + 16 - 10 = 105.
                    actions.Add(new AISpawnAction() {
                        Creature = creature,
                        Player = AIBehavior.Player,
                        SpawnNode = spawnNode,
                        Cost = creature.RavenCost,
                        Weight = attackCounts * (int) AttackWeight +
                                 Mathf.RoundToInt(blockingCount * BlockWeight) +
                                 (int) (creatureMoveableNodes * MoveWeight) -
                                 (creatureTypeCount * MultipleCreaturesPenalty)
                    });
                }
            }
            else {
                // Healers are scored on the own creatures they could heal from the spawn node and
                // those next to it, not on movement or blocking.
                foreach (TileNode spawnNode in spawnTiles) {
                    // Healing reach uses the healer's attack directions facing ForwardRotation,
                    // with a range of the player's maximum power minus the healer's fixed attack
                    // cost.
                    List<TileNode> nodes = spawnNode.GetNeighbours(ForwardRotation, creature.AttackDirections, AIBehaviorTree.Current.Player.MaxPower - creature.FixedAttackCost, creature.MoveTileLayers, true);

                    int healingCount = 0;
                    foreach (TileNode node in nodes) {
                        Creature playerCreature = node.Units.FirstOrDefault() as Creature;
                        if (playerCreature == null || playerCreature.Owner != AIBehavior.Player) {
                            continue;
                        }

                        ++healingCount;
                    }

                    int neighbourCount = 0;
                    // Each own creature within one tile adds half an AttackWeight. Example: 1 heal
                    // target and 3 neighbours give 33 + (int)(1.5*33.3) = 33 + 49 = 82 before the
                    // type penalty.
                    nodes = spawnNode.GetAllInRangeWithUnits(1);
                    foreach (TileNode node in nodes) {
                        Creature playerCreature = node.Units.FirstOrDefault() as Creature;
                        if (playerCreature == null || playerCreature.Owner != AIBehavior.Player) {
                            continue;
                        }

                        ++neighbourCount;
                    }

                    actions.Add(new AISpawnAction() {
                        Creature = creature,
                        Player = AIBehavior.Player,
                        SpawnNode = spawnNode,
                        Cost = creature.RavenCost,
                        Weight = healingCount * (int) AttackWeight +
                                 (int) (neighbourCount / 2f * AttackWeight) -
                                 (creatureTypeCount * MultipleCreaturesPenalty)
                    });
                }
            }

            // Clearing these after both branches leaves the deck card without a board position
            // once scoring ends.
            creature.Node = null;
            creature.Owner = null;
            creature.MapNav = null;
        }

        if (actions.Count == 0) {
            return null;
        }

        // The highest weight wins, and ties go to the earliest entry in the shuffled order. A
        // negative weight can still be chosen.
        return actions.OrderByDescending(a => a.Weight).FirstOrDefault();
    }

    /// <summary>
    /// Linear lookup of the cap in the parallel arrays; returns 0 for a type that is not listed.
    /// </summary>
    private int GetMaximumAmount(UnitType type) {
        for (int i = 0; i < CreatureTypes.Length; ++i) {
            if (CreatureTypes[i] == type) {
                return MaxCreatures[i];
            }
        }

        return 0;
    }

    /// <summary>
    /// Summons an assassin or warrior only; returns null when either card is missing from the deck,
    /// when power is below the cheaper of the two, when both are at their cap, or when the card that
    /// power can pay for is at its cap.
    /// </summary>
    private AISpawnAction FindDefensiveMeasureAction() {
        // Takes the unoccupied nodes from GetSpawnNodes, not the valid-node list that Apply uses.
        List<TileNode> spawnTiles = AIBehavior.Player.GetSpawnNodes().Where(n => !n.IsOccupied).ToList();

        Creature assassinCreature = AIBehavior.Player.CreatureDeck.FirstOrDefault(c => c.Type == UnitType.Assassin);
        Creature warriorCreature = AIBehavior.Player.CreatureDeck.FirstOrDefault(c => c.Type == UnitType.Warrior);
        if (assassinCreature == null || warriorCreature == null || AIBehavior.Player.Power < Mathf.Min(assassinCreature.RavenCost, warriorCreature.RavenCost)) {
            return null;
        }

        int assassinCreatureCount = AIBehavior.Creatures.Count(c => c.Type == UnitType.Assassin);
        int warriorCreatureCount = AIBehavior.Creatures.Count(c => c.Type == UnitType.Warrior);

        if (assassinCreatureCount >= GetMaximumAmount(UnitType.Assassin) && warriorCreatureCount >= GetMaximumAmount(UnitType.Warrior)) {
            return null;
        }

        // The spawn node does not depend on the enemy in hand, so the first enemy for which a node
        // is found decides the result. The enemy only affects the choice of card, through its hit
        // points. With no enemy creatures, nothing is spawned.
        foreach (Creature enemyCreature in AIBehavior.EnemyCreatures) {
            TileNode spawnNode = FindDefensiveSpawnNode(spawnTiles);
            if (spawnNode == null) {
                continue;
            }

            Creature spawnCreature;

            // A capped card forces the other one. If neither is capped, an enemy at 8 or fewer hit
            // points gives an even chance of warrior or assassin when power covers the warrior;
            // any other case gets the assassin.
            if (assassinCreatureCount >= GetMaximumAmount(UnitType.Assassin)) {
                spawnCreature = warriorCreature;
            }
            else if (warriorCreatureCount >= GetMaximumAmount(UnitType.Warrior)) {
                spawnCreature = assassinCreature;
            }
            else if (enemyCreature.Hitpoints <= 8 && AIBehavior.Player.Power >= warriorCreature.RavenCost) {
                spawnCreature = Random.Range(0, 2) == 0 ? warriorCreature : assassinCreature;
            }
            else {
                spawnCreature = assassinCreature;
            }

            // Power covers the cheaper card, so a card it cannot pay for gives way to the other one.
            if (AIBehavior.Player.Power < spawnCreature.RavenCost) {
                spawnCreature = spawnCreature == assassinCreature ? warriorCreature : assassinCreature;
                // The swapped-in card may itself be at its cap, and then nothing is spawned.
                if (AIBehavior.Creatures.Count(c => c.Type == spawnCreature.Type) >= GetMaximumAmount(spawnCreature.Type)) {
                    return null;
                }
            }

            return new AISpawnAction() {
                Creature = spawnCreature,
                Player = AIBehavior.Player,
                SpawnNode = spawnNode,
                Cost = spawnCreature.RavenCost
            };
        }

        return null;
    }

    /// <summary>
    /// Takes each enemy melee creature (attack range 1) that can attack at least one of the
    /// player's strongholds, and scores each spawn node by how many of those strongholds that
    /// creature could attack from it. The highest count over all pairs wins. Strict greater-than
    /// keeps the first node on ties and never picks a node whose count is zero.
    /// </summary>
    private TileNode FindDefensiveSpawnNode(List<TileNode> spawnNodes) {
        TileNode result = null;
        int defensiveCount = 0;

        List<GameUnit> playerStrongholds = AIBehavior.Player.Units.Where(u => u.Type == UnitType.Stronghold).ToList();
        List<Creature> melee = AIBehavior.EnemyCreatures.Where(e => e.AttackRange == 1).ToList();

        foreach (Creature meleeCreature in melee) {
            List<GameUnit> gameUnits = playerStrongholds.Where(s => meleeCreature.CanAttack(s)).ToList();

            if (gameUnits.Count == 0) {
                continue;
            }

            foreach (TileNode spawnNode in spawnNodes) {
                int spawnDefensiveCount = 0;

                foreach (GameUnit strongholdUnit in gameUnits) {
                    if (meleeCreature.CanAttackFromNode(spawnNode, strongholdUnit.Node)) {
                        ++spawnDefensiveCount;
                    }
                }

                if (spawnDefensiveCount > defensiveCount) {
                    defensiveCount = spawnDefensiveCount;
                    result = spawnNode;
                }
            }
        }

        if (result != null) {
            return result;
        }

        // When no node blocks, falls back to the node with the smallest GetTileNodeMinDamage
        // value, keeping the first on ties. Returns null when no node's value falls below
        // int.MaxValue, for example with an empty list.
        int lowestDamage = int.MaxValue;
        foreach (TileNode spawnNode in spawnNodes) {
            int damage = GetTileNodeMinDamage(spawnNode);
            if (damage < lowestDamage) {
                lowestDamage = damage;
                result = spawnNode;
            }
        }

        return result;
    }
}
