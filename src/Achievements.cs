/*
 * Subscribes static handlers to both players' events and the controller's turn event when a
 * non-tutorial game starts, removes them when it ends, and unlocks achievements through
 * Game.Network when a network object exists. Each spawned creature gets its hitpoint and damage
 * events hooked. Each turn change records whether the local human is acting and resets the damage
 * streak that OnCreatureDamaged counts. Pairing OnGameStarted with OnGameEnded on the same
 * controller keeps the handlers from being added twice across games.
 */
using UnityEngine;

public static class Achievements
{
	/// <summary>
	/// Set on every turn change; while false, OnCreatureDamaged ignores all damage.
	/// </summary>
	private static bool _isCurrentPlayerLocalHuman;

	/// <summary>
	/// The source of the latest counted damage in the current turn, paired with how many damage
	/// events in a row came from it; both reset at each turn change.
	/// </summary>
	private static object _lastDamagedByObject;

	private static int _nrOfDamagedUnitsByObject;

	public static void UnlockAchievement(Achievement achievement)
	{
		// Without a network object the unlock is dropped silently.
		if (Game.Network != null)
		{
			Game.Network.UnlockAchievement(achievement);
		}
	}

	public static void OnGameEnded(GameController controller, GamePlayer winner)
	{
		if (!controller.IsTutorial)
		{
			if (Game.IsCustomGameHumanVsHuman && !controller.IsGameSurrendered)
			{
				UnlockAchievement(Achievement.BrotherCanYouHearMe);
			}
			controller.Player1.CreatureKilled -= OnCreatureKilled;
			controller.Player2.CreatureKilled -= OnCreatureKilled;
			controller.Player1.CreatureSpawned -= OnCreatureSpawned;
			controller.Player2.CreatureSpawned -= OnCreatureSpawned;
			controller.Player1.RuneCastEnd -= OnRuneCastEnd;
			controller.Player2.RuneCastEnd -= OnRuneCastEnd;
			controller.CurrentPlayerChanged -= OnPlayerChanged;
		}
	}

	public static void OnGameStarted(GameController controller)
	{
		if (!controller.IsTutorial)
		{
			controller.Player1.CreatureKilled += OnCreatureKilled;
			controller.Player2.CreatureKilled += OnCreatureKilled;
			controller.Player1.CreatureSpawned += OnCreatureSpawned;
			controller.Player2.CreatureSpawned += OnCreatureSpawned;
			controller.Player1.RuneCastEnd += OnRuneCastEnd;
			controller.Player2.RuneCastEnd += OnRuneCastEnd;
			controller.CurrentPlayerChanged += OnPlayerChanged;
		}
	}

	private static void OnRuneCastEnd(Rune rune, Creature creature, TileNode node)
	{
	}

	private static void OnCreatureSpawned(Creature creature)
	{
		creature.HitpointsChanged += OnCreatureHitpointsChanged;
		creature.Damaged += OnCreatureDamaged;
	}

	private static void OnCreatureKilled(Creature killedCreature)
	{
		GamePlayer killer = null;
		// The attacker may be a creature or a rune; either way its owner is taken as the killer.
		Creature creature = killedCreature.AttackedBy as Creature;
		Rune rune = killedCreature.AttackedBy as Rune;
		if (creature != null)
		{
			killer = creature.Owner;
		}
		else if (rune != null)
		{
			killer = rune.Owner;
		}
		if (killer == null)
		{
			Debug.LogWarning("Player is null");
		}
	}

	private static void OnPlayerChanged(GamePlayer player)
	{
		_isCurrentPlayerLocalHuman = player != null && player.IsLocalHumanPlayer;
		if (player != null && player.IsLocalHumanPlayer && player.MaxPower >= 20)
		{
			UnlockAchievement(Achievement.TheRoadToRevolution);
		}
		_lastDamagedByObject = null;
		_nrOfDamagedUnitsByObject = 0;
	}

	private static void OnCreatureHitpointsChanged(GameUnit gameUnit)
	{
		if (gameUnit.Owner.IsLocalHumanPlayer && gameUnit.Hitpoints >= 35)
		{
			UnlockAchievement(Achievement.HymnOfAThousandVoices);
		}
	}

	private static void OnCreatureDamaged(GameUnit unit)
	{
		if (!_isCurrentPlayerLocalHuman)
		{
			return;
		}
		if (unit.AttackedBy == _lastDamagedByObject)
		{
			_nrOfDamagedUnitsByObject++;
			// Unlocks only when the count reaches exactly 2, for example one source damaging two
			// units in a row; further hits from that source don't unlock again.
			if (_nrOfDamagedUnitsByObject == 2)
			{
				UnlockAchievement(Achievement.ThePathThatDivides);
			}
		}
		else
		{
			// A different source starts a new streak at 1.
			_lastDamagedByObject = unit.AttackedBy;
			_nrOfDamagedUnitsByObject = 1;
		}
	}
}
