/// <summary>
/// Plain record of one attack's target, origin tile, damage and flags.
/// </summary>
public class AttackData
{
	public GameUnit Target;

	public TileNode FromNode;

	public int Damage;

	public bool Stun;

	public bool IsBackstab;
}
