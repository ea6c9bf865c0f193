/*
 * Shows a creature's allowed move, attack or area directions as eight arrow objects and, when
 * configured, a one-decimal value for that direction type. SetDirections takes either a creature,
 * whose direction set is picked by DirectionType and turned into map flags for its side, or raw
 * flags. Both paths end in RefreshUI, which toggles each arrow by its flag.
 */
using UnityEngine;

public class GUIDirectionWidget : MonoBehaviour
{
	public enum DirectionTypes
	{
		Move,
		Attack,
		AOE,
	}

	#region Properties, exposed to inspector
	public DirectionTypes DirectionType = DirectionTypes.Move;
	public GameObject North = null;
	public GameObject NorthEast = null;
	public GameObject East = null;
	public GameObject SouthEast = null;
	public GameObject South = null;
	public GameObject SouthWest = null;
	public GameObject West = null;
	public GameObject NorthWest = null;
	public UILabel CostModLabel = null;
	#endregion

	#region Members
	private Creature _creature = null;
	private MapDirections _directions = MapDirections.None;
	private MapDirections _aoeDirections = MapDirections.None;
	#endregion

	#region Set properties
	public void SetDirections(Creature creature)
	{
		_creature = creature;
		if (_creature == null)
		{
			Debug.LogWarning("Creature is null");
			return;
		}
		// With no owner, the current player's side is used, and Blue is used when there is no
		// player either.
		var owner = _creature.Owner ?? Game.Controller.CurrentPlayer;
		var side = owner != null ? owner.PlayerSide : PlayerSide.Blue;
		switch (DirectionType)
		{
			case DirectionTypes.Move:
				_directions = _creature.MoveDirections.ToMapDirections(side);
				break;
			case DirectionTypes.Attack:
				_directions = _creature.AttackDirections.ToMapDirections(side);
				break;
			case DirectionTypes.AOE:
				_directions = _creature.AOEDirections.ToMapDirections(side);
				break;
		}
		RefreshUI();
	}

	/// <summary>
	/// Clearing the creature makes RefreshUI skip the label, which keeps whatever text it last had.
	/// </summary>
	public void SetDirections(MapDirections directions)
	{
		_directions = directions;
		_creature = null;
		RefreshUI();
	}
	#endregion

	#region Private functions
	private void RefreshUI()
	{
		// Each arrow is active only if its flag is set; for example, North | East activates
		// exactly those two arrows.
		North.SetActive((_directions & MapDirections.North) != MapDirections.None);
		NorthEast.SetActive((_directions & MapDirections.NorthEast) != MapDirections.None);
		East.SetActive((_directions & MapDirections.East) != MapDirections.None);
		SouthEast.SetActive((_directions & MapDirections.SouthEast) != MapDirections.None);
		South.SetActive((_directions & MapDirections.South) != MapDirections.None);
		SouthWest.SetActive((_directions & MapDirections.SouthWest) != MapDirections.None);
		West.SetActive((_directions & MapDirections.West) != MapDirections.None);
		NorthWest.SetActive((_directions & MapDirections.NorthWest) != MapDirections.None);

		if (CostModLabel != null && _creature != null)
		{
			float labelValue = 1.0f;
			switch(DirectionType)
			{
				case DirectionTypes.Move:
					labelValue = _creature.MoveCostMod;
					break;
				case DirectionTypes.Attack:
					labelValue = _creature.AttackCostMod;
					break;
				case DirectionTypes.AOE:
					// For AOE the label shows the range, not a cost modifier.
					labelValue = _creature.AOERange;
					break;
			}
			// One decimal place: 2 becomes "2.0" and 1.5 stays "1.5".
			CostModLabel.text = string.Format("{0:0.0}", labelValue);
		}
	}
	#endregion
}
