/*
 * Spawns a creature for a player on a tile, then waits one second. It is valid only while the tile
 * is free and the player has fewer than six creatures.
 */
using UnityEngine;
using System.Collections;

public class AISpawnAction : AIAction 
{
	public GamePlayer Player;
	public TileNode SpawnNode;
	public Creature Creature;

	public AISpawnAction() : base(AIActionType.Spawn)
	{
	}

	public override bool IsValid()
	{
		return !SpawnNode.IsOccupied && Player.Creatures.Count < 6;
	}

	public override IEnumerator Apply ()
	{
		Game.Controller.SpawnUnit (Creature, Player, SpawnNode);

		yield return new WaitForSeconds(1f);
	}
}
