using System.Linq;
using UnityEngine;

/// <summary>A custom game on the Meadow board loaded through the host's scene, both sides human, side 1 to move.</summary>
public abstract class BoardTestBase : Fresh
{
    protected GamePlayer P1 { get { return Controller.Player1; } }
    protected GamePlayer P2 { get { return Controller.Player2; } }
    protected MapNav Map { get; private set; }

    /// <summary>Vesna (warlord 4) against Columba (1) on the standard grid: resource tiles 23, 25, 37 and 39.</summary>
    protected void StartBoard()
    {
        Game.GameMode = GameMode.CustomGame;
        Game.IsPlayer1Human = true;
        Game.IsPlayer2Human = true;
        Game.Player1WarlordId = 4;
        Game.Player2WarlordId = 1;
        Game.ResourceGridId = 0;
        Game.BattlegroundId = 0;
        Game.RandomizeResourceTiles = false;
        Scenes.RegisterAll();
        Engine.LoadLevelNow("Battleground-Meadow");
        Engine.RunUntil(() => Game.Controller != null && Game.Controller.IsStarted);
        Controller.StartingPlayerId = 1;
        Controller.StartGame();
        Input.Inject(null); // skips the opening camera ride
        Engine.RunUntil(() => Controller.IsGameStarted, 5f);
        Engine.RunSeconds(0.2f); // lets the HUD items made on the first turn start
        Map = Game.Map;
    }

    protected TileNode Tile(int idx) { return Map.nodes[idx]; }

    protected static Creature Prefab(string name) { return Resources.Load<GameObject>("Creatures/" + name).GetComponent<Creature>(); }

    /// <summary>
    /// Summons a creature through the controller (paid from a topped-up purse, which is then given back), takes its spawn
    /// shield off and, unless sick is asked for, ends its summoning sickness.
    /// </summary>
    protected Creature Place(string name, GamePlayer owner, int tile, bool sick = false)
    {
        int power = owner.Power;
        owner.Power = owner.MaxPower;
        Controller.SpawnUnit(Prefab(name), owner, Tile(tile));
        var creature = Tile(tile).Units.OfType<Creature>().First();
        Engine.Step();
        foreach (var effect in creature.GetComponentsInChildren<RuneEffect>()) effect.Remove();
        Engine.Step();
        creature.IsShielded = false;
        if (!sick) creature.OnPlayerTurnEnded();
        owner.Power = power;
        Controller.UpdateCreatures();
        return creature;
    }

    /// <summary>Runs frames until no attack, move or cast of the current side is going on.</summary>
    protected static void Settle(float seconds = 10f)
    {
        Engine.Step();
        Engine.RunUntil(() => !Controller.IsActionsRunning() && !Controller.Players.Any(p => p.Creatures.Any(c => c.IsMoving || c.IsAttacking)), seconds);
        Engine.Step();
    }

    /// <summary>Ends the current side's turn through the controller and waits for the next side to start.</summary>
    protected static void EndTurn()
    {
        var current = Controller.CurrentPlayer;
        Controller.EndTurn();
        Engine.RunUntil(() => Controller.CurrentPlayer != current && !Controller.IsTurnEnding, 10f);
        Engine.Step();
    }

    protected static int[] Idx(System.Collections.Generic.IEnumerable<TileNode> nodes) { return nodes.Select(n => n.Idx).OrderBy(i => i).ToArray(); }
}
